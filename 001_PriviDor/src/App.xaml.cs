using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using PriviDor.Resources;
using PriviDor.Utils;
using PriviDor.DataModel;
using PlayToLibrary.Interface;
using PlayToLibrary.Utils;

namespace PriviDor
{
    public partial class App : Application
    {
        #region defines

        private const string _DEEPLINK = "UDN=";
        private const string _UUID_PATTERN = "uuid:12345678-1234-1234-1234-123456789012";
        private const string _PROTOCOL = "playto:";
        public const int ALLSONGS_ID = 2223421;
        public const int FAVORITELIST_ID = 12342314;
        public const int DATELIST_ID = 123435344;
        private const string DMR_KEY = "lastUDN";
        private const string WIFI_KEY = "wifiName";
        private const string ITEM_KEY = "sharedItem";
        private const string IDLIST_KEY = "idQueue";
        private const string SKYDRIVEMEDIA_KEY = "skyDriveMedia";

        #endregion

        #region variable

        public static bool SvcExists = false;
        public static bool SvcError = false;
        public static IZmediaInterface ZmediaInstance;
        public static IConnect PlayToConnect;
        public static ISkyDrive Skydrive;
        public static IContext PlaytoContext;
        public static IsolatedStorageSettings Settings = IsolatedStorageSettings.ApplicationSettings;
        public static bool RecoverDataAvailable = false;
        private string _isoPath = String.Empty;

        private enum SessionType
        {
            None,
            Home,
            DeepLink
        }

        private SessionType _sessionType = SessionType.None;
        private bool        _wasRelaunched = false;
        public static PlayToLibrary.Utils.BackgroundPlay BackgroundState = PlayToLibrary.Utils.BackgroundPlay.Monitor;

        public static PhoneApplicationFrame RootFrame { get; private set; }
        
        private enum StoredSettingsType
        {
            Udn,
            WifiName
        }
        #endregion

        #region constructor

        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Language display initialization
            InitializeLanguage();

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
            // This runs on every process start, including a relaunch after tombstoning. It fills
            // _isoPath, which AppInit passes to the library.
            UpdateHandler.Instance().UpdateServiceDll(out _isoPath);
            // Initialize zmedia engine
            ZmediaInstance = new ZMediaManager(null);
            // The engine and context are created here, before Launching or Activated, because
            // AppInit and RecoverSharingState use them.
            ZmediaInstance.Init();
            PlaytoContext = new PlayToContext(ZmediaInstance);
        }

        #endregion

