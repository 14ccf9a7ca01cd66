/*
 * Gives media-sharing pages a shared application bar and a set of overlay controls, all driven by
 * an IContext play context. The bar buttons and menu items are static. They are created the first
 * time any page is constructed and are reused by every page. Each page attaches their click
 * handlers and its context-event handlers in OnNavigatedTo and detaches them in OnNavigatedFrom,
 * so handlers are live only while that page is navigated to. formAppBar fills the bar according to
 * whether sharing is active and the media type, and it remembers the last layout in _appBarStyle
 * to skip rebuilding the same one. UpdatePlayButton then sets the play/pause icon and the enabled
 * states. ContextEvent and NavigationEvent carry the context's notifications into these handlers.
 */
using System;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using PriviDor.CustomControl;
using PriviDor.Resources;
using PlayToLibrary.Utils;
using PriviDor.Utils;

namespace PriviDor.DataModel
{

    /// <summary>
    /// Subclasses supply the context through the constructor, call InitControl before using any
    /// overlay, and may override SelectionChanged to show the current item.
    /// </summary>
    public abstract class PageBaseClass : PhoneApplicationPage
    {
        /// <summary>
        /// Every bar action and state query in this class goes through this context, so it must be
        /// non-null before the page is navigated to.
        /// </summary>
        public IContext PlayContext;

        /// <summary>
        /// Static, so the bar objects below are built once and the same instances are added to
        /// every page's bar by formAppBar.
        /// </summary>
        static bool _appBarButtonsInitialized = false;
        /// <summary>
        /// Shared bar items; their Text, IconUri and IsEnabled are changed by whichever page is
        /// active, so the state persists across pages.
        /// </summary>
        static ApplicationBarIconButton Button_Play;
        static ApplicationBarIconButton Button_Forward;
        static ApplicationBarIconButton Button_Backward;
        static ApplicationBarMenuItem Menu_Connect;
        static ApplicationBarMenuItem Menu_About;
        static ApplicationBarMenuItem Menu_Volume;
        static ApplicationBarMenuItem Menu_Stopsharing;
        static ApplicationBarMenuItem Menu_Slideshow;
        static ApplicationBarMenuItem Menu_Seek;
        static ApplicationBarMenuItem Menu_Resolution;
        static ApplicationBarMenuItem Menu_Shuffle;

        /// <summary>
        /// Set by InitControl; changeControlUI toggles these two whenever an overlay opens or
        /// closes.
        /// </summary>
        Grid _grid;
        Canvas _canvas;
        /// <summary>
        /// Overlay controls, unset until InitControl runs; the Open, Close and CloseControls
        /// methods dereference them.
        /// </summary>
        VolumeControl _volumeControl;
        SeekControl _seekControl;
        SlideShowControl _slideshowControl;
        ResolutionControl _resolutionControl;
        NowPlaying _nowPlayControl;
        /// <summary>
        /// Kept per page instance, unlike the static bar items, so each new page builds its own bar
        /// on its first formAppBar call.
        /// </summary>
        AppBarStyle _appBarStyle;

        /// <summary>
        /// Recomputed on each OnNavigatedTo; decides whether About is added and which AppBarStyle
        /// value is recorded.
        /// </summary>
        bool _isMainPage = false;


        /// <summary>
        /// The first page constructed also builds the shared bar items, taking the initial shuffle
        /// text from this page's context.
        /// </summary>
        public PageBaseClass(IContext context)
            : base()
        {
            PlayContext = context;
            if (!_appBarButtonsInitialized)
            {
                initializeAppBarButtons();
            }
        }