        #region application event handle

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            AppInit();
            NAC.Start();
        }

        private void AppInit(IDictionary<Enum, string> storedSetting = null)
        {
            // Initalise the library
            PlayToConnect = new PlayToLibrary.PlayToConnection(_isoPath);

            if(PlayToConnect.OneDrive)
            {
                Skydrive = new SkyDrive();
            }
            // When passed, the dictionary always has both keys, because RecoverDMRandWifi fills
            // both.
            if(storedSetting != null)
            {
                PlayToConnect.LastUDN = storedSetting[StoredSettingsType.Udn];
                PlaytoContext.RecoveredUDN = storedSetting[StoredSettingsType.Udn];
                PlayToConnect.WifiName = storedSetting[StoredSettingsType.WifiName];
            }
            if(PlayToConnect.IsDLNASVCPluginAvailable())
            {
                SvcExists = true;
                // SvcError is true when the plugin is present but fails to initialise. Closing
                // then skips Close.
                SvcError = !PlayToConnect.Initialise();
            }

            // Initialise app team internal data
            PlaytoContext.Initialize(PlayToConnect);
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // The renderer and Wi-Fi entries are read and removed on both paths, so they are used
            // once per activation. The result is null when nothing was stored.
            IDictionary<Enum, string> storedSetting = RecoverDMRandWifi();
            // After tombstoning the library objects are gone. AppInit rebuilds them with the
            // stored renderer and network before sharing is restored.
            if (!e.IsApplicationInstancePreserved)
            {
                // Application is being relaunched
                BackgroundState = BackgroundPlay.Relaunch;
                AppInit(storedSetting);
                RecoverSharingState();
            }
            else
            {
                // Application is resuming but has not been tombstoned
                BackgroundState = BackgroundPlay.Resume;
                // A preserved instance keeps its library. Only the remembered renderer is
                // refreshed, and it is set to null when none was stored.
                PlayToConnect.LastUDN = storedSetting == null ? null : storedSetting[StoredSettingsType.Udn];
                PlaytoContext.RecoveredUDN = storedSetting == null ? null : storedSetting[StoredSettingsType.Udn];
                PlayToConnect.Activate();
            }
            NAC.Activate();
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Sharing state is saved before the library is deactivated. Application_Activated
            // reads it back.
            StoreSharingState();
            PlayToConnect.Deactivate();
            NAC.Deactivate();
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Skydrive exists only when OneDrive was on at start; the setting may have changed since.
            if (Skydrive != null)
            {
                Skydrive.Dispose();
            }
            ZmediaInstance.Close();
            PlaytoContext.Deinitialize();

            // Close only follows a successful Initialise, and AppInit calls Initialise only when
            // the plugin is available.
            if (SvcExists && !SvcError)
            {
                PlayToConnect.Close();
            }
            PlaytoContext.CheckCache(false, "");
            NAC.Stop();
        }

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }

            // release resource
            if(Skydrive != null)
            {
                Skydrive.Dispose();
            }
            ZmediaInstance.Close();
            PlaytoContext.Deinitialize();
            // As in Closing, Close only follows a successful Initialise.
            if (SvcExists && !SvcError)
            {
                PlayToConnect.Close();
            }
            PlaytoContext.CheckCache(false, "");
        }

        #endregion

        #region initial

        // Initialize the phone application.
        private bool phoneApplicationInitialized = false;
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;
            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new Microsoft.Phone.Controls.TransitionFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.UriMapper = new AssociationUriMapper();
            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;
            RootFrame.Navigating += RootFrame_Navigating;
            // Handle reset requests for clearing the backstack
            RootFrame.Navigated += CheckForResetNavigation;
            // This keeps the app running under the lock screen. Once disabled, this mode cannot be
            // turned back on for the life of the process.
            PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Disabled;
            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        void RootFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Only the first forward navigation of this instance sets the session type here,
            // because nothing sets it back to None.
            if (_sessionType == SessionType.None && e.NavigationMode == NavigationMode.New)
            {
                if (e.Uri.ToString().Contains(_DEEPLINK))
                    _sessionType = SessionType.DeepLink;
                else if (e.Uri.ToString().Contains("FirstDecisionPage.xaml"))
                    _sessionType = SessionType.Home;
            }

            if (e.NavigationMode == NavigationMode.Reset)
            {
                // A reset navigation comes from relaunching the running app. The next forward
                // navigation decides whether the restored page is kept or replaced.
                _wasRelaunched = true;
            }
            else if (e.NavigationMode == NavigationMode.New && _wasRelaunched)
            {
                _wasRelaunched = false;

                if (e.Uri.ToString().Contains(_DEEPLINK))
                {
                    _sessionType = SessionType.DeepLink;
                }
                else if (e.Uri.ToString().Contains("FirstDecisionPage.xaml"))
                {
                    // A deep-link session relaunched to FirstDecisionPage becomes a Home session
                    // and is allowed to navigate.
                    if(_sessionType == SessionType.DeepLink)
                    {
                        _sessionType = SessionType.Home;
                    }
                    else
                    {
                        // After a reset, a plain relaunch to FirstDecisionPage is cancelled so the
                        // restored page stays shown. The back stack clearing armed by
                        // CheckForResetNavigation is dropped, so the history is kept.
                        e.Cancel = true;
                        RootFrame.Navigated -= ClearBackStackAfterReset;
                    }
                }
            }
        }

        void RootFrame_Obscured(object sender, ObscuredEventArgs e)
        {
        }

        void RootFrame_Unobscured(object sender, EventArgs e)
        {
        }

        #endregion

        #region complete initial

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        private void CheckForResetNavigation(object sender, NavigationEventArgs e)
        {
            // If the app has received a 'reset' navigation, then we need to check
            // on the next navigation to see if the page stack should be reset
            if (e.NavigationMode == NavigationMode.Reset)
                RootFrame.Navigated += ClearBackStackAfterReset;
        }

        private void ClearBackStackAfterReset(object sender, NavigationEventArgs e)
        {
            // Unregister the event so it doesn't get called again
            RootFrame.Navigated -= ClearBackStackAfterReset;

            // Only clear the stack for 'new' (forward) and 'refresh' navigations
            if (e.NavigationMode != NavigationMode.New && e.NavigationMode != NavigationMode.Refresh)
                return;

            // For UI consistency, clear the entire page stack
            while (RootFrame.RemoveBackEntry() != null)
            {
                ; // do nothing
            }
        }

        #endregion

        #region initial language

        private void InitializeLanguage()
        {
            try
            {
                // Set the font to match the display language defined by the
                // ResourceLanguage resource string for each supported language.
                //
                // Fall back to the font of the neutral language if the Display
                // language of the phone is not supported.
                //
                // If a compiler error is hit then ResourceLanguage is missing from
                // the resource file.
                RootFrame.Language = XmlLanguage.GetLanguage(AppResources.ResourceLanguage);

                // Set the FlowDirection of all elements under the root frame based
                // on the ResourceFlowDirection resource string for each
                // supported language.
                //
                // If a compiler error is hit then ResourceFlowDirection is missing from
                // the resource file.
                FlowDirection flow = (FlowDirection)Enum.Parse(typeof(FlowDirection), AppResources.ResourceFlowDirection);
                RootFrame.FlowDirection = flow;
            }
            catch
            {
                // If an exception is caught here it is most likely due to either
                // ResourceLangauge not being correctly set to a supported language
                // code or ResourceFlowDirection is set to a value other than LeftToRight
                // or RightToLeft.

                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                throw;
            }
        }

        // get url from protocol
        class AssociationUriMapper : UriMapperBase
        {
            private string tempUri;
            public override Uri MapUri(Uri uri)
            {
                tempUri = HttpUtility.UrlDecode(uri.ToString());

                // URI association launch for deep link
                if (tempUri.Contains(_PROTOCOL))
                {
                    // The URI is decoded first so that an escaped "UDN=" still matches. The device
                    // id is the fixed 41 characters after "UDN=", the length of _UUID_PATTERN: 5
                    // for "uuid:" plus 36 for the hyphenated id. A link without a whole id sets
                    // none.
                    int startIndex = tempUri.IndexOf(_DEEPLINK) + _DEEPLINK.Length;
                    if (tempUri.Contains(_DEEPLINK) && startIndex + _UUID_PATTERN.Length <= tempUri.Length)
                    {
                        string extracted = tempUri.Substring(startIndex, _UUID_PATTERN.Length);

                        App.PlayToConnect.LastUDN = extracted;
                    }
                    // Every protocol launch lands on FirstDecisionPage. The extracted id reaches
                    // the page only through App.PlayToConnect.LastUDN.
                    return new Uri("/View/FirstDecisionPage.xaml", UriKind.Relative);
                }
                return uri;
            }
        }
        #endregion

        #region keep & recover state
        private void RecoverSharingState()
        {
            try
            {
                // Restores only when both entries exist. These entries and any OneDrive media
                // entry are removed afterwards, so the state is restored once. An exception skips
                // the removals and leaves them stored.
                if (Settings.Contains(ITEM_KEY) && Settings.Contains(IDLIST_KEY))
                {
                    List<string> item = Settings[ITEM_KEY] as List<string>;
                    List<string> idqueue = Settings[IDLIST_KEY] as List<string>;
                    // A stored value of another type reads as null. Nothing is restored, but the
                    // entries are still cleared.
                    if (item != null && idqueue != null)
                    {
                        // item[2] holds the MediaType name written by FormStorageItem. The
                        // matching cache is generated before the object is looked up.
                        switch ((MediaType) Enum.Parse(typeof(MediaType), item[2]))
                        {
                            case MediaType.Picture:
                                ZmediaInstance.GenerateImageCache();
                                RecoverObject<PictureObject>(item, idqueue);
                                break;
                            case MediaType.Audio:
                                ZmediaInstance.GenerateAudioCache();
                                RecoverObject<SongObject>(item, idqueue);
                                break;
                            case MediaType.Video:
                                ZmediaInstance.GenerateVideoCache();
                                RecoverObject<VideoObject>(item, idqueue);
                                break;
                            default:
                                break;
                        }
                    }
                    if (Settings.Contains(SKYDRIVEMEDIA_KEY))
                    {
                        Settings.Remove(SKYDRIVEMEDIA_KEY);
                    }
                    Settings.Remove(ITEM_KEY);
                    Settings.Remove(IDLIST_KEY);
                    Settings.Save();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Rebuilds the shared item from the six entries laid out by FormStorageItem. The positions
        /// read here must match that order.
        /// </summary>
        private void RecoverObject<T>(List<string> item, List<string> idqueue) where T : MediaObject
        {
            if (item == null || item.Count < 6)
            {
                throw new ArgumentException("item array null or too short");
            }
            if (idqueue == null)
            {
                throw new ArgumentNullException("idqueue can't be null");
            }
            // item[3] is SharingIndex written as a decimal string.
            int index = Int32.Parse(item[3]);
            string id = item[0];
            string container = item[1];
            string list = item[4];
            string navigation = item[5];
            IDictionary<string, object> param;
            // The OneDrive entry decides the source. Without it, the id must parse as an unsigned
            // 32-bit number for the local engine. With it, the six stored OneDrive fields are
            // used. Skydrive exists in that case because the entry is only written while OneDrive
            // is on.
            if (!Settings.Contains(SKYDRIVEMEDIA_KEY))
            {
                T media = ModelFactory.CreateObject<T>(UInt32.Parse(id), ZmediaInstance);
                param = media.FormItemParameters();
            }
            else
            {
                param = Skydrive.RestoreSkyDriveMediaFromStorage(Settings[SKYDRIVEMEDIA_KEY] as List<string>);
            }
            PlaytoContext.NavigationUrl = navigation;
            PlaytoContext.SetMediaItemContext(idqueue, index, param, container, list, Settings.Contains(SKYDRIVEMEDIA_KEY));
        }

        /// <summary>
        /// Returns null when no renderer was stored. The Wi-Fi entry is read without a check
        /// because StoreDMRandWifi always writes it together with the renderer entry. Both entries
        /// are removed.
        /// </summary>
        private IDictionary<Enum, string> RecoverDMRandWifi()
        {
            if (Settings.Contains(DMR_KEY))
            {
                var uid = Settings[DMR_KEY] as string;
                Settings.Remove(DMR_KEY);
                var wifi = Settings[WIFI_KEY] as string;
                Settings.Remove(WIFI_KEY);
                IDictionary<Enum, string> storedSettings = new Dictionary<Enum, string>();
                storedSettings[StoredSettingsType.Udn] = uid;
                storedSettings[StoredSettingsType.WifiName] = wifi;
                return storedSettings;
            }
            return null;
        }

        /// <summary>
        /// The item and id queue are written on every deactivation. The OneDrive entry is written
        /// only while OneDrive is on, the share is from the cloud, and the shared media dictionary
        /// has entries; otherwise an earlier one is removed, so a relaunch restores the local item.
        /// </summary>
        private void StoreSharingState()
        {
            StoreDMRandWifi();
            // store item
            IList<string> item = FormStorageItem();
            IList<string> idqueue = PlaytoContext.SharingIDQueue;
            if (Settings.Contains(ITEM_KEY))
            {
                Settings[ITEM_KEY] = item;
            }
            else
            {
                Settings.Add(ITEM_KEY, item);
            }
            if (Settings.Contains(IDLIST_KEY))
            {
                Settings[IDLIST_KEY] = idqueue;
            }
            else
            {
                Settings.Add(IDLIST_KEY, idqueue);
            }
            Settings.Remove(SKYDRIVEMEDIA_KEY);
            if (PlayToConnect.OneDrive)
            {
                if (PlaytoContext.Cloud && Skydrive.SkyDriveMediaShared != null && Skydrive.SkyDriveMediaShared.Count > 0)
                {
                    // Six fields in a fixed order, handed back to RestoreSkyDriveMediaFromStorage
                    // on relaunch.
                    var skydrivemediaobj = new List<string>
                    {
                        Skydrive.SkyDriveMediaShared["id"],
                        Skydrive.SkyDriveMediaShared["name"],
                        Skydrive.SkyDriveMediaShared["thumbnail"],
                        Skydrive.SkyDriveMediaShared["downloadUri"],
                        Skydrive.SkyDriveMediaShared["fileSize"],
                        Skydrive.SkyDriveMediaShared["type"]
                    };
                    // store skydrive media
                    if (Settings.Contains(SKYDRIVEMEDIA_KEY))
                    {
                        Settings[SKYDRIVEMEDIA_KEY] = skydrivemediaobj;
                    }
                    else
                    {
                        Settings.Add(SKYDRIVEMEDIA_KEY, skydrivemediaobj);
                    }
                }
            }
            Settings.Save();
        }

        /// <summary>
        /// Returns whether a renderer was selected and stored. With none, earlier entries stay as
        /// they are.
        /// </summary>
        private bool StoreDMRandWifi()
        {
            if (null != PlaytoContext.CurrentDMR)
            {
                var dmrUid = PlaytoContext.CurrentDMR.DeviceUDN;
                if (Settings.Contains(DMR_KEY))
                {
                    Settings[DMR_KEY] = dmrUid;
                }
                else
                {
                    Settings.Add(DMR_KEY, dmrUid);
                }
                var wifi = PlayToConnect.WifiName;
                if (Settings.Contains(WIFI_KEY))
                {
                    Settings[WIFI_KEY] = wifi;
                }
                else
                {
                    Settings.Add(WIFI_KEY, wifi);
                }
                return true;
            }
            return false;
        }

        private List<string> FormStorageItem()
        {
            //item string:
            //[0] mediaitemID
            //[1] mediaitem agent id
            //[2] mediatype
            //[3] position in the agent
            //[4] agent type, cloud or local
            //[5] navigation url,the page Progress.xaml
            var item = new List<string>();
            item.Add(PlaytoContext.ItemID);
            item.Add(PlaytoContext.SharingListID);
            // Stored by name so that Enum.Parse in RecoverSharingState can read it back.
            item.Add(PlaytoContext.SharingType.ToString());
            item.Add(PlaytoContext.SharingIndex.ToString());
            item.Add(PlaytoContext.Container);
            item.Add(PlaytoContext.NavigationUrl);
            return item;
        }

        #endregion
    }
}