        /// <summary>
        /// Each overlay's DataContext is bound to App.PlaytoContext, not to the PlayContext field,
        /// so the two must refer to compatible data for the overlays and the bar to agree.
        /// </summary>
        protected void InitControl(Grid grid, Canvas canvas, VolumeControl vc, SeekControl sc, SlideShowControl slc, ResolutionControl rc, NowPlaying nc)
        {
            _grid                       = grid;
            _canvas                     = canvas;
            _volumeControl              = vc;
            _volumeControl.DataContext  = App.PlaytoContext;
            _seekControl                = sc;
            _seekControl.DataContext    = App.PlaytoContext;
            _slideshowControl           = slc;
            _slideshowControl.DataContext = App.PlaytoContext;
            _resolutionControl          = rc;
            _resolutionControl.DataContext = App.PlaytoContext;
            _nowPlayControl             = nc;
            _nowPlayControl.DataContext  = App.PlaytoContext;
        }


        //AppBar functions

        #region AppBar Events


        private void Menu_Seek_Click(object sender, EventArgs e)
        {
            OpenSeekControl();
        }

        private void Menu_Shuffle_Click(object sender, EventArgs e)
        {
            // Only flips the flag; the menu text is refreshed when the menu next opens
            // (ApplicationBar_StateChanged) or when the music layout is rebuilt.
            PlayContext.Shuffle = !PlayContext.Shuffle;
        }

        private void Menu_Stopsharing_Click(object sender, EventArgs e)
        {
            PlayContext.Stop();
        }

        private void Menu_About_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/AboutPage.xaml", UriKind.Relative));
        }

        private void Menu_Connect_Click(object sender, EventArgs e)
        {
            GoToConnectionPage();
        }

        /// <summary>
        /// Public so an overlay's change event can be wired to it; the context reads the new value
        /// itself.
        /// </summary>
        public void VolumeControl_VolumeChanged(object sender, EventArgs e)
        {
            PlayContext.VolumeChanged();
        }

        public void SeekController_MediaPositionChanged(object sender, EventArgs e)
        {
            PlayContext.MediaPositionChanged();
        }

        void Menu_Slideshow_Click(object sender, EventArgs e)
        {
            OpenSlideShowControl();
        }

        void Menu_Resolution_Click(object sender, EventArgs e)
        {
            OpenResolutionControl();
        }

        void Menu_Volume_Click(object sender, EventArgs e)
        {
            OpenVolumeControl();
        }

        void Button_Backward_Click(object sender, EventArgs e)
        {
            PlayContext.SkipPrevious(true);
        }

        /// <summary>
        /// Toggles by media type: pictures start or stop the slideshow, music and video play or
        /// pause, and any other type does nothing. The icon is then refreshed at once rather than
        /// waiting for a context event.
        /// </summary>
        void Button_Play_Click(object sender, EventArgs e)
        {
            switch (PlayContext.SharingType)
            {
                // For pictures, Pause stops a running slideshow; otherwise the context is switched
                // into slideshow mode.
                case MediaType.Picture:
                    if (PlayContext.IsSlideShow)
                    {
                        PlayContext.Pause();
                    }
                    else
                    {
                        PlayContext.SetPlayMode(PlayMode.SlideShow);
                    }
                    break;

                case MediaType.Music:
                case MediaType.Video:
                    if (PlayContext.IsPlaying)
                    {
                        PlayContext.Pause();
                    }
                    else
                    {
                        PlayContext.Play();
                    }
                    break;
                default:
                    break;
            }
            UpdatePlayButton();
        }

        void Button_Forward_Click(object sender, EventArgs e)
        {
            PlayContext.SkipNext(true);
        }

        #endregion


        //Navigation

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Mirrors each subscription in OnNavigatedTo. Because the bar items are static, a
            // handler left attached here would keep firing for this page after another page
            // attaches its own.
            base.OnNavigatedFrom(e);

            PlayContext.Ev_ContextEvent -= PlayContext_ContextEvent;
            PlayContext.Ev_NavigationEvent -= this.PlayContextNavigationEvent;

            Button_Play.Click -= Button_Play_Click;
            Button_Forward.Click -= Button_Forward_Click;
            Button_Backward.Click -= Button_Backward_Click;

            Menu_Connect.Click -= Menu_Connect_Click;
            Menu_About.Click -= Menu_About_Click;
            Menu_Volume.Click -= Menu_Volume_Click;
            Menu_Stopsharing.Click -= Menu_Stopsharing_Click;
            Menu_Slideshow.Click -= Menu_Slideshow_Click;
            Menu_Shuffle.Click -= Menu_Shuffle_Click;
            Menu_Seek.Click -= Menu_Seek_Click;
            Menu_Resolution.Click -= Menu_Resolution_Click;

            ApplicationBar.StateChanged -= ApplicationBar_StateChanged;

        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Exact comparison with the original URI string, so the same page reached with a query
            // string does not count as the main page.
            _isMainPage = e.Uri.OriginalString == "/View/LandingPage.xaml";

            // Subscriptions come before formAppBar and the selection replay, so events raised from
            // here on reach this page.
            PlayContext.Ev_ContextEvent += PlayContext_ContextEvent;
            PlayContext.Ev_NavigationEvent += PlayContextNavigationEvent;

            Button_Play.Click       += Button_Play_Click;
            Button_Forward.Click    += Button_Forward_Click;
            Button_Backward.Click   += Button_Backward_Click;
            
            Menu_Connect.Click      += Menu_Connect_Click;
            Menu_About.Click        += Menu_About_Click;
            Menu_Volume.Click       += Menu_Volume_Click;
            Menu_Stopsharing.Click  += Menu_Stopsharing_Click;
            Menu_Slideshow.Click    += Menu_Slideshow_Click;
            Menu_Seek.Click         += Menu_Seek_Click;
            Menu_Resolution.Click   += Menu_Resolution_Click;
            Menu_Shuffle.Click      += Menu_Shuffle_Click;

            // Builds or skips the layout for the current sharing state; this page's _appBarStyle
            // decides whether a rebuild happens.
            formAppBar();

            // When sharing is already running, the subclass is told the current index and list so
            // the view can show it; tombstone is passed as false.
            if (PlayContext.Sharing)
            {
                SelectionChanged(PlayContext.SharingIndex, PlayContext.SharingListID, false);
            }

            // Attached last, after formAppBar has put the current items into the bar.
            ApplicationBar.StateChanged += ApplicationBar_StateChanged;

        }

        /// <summary>
        /// Runs on every bar state change but acts only when the menu opens and the shuffle item is
        /// in this bar, which only the music layout adds.
        /// </summary>
        private void ApplicationBar_StateChanged( object sender, ApplicationBarStateChangedEventArgs e )
        {
            if ( e.IsMenuVisible &&
                ApplicationBar.MenuItems.Contains( Menu_Shuffle ) )
            {
                Menu_Shuffle.Text = PlayContext.Shuffle
                   ? AppResources.NLPlayToCustomAppBarShuffleToggleOffMenuText
                   : AppResources.NLPlayToCustomAppBarShuffleToggleMenuText;
            }
        }

        /// <summary>
        /// PlayState changes either pause a one-item slideshow or are forwarded to
        /// SelectionChanged. After any event the bar is re-formed, which is cheap when the style is
        /// unchanged, and the play button is refreshed.
        /// </summary>
        private void PlayContext_ContextEvent(object sender, ContextEvent contextEvent)
        {
            if (contextEvent.PropertyName == ContextEvent.PlayStateProperty)
            {
                // Example: a slideshow whose SharingIDQueue holds 1 item is paused here, and no
                // selection change is forwarded for that event.
                if (PlayContext != null
                    && PlayContext.IsSlideShow
                    && PlayContext.SharingIDQueue.Count == 1)
                {
                    PlayContext.Pause();
                }
                else
                {
                    SelectionChanged(contextEvent.Index, contextEvent.ListID, contextEvent.Tombstone);
                }
            }
            formAppBar();
            UpdatePlayButton();
        }

        /// <summary>
        /// Lets the context drive navigation; the URL is always treated as relative.
        /// </summary>
        private void PlayContextNavigationEvent(object sender, NavigationEvent e)
        {
            NavigationService.Navigate(new Uri(e.NavigationUrl, UriKind.Relative));
        }

        public void NavigateToSharing()
        {
            // A null URL leaves the page where it is.
            if (PlayContext.NavigationUrl != null)
            {
                NavigationService.Navigate(new Uri(PlayContext.NavigationUrl, UriKind.Relative));
            }
        }

        public void GoToConnectionPage()
        {
            NavigationService.Navigate(new Uri("/View/ConnectionView.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Called from OnNavigatedTo and for PlayState events; the base does nothing.
        /// </summary>
        public virtual void SelectionChanged(int index, String listId, bool tombstone = false)
        {
        }


        #region AppBar UI make

        /// <summary>
        /// Runs only while _appBarButtonsInitialized is false; each item is created with its
        /// localized text.
        /// </summary>
        void initializeAppBarButtons()
        {
            // Buttons

            Button_Play = new ApplicationBarIconButton(new Uri("/Assets/AppBar/transport.play.png", UriKind.Relative));
            Button_Play.Text = AppResources.NLPlayToButtonIconPlayText;

            // The skip icons swap with flow direction: left-to-right gives next=ff and
            // previous=rew, right-to-left gives next=rew and previous=ff.
            bool LeftToRight = App.RootFrame.FlowDirection == FlowDirection.LeftToRight;
            string nextIcon = LeftToRight ? "/Assets/AppBar/transport.ff.png" : "/Assets/AppBar/transport.rew.png";
            string previousIcon = LeftToRight ? "/Assets/AppBar/transport.rew.png" : "/Assets/AppBar/transport.ff.png";

            Button_Forward = new ApplicationBarIconButton(new Uri(nextIcon, UriKind.Relative));
            Button_Forward.Text = AppResources.NLPlayToNokiaButtonIconNextText;

            Button_Backward = new ApplicationBarIconButton(new Uri(previousIcon, UriKind.Relative));
            Button_Backward.Text = AppResources.NLPlayToNokiaButtonIconPreviousText;


            // Menu items


            Menu_Volume = new ApplicationBarMenuItem(AppResources.NLPlayToCustomAppBarVolumeMenuText);
            Menu_About = new ApplicationBarMenuItem(AppResources.NLPlayToMainScreenAppBarAboutText);
            Menu_Connect = new ApplicationBarMenuItem(AppResources.NLPlayToMainScreenAppBarConnectionText);

            String shuffleText = PlayContext.Shuffle
                ? AppResources.NLPlayToCustomAppBarShuffleToggleOffMenuText
                : AppResources.NLPlayToCustomAppBarShuffleToggleMenuText;

            Menu_Shuffle = new ApplicationBarMenuItem(shuffleText);

            Menu_Stopsharing = new ApplicationBarMenuItem(AppResources.NLPlayToCustomAppBarStopSharingMenuText);
            Menu_Slideshow = new ApplicationBarMenuItem(AppResources.NLPlayToCustomAppBarSlideshowSpeedMenuText);
            Menu_Seek = new ApplicationBarMenuItem(AppResources.NLPlayToCustomAppBarSeekMenuText);
            Menu_Resolution = new ApplicationBarMenuItem(AppResources.NLPlayToCustomAppBarImageQualityMenuText);

            // Set only after every item exists, so a constructor that sees true can rely on all of
            // them.
            _appBarButtonsInitialized = true;
        }

        /// <summary>
        /// Sharing pictures or internet-radio pictures gives Slideshow, Resolution, Connect and
        /// StopSharing. Music gives Volume, Seek, Shuffle, Connect and StopSharing. Video gives
        /// Volume, Seek, Connect and StopSharing. About is added on the main page, and each of
        /// these layouts gets Backward, Play and Forward. Another media type while sharing leaves
        /// the bar untouched. Without sharing, the bar is minimized with Connect, plus About on the
        /// main page.
        /// </summary>
        private void formAppBar()
        {
            if (PlayContext.Sharing)
            {
                switch (PlayContext.SharingType)
                {
                    case MediaType.Picture:
                    case MediaType.InternetRadioPicture:
                        // unnecessary to set the same appbar pattern twice
                        if ((_isMainPage &&
                                _appBarStyle == AppBarStyle.PictureMainPage) ||
                            (!_isMainPage &&
                                _appBarStyle == AppBarStyle.Picture))
                        {
                            break;
                        }
                        // Both collections are cleared before adding, so no item is added twice.
                        ApplicationBar.MenuItems.Clear();
                        ApplicationBar.Buttons.Clear();
                        ApplicationBar.Mode = ApplicationBarMode.Default;
                        /* Menu Handling */
                        ApplicationBar.MenuItems.Add(Menu_Slideshow);
                        ApplicationBar.MenuItems.Add(Menu_Resolution);

                        ApplicationBar.MenuItems.Add(Menu_Connect);
                        ApplicationBar.MenuItems.Add(Menu_Stopsharing);
                        if (_isMainPage)
                        {
                            ApplicationBar.MenuItems.Add(Menu_About);
                            _appBarStyle = AppBarStyle.PictureMainPage;
                        }
                        else
                        {
                            _appBarStyle = AppBarStyle.Picture;
                        }

                        /* Button Handling */
                        ApplicationBar.Buttons.Add(Button_Backward);
                        ApplicationBar.Buttons.Add(Button_Play);
                        ApplicationBar.Buttons.Add(Button_Forward);
                        break;
                    case MediaType.Music:
                        if ((_isMainPage &&
                                _appBarStyle == AppBarStyle.SongMainPage) ||
                            (!_isMainPage &&
                                _appBarStyle == AppBarStyle.Song))
                        {
                            break;
                        }
                        ApplicationBar.MenuItems.Clear();
                        ApplicationBar.Buttons.Clear();
                        ApplicationBar.Mode = ApplicationBarMode.Default;
                        /* Menu Handling */
                        ApplicationBar.MenuItems.Add(Menu_Volume);
                        ApplicationBar.MenuItems.Add(Menu_Seek);


                        // The text is refreshed before the item is added, because shuffle may have
                        // changed since the bar was last built.
                        Menu_Shuffle.Text = PlayContext.Shuffle
                            ? AppResources.NLPlayToCustomAppBarShuffleToggleOffMenuText
                            : AppResources.NLPlayToCustomAppBarShuffleToggleMenuText;
                        ApplicationBar.MenuItems.Add(Menu_Shuffle);
                        ApplicationBar.MenuItems.Add(Menu_Connect);
                        ApplicationBar.MenuItems.Add(Menu_Stopsharing);
                        if (_isMainPage)
                        {
                            ApplicationBar.MenuItems.Add(Menu_About);
                            _appBarStyle = AppBarStyle.SongMainPage;
                        }
                        else
                        {
                            _appBarStyle = AppBarStyle.Song;
                        }

                        /* Button Handling */
                        ApplicationBar.Buttons.Add(Button_Backward);
                        ApplicationBar.Buttons.Add(Button_Play);
                        ApplicationBar.Buttons.Add(Button_Forward);
                        break;
                    case MediaType.Video:
                        if ((_isMainPage &&
                                _appBarStyle == AppBarStyle.VideoMainPage) ||
                            (!_isMainPage &&
                                _appBarStyle == AppBarStyle.Video))
                        {
                            break;
                        }
                        ApplicationBar.MenuItems.Clear();
                        ApplicationBar.Buttons.Clear();
                        ApplicationBar.Mode = ApplicationBarMode.Default;
                        /* Menu Handling */
                        ApplicationBar.MenuItems.Add(Menu_Volume);
                        ApplicationBar.MenuItems.Add(Menu_Seek);

                        ApplicationBar.MenuItems.Add(Menu_Connect);
                        ApplicationBar.MenuItems.Add(Menu_Stopsharing);
                        if (_isMainPage)
                        {
                            ApplicationBar.MenuItems.Add(Menu_About);
                            _appBarStyle = AppBarStyle.VideoMainPage;
                        }
                        else
                        {
                            _appBarStyle = AppBarStyle.Video;
                        }

                        /* Button Handling */
                        ApplicationBar.Buttons.Add(Button_Backward);
                        ApplicationBar.Buttons.Add(Button_Play);
                        ApplicationBar.Buttons.Add(Button_Forward);
                        break;
                }
            }
            else
            {
                // unnecessary to set the same appbar pattern twice
                if (_appBarStyle != AppBarStyle.NoSharing)
                {
                    ApplicationBar.MenuItems.Clear();
                    ApplicationBar.Buttons.Clear();
                    ApplicationBar.Mode = ApplicationBarMode.Minimized;

                    // Menu Handling
                    ApplicationBar.MenuItems.Add(Menu_Connect);

                    _appBarStyle = AppBarStyle.NoSharing;
                }
                if (_isMainPage && !ApplicationBar.MenuItems.Contains(Menu_About))
                {
                    ApplicationBar.MenuItems.Add(Menu_About);
                }

            }
        }

        /// <summary>
        /// Same as the non-sharing layout but unconditional and without About. A later formAppBar
        /// while not sharing keeps these items but still appends About on the main page.
        /// </summary>
        protected void HideAppBar()
        {
            ApplicationBar.MenuItems.Clear();
            ApplicationBar.Buttons.Clear();
            ApplicationBar.Mode = ApplicationBarMode.Minimized;

            // Menu Handling
            ApplicationBar.MenuItems.Add(Menu_Connect);
            _appBarStyle = AppBarStyle.NoSharing;
        }

        protected void UpdatePlayButton()
        {
            // A lost connection rebuilds the bar first, so the bar can change to the non-sharing
            // layout if the context reports sharing as ended.
            if (!PlayContext.Connected)
            {
                formAppBar();
            }

            bool isPlaying = false;
            // Defaults to true when there is no queue, so the skip buttons stay enabled in that
            // case.
            bool isMoreThanOne = true;
            if (PlayContext.SharingIDQueue != null)
            {
                // Example: a queue of 1 gives false, so Backward and Forward are disabled and a
                // picture slideshow counts as not playing.
                isMoreThanOne = PlayContext.SharingIDQueue.Count > 1;
            }
            switch (PlayContext.SharingType)
            {
                case MediaType.Picture:
                    // A picture counts as playing only when a slideshow runs over more than one
                    // item.
                    isPlaying = isMoreThanOne && PlayContext.IsSlideShow;
                    break;
                case MediaType.Music:
                case MediaType.Video:
                    isPlaying = PlayContext.IsPlaying;
                    break;
                default:
                    break;
            }
            Button_Backward.IsEnabled = isMoreThanOne;
            Button_Forward.IsEnabled = isMoreThanOne;
            if (isPlaying)
            {
                Button_Play.Text = AppResources.NLPlayToNokiaButtonIconPlayPauseText;
                Button_Play.IconUri = new Uri("/Assets/AppBar/transport.pause.png", UriKind.Relative);

                // The pause icon is shown but enabled only if the context reports the
                // PauseSupported flag; Seek follows the SeekSupported flag the same way.
                if ((PlayContext.SupportedPlayState & SupportedActions.PauseSupported) == SupportedActions.PauseSupported)
                {
                    Button_Play.IsEnabled = true;
                }
                else
                {
                    Button_Play.IsEnabled = false;
                }

                if ((PlayContext.SupportedPlayState & SupportedActions.SeekSupported) == SupportedActions.SeekSupported)
                {
                    Menu_Seek.IsEnabled = true;
                }
                else
                {
                    Menu_Seek.IsEnabled = false;
                }
            }
            else
            {
                // In this branch Menu_Seek is not touched and keeps whatever state it was last
                // given.
                Button_Play.Text = AppResources.NLPlayToButtonIconPlayText;
                Button_Play.IconUri = new Uri("/Assets/AppBar/transport.play.png", UriKind.Relative);
                // Play is enabled for pictures only with more than one item; for every other type
                // it is always enabled.
                if (PlayContext.SharingType == MediaType.Picture)
                {
                    Button_Play.IsEnabled = isMoreThanOne;
                }
                else
                {
                    Button_Play.IsEnabled = true;
                }
            }
        }

        #endregion

        #region Control Visibility

        /// <summary>
        /// true means an overlay is closing: the bar is shown, the grid takes touch again and the
        /// canvas collapses. false does the reverse.
        /// </summary>
        private void changeControlUI( bool close )
        {
            ApplicationBar.IsVisible = close;
            _grid.IsHitTestVisible = close;
            _canvas.Visibility = close ? Visibility.Collapsed : Visibility.Visible;
        }

        protected void OpenVolumeControl()
        {
            changeControlUI( false );
            _volumeControl.Open();
        }

        protected void OpenSlideShowControl()
        {
            changeControlUI( false );
            _slideshowControl.Open();
        }

        protected void OpenResolutionControl()
        {
            changeControlUI( false );
            _resolutionControl.Open();
        }

        protected void CloseVolumeControl()
        {
            changeControlUI( true );
            _volumeControl.Close();
        }

        protected void CloseSlideShowControl()
        {
            changeControlUI( true );
            _slideshowControl.Close();
        }

        protected void OpenSeekControl()
        {
            changeControlUI( false );
            _seekControl.Open();
        }

        protected void CloseSeekControl()
        {
            changeControlUI( true );
            _seekControl.Close();
        }

        protected void CloseResolutionControl()
        {
            changeControlUI( true );
            _resolutionControl.Close();
        }

        /// <summary>
        /// Closes the first open overlay, checked in the order volume, slideshow, seek, resolution.
        /// Returns true if one was open and false if none was.
        /// </summary>
        protected bool CloseControls()
        {
            if ( _volumeControl.IsOpen )
            {
                CloseVolumeControl();
                return true;
            }

            if ( _slideshowControl.IsOpen )
            {
                // If the speed picker is expanded or its ActualHeight exceeds 100, only mouse
                // capture is released and the slideshow control stays open; true is still
                // returned.
                if ( _slideshowControl.SpeedPicker.ListPickerMode == ListPickerMode.Expanded ||
                    _slideshowControl.SpeedPicker.ActualHeight > 100 )
                {
                    _slideshowControl.SpeedPicker.ReleaseMouseCapture();
                }
                else
                {
                    CloseSlideShowControl();
                }
                return true;
            }

            if ( _seekControl.IsOpen )
            {
                CloseSeekControl();
                return true;
            }

            if ( _resolutionControl.IsOpen )
            {
                CloseResolutionControl();
                return true;
            }

            return false;
        }

        #endregion

    }
    /// <summary>
    /// Payload of Ev_ContextEvent. PropertyName is compared with the constants below, and Index,
    /// ListID and Tombstone are passed to SelectionChanged.
    /// </summary>
    public class ContextEvent : EventArgs
    {
        // constants can be used to observe specific properties
        public const string PlayStateProperty = "PlayState";
        /// <summary>
        /// Only PlayStateProperty is checked in this file; events with other names still re-form
        /// the bar and refresh the play button.
        /// </summary>
        public const string SupportActionsProperty = "SupportedActions";

        /// <summary>
        /// Data and SharingType are stored but not read by the page class.
        /// </summary>
        public int Data;
        public MediaType SharingType;
        public String ListID;
        public int Index;
        public String PropertyName;
        public bool Tombstone;

        public ContextEvent(string propertyName, int data, MediaType sharingType, string listID, int index, bool tombstone = false)
        {
            PropertyName = propertyName;
            Data = data;
            SharingType = sharingType;
            ListID = listID;
            Index = index;
            Tombstone = tombstone;
        }
    }
    /// <summary>
    /// Payload of Ev_NavigationEvent; the page navigates to NavigationUrl as a relative URI.
    /// </summary>
    public class NavigationEvent : EventArgs
    {
        public String NavigationUrl;
        public NavigationEvent(String navigationUrl)
        {
            NavigationUrl = navigationUrl;
        }
    }
}
