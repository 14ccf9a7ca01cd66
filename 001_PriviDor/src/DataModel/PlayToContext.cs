/*
 * Holds the state of one media-sharing session with a remote renderer and drives it. Callers set
 * an item list and current item through SetMediaItemContext, then call Play, Pause, Stop and the
 * skip methods, which forward to the renderer from the connection interface and raise ContextEvent
 * notifications. Renderer reports arrive through the connection interface's event and are
 * marshalled onto the UI dispatcher. They update volume, position, supported actions and the
 * renderer state, which ChangeDmrState turns into play-state changes, auto-advance or teardown.
 * Two dispatcher timers share this state: one advances the queue after a set number of seconds,
 * the other counts the position up once a second. Initialize creates the advance timer and stores
 * the connection interface that CurrentDMR, TVResolution and SlideShowSpeed read, so it has to run
 * before those are used.
 */
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using PriviDor.CustomControl;
using PriviDor.Resources;
using PriviDor.Utils;
using Nokia.Analytics;
using PlayToLibrary.Interface;
using PlayToLibrary.Utils;
using PlayToRT;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Windows.ApplicationModel;

namespace PriviDor.DataModel
{
    /// <summary>
    /// Bound by views through INotifyPropertyChanged; most setters here raise change notifications
    /// for every derived property they affect.
    /// </summary>
    public class PlayToContext : IContext, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by Initialize. CurrentDMR, TVResolution and SlideShowSpeed dereference it
        /// without a null check.
        /// </summary>
        private IConnect _connectInterface;
        /// <summary>
        /// Passed to ModelFactory to build the parameter dictionary of a local (non-cloud) item
        /// from its numeric id.
        /// </summary>
        private IZmediaInterface _zMediaInterface;
        /// <summary>
        /// Decides what an Inactive renderer report does: single advances to the next queue item
        /// after a finished one, remote tears the session down, and slideshow only marks it
        /// stopped, because its advance comes from _advanceOnTimeout.
        /// </summary>
        private PlayMode _playMode;
        /// <summary>
        /// Normally written through CurrentPlayState so IsPlaying and Paused are notified. The
        /// reconnect path writes the field directly and raises no notification.
        /// </summary>
        private PlayState _currentPlayState;
        /// <summary>
        /// The last renderer state handled by ChangeDmrState. A DMRState report equal to it is
        /// ignored unless the session is returning from background.
        /// </summary>
        private DMRState _dmrState;
        public string _shareRootMediaId;
        /// <summary>
        /// Position in _sharingIDQueue. It is -1 after teardown, and briefly during a wrap so that
        /// SkipNext's increment lands on 0.
        /// </summary>
        private int _queueIndex;
        /// <summary>
        /// Ids are strings. They are parsed as uint for local items and compared with ID_S for
        /// cloud items.
        /// </summary>
        private IList<string> _sharingIDQueue;
        /// <summary>
        /// Current item's parameters. Keys read here are Type, Id, Name, FileTime, Artist, FilePath
        /// and Duration.
        /// </summary>
        private IDictionary<string, object> _sharingItemInfo;
        /// <summary>
        /// Root name shown by Container. When it is empty, Container falls back to the item's date
        /// or artist.
        /// </summary>
        private string _sharingItemContainer;
        private string _navigationUrl;
        private bool _sharing;
        /// <summary>
        /// Created by Initialize with an interval of _slideShowSpeed seconds. Each tick advances
        /// one item and stops the timer, and ChangeDmrState starts it again when the next image
        /// becomes Active.
        /// </summary>
        private DispatcherTimer _advanceOnTimeout;
        /// <summary>
        /// Seconds between slides. The SlideShowSpeed setter keeps it at one of three steps derived
        /// from the connection interface.
        /// </summary>
        private int _slideShowSpeed;
        /// <summary>
        /// Set by SetUserInitiatedDisconnect so the notConnected report that follows shows no
        /// dialog. It is cleared on the next connected report.
        /// </summary>
        private bool _userInitiatedDisconnect;
        /// <summary>
        /// One-second timer that adds one to MediaPosition between renderer position reports, until
        /// MediaLength is reached.
        /// </summary>
        private DispatcherTimer _mediaPositionTimer;
        /// <summary>
        /// Seconds into the current item, kept at or below MediaLength by the MediaPosition setter.
        /// </summary>
        private int _MediaPosition;
        private bool _isProgressing;
        /// <summary>
        /// Set when the recovered device reconnects. The next DMRState report reads it, is forced
        /// through ChangeDmrState even if the state is unchanged, and then clears it.
        /// </summary>
        private bool _returnFromBackground;
        private int _volume;
        public event PropertyChangedEventHandler PropertyChanged;
        public event NavigationEventHandler Ev_NavigationEvent;
        /// <summary>
        /// Context events carry a name, a value cast from PlayState or SupportedActions, the media
        /// type, the root id and an index. The index is -1 when no item is current and -2 when
        /// stopping after a return from background.
        /// </summary>
        public event ContextEventHandler Ev_ContextEvent;
        /// <summary>
        /// When true, queue ids refer to objects in App.Skydrive's media queue rather than the
        /// local library.
        /// </summary>
        private bool cloud_;

        #region Interface implementation
        public bool Cloud
        {
            get { return cloud_; }
            set { cloud_ = value; }
        }

        /// <summary>
        /// Reads through _connectInterface without a null check, so it needs Initialize to have
        /// run.
        /// </summary>
        public IDMR CurrentDMR
        {
            get
            {
                return _connectInterface.CurrentDMR;
            }
        }

        /// <summary>
        /// Tests _connectInterface for null first, so it returns false before Initialize instead of
        /// throwing.
        /// </summary>
        public bool Connected
        {
            get
            {
                return _connectInterface != null && _connectInterface.CurrentDMR != null && _connectInterface.CurrentDMR.ConnectionState == ConnectionStateType.connected;
            }
        }

        /// <summary>
        /// Also notifies MediaDetailsVisibility, whose value depends on _sharing.
        /// </summary>
        public bool Sharing
        {
            get
            {
                return _sharing;
            }
            set
            {
                _sharing = value;
                NotifyPropertyChanged("Sharing");
                NotifyPropertyChanged("MediaDetailsVisibility");
            }
        }

        /// <summary>
        /// Transitioning and SlideShow count as playing, so a running slideshow reads as playing to
        /// bindings.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return _currentPlayState == PlayState.Playing || _currentPlayState == PlayState.Transitioning || _currentPlayState == PlayState.SlideShow;
            }
        }

        /// <summary>
        /// Stopped counts as paused here, so an idle session also shows as paused.
        /// </summary>
        public bool Paused
        {
            get
            {
                return _currentPlayState == PlayState.Stopped || _currentPlayState == PlayState.Paused;
            }
        }

        public bool IsProgressing
        {
            get { return _isProgressing; }
            set
            {
                _isProgressing = value;
                NotifyPropertyChanged("IsProgressing");
            }
        }

        /// <summary>
        /// When a connected report arrives for this UDN, the session is treated as recovered. Any
        /// connected report clears it, and Disconnect clears it too.
        /// </summary>
        public string RecoveredUDN
        {
            get;
            set;
        }

        /// <summary>
        /// Write-only. It changes the mode without the timer and state side effects that
        /// SetPlayMode applies.
        /// </summary>
        public PlayMode PlayingMode
        {
            set
            {
                _playMode = value;
            }
        }

        public bool AlbumAutoPlay
        {
            get;
            set;
        }

        /// <summary>
        /// Persisted under the key imgPath by Deinitialize and read back by Initialize. Each Play
        /// of a local image updates it.
        /// </summary>
        public string LastSharedImagePath
        {
            get;
            set;
        }

        public bool AutoShareAfterConnection
        {
            get;
            set;
        }

        public bool IsPlayStatePaused
        {
            get
            {
                return _currentPlayState == PlayState.Paused;
            }
        }

        public bool IsSlideShow
        {
            get
            {
                return _currentPlayState == PlayState.SlideShow;
            }
        }
        #endregion

        #region PlayToContext
        /// <summary>
        /// Starts idle: remote mode, Stopped, renderer Inactive and no supported actions. Only the
        /// position timer is made here, because the advance timer's interval comes from the
        /// connection interface given to Initialize.
        /// </summary>
        public PlayToContext(IZmediaInterface zMediaInterface)
        {
            _zMediaInterface = zMediaInterface;
            _playMode = PlayMode.remote;
            _currentPlayState = PlayState.Stopped;
            _dmrState = DMRState.Inactive;
            SupportedPlayState = SupportedActions.None;
            _mediaPositionTimer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _mediaPositionTimer.Tick += new EventHandler(_mediaPosition_tick);
        }

        /// <summary>
        /// Plays a cloud item once its download completes, working on the UI dispatcher because it
        /// sets bound properties. A non-OK result, an empty queue or an id that is no longer the
        /// current position leaves playback alone, and exceptions are swallowed.
        /// </summary>
        private void Skydrive_DownloadDone(object sender, DownloadResult result)
        {
            App.RootFrame.Dispatcher.BeginInvoke(delegate()
            {
                try
                {
                    // Any status other than OK means the download failed.
                    if (result == null || result.Status != DownloadStatus.OK)
                    {
                        return;
                    }

                    if (_sharingIDQueue == null || _sharingIDQueue.Count == 0)
                    {
                        return;
                    }

                    // Only the item at the current queue position is played. A download that
                    // finishes after the user has skipped on does not replace the item now shown.
                    if (result.Id == _sharingIDQueue[_queueIndex])
                    {
                        SkyDriveMediaObject sky = null;
                        // Searches App.Skydrive.MediaQ for the object whose ID_S matches the
                        // finished download.
                        foreach (SkyDriveMediaObject sm in App.Skydrive.MediaQ.Q)
                        {
                            if (sm.ID_S == result.Id)
                            {
                                sky = sm;
                                break;
                            }
                        }

                        if (sky != null)
                        {
                            sky.FilePath = result.FilePath;
                            sky.Size = result.Size;
                            // FilePath and Size are set before FormItemParameters is called. A
                            // null result leaves the current item and playback unchanged.
                            IDictionary<string, object> par = sky.FormItemParameters();
                            if (par != null)
                            {
                                CurrentSharingItem = par;
                                Play();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
                );

        }

        /// <summary>
        /// Takes the connection interface and starts the slide interval at the fast speed. It
        /// subscribes to renderer reports, restores the last image path, and attaches the download
        /// handler only when App.PlayToConnect.OneDrive is set.
        /// </summary>
        public void Initialize(IConnect connectInterface)
        {
            _slideShowSpeed = connectInterface.SlideShowSpeedFast;
            _advanceOnTimeout = new DispatcherTimer()
                    {
                        Interval = TimeSpan.FromSeconds(_slideShowSpeed)
                    };
            _advanceOnTimeout.Tick += new EventHandler(_advanceOnTimeout_Tick);
            _connectInterface = connectInterface;
            _connectInterface.ConnectionEventHandler += new ConnectionHandler(_connectInterface_ConnectionEventHandler);
            LoadLastSharedImagePath();
            if (App.PlayToConnect.OneDrive)
            {
                App.Skydrive.DownloadDone += Skydrive_DownloadDone;
            }
        }

        /// <summary>
        /// Saves the image path, then detaches what Initialize attached. Removing with a new
        /// delegate instance works because delegate removal compares target and method.
        /// </summary>
        public void Deinitialize()
        {
            SaveLastSharedImagePath();
            if (_connectInterface != null)
            {
                _connectInterface.ConnectionEventHandler -= new ConnectionHandler(_connectInterface_ConnectionEventHandler);
            }
            // App.Skydrive exists only when OneDrive was on at start.
            if (App.Skydrive != null)
            {
                App.Skydrive.DownloadDone -= Skydrive_DownloadDone;
            }
        }

        /// <summary>
        /// Starts the advance timer only when the state is not already SlideShow. Called during a
        /// slideshow, it stops a running timer instead; either way the state ends as SlideShow. For
        /// example, from Stopped with a speed of 5, the timer is set to 5 s and started.
        /// </summary>
        private void SetSlideShow()
        {
            if (CurrentPlayState != PlayState.SlideShow)
            {
                _advanceOnTimeout.Interval = new TimeSpan(0, 0, _slideShowSpeed);
                _advanceOnTimeout.Start();
            }
            else if (_advanceOnTimeout.IsEnabled)
            {
                _advanceOnTimeout.Stop();
            }
            CurrentPlayState = PlayState.SlideShow;

        }

        /// <summary>
        /// Stores the mode, then applies its side effects. Slideshow goes through SetSlideShow;
        /// remote and single stop any pending advance and set Stopped, with the null check covering
        /// calls before Initialize.
        /// </summary>
        public void SetPlayMode(PlayMode mode)
        {
            _playMode = mode;
            switch (mode)
            {
                case PlayMode.slideshow:
                    SetSlideShow();
                    break;
                case PlayMode.remote:
                case PlayMode.single:
                    if (_advanceOnTimeout != null && _advanceOnTimeout.IsEnabled)
                    {
                        _advanceOnTimeout.Stop();
                    }
                    CurrentPlayState = PlayState.Stopped;
                    break;

            }
        }

        /// <summary>
        /// Clears cached files from isolated storage when free space, in MB, is below
        /// App.PlayToConnect.LowSpace. With check false, available stays 0, so any positive
        /// threshold runs the cleanup. For example, 52428800 free bytes / 1048576 gives 50, which
        /// is below a threshold of 100.
        /// </summary>
        public void CheckCache(bool check = true, string keptFile = "")
        {
            using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                long available = 0;
                if (check)
                {
                    // Integer division truncates, so 1.9 MB free reads as 1.
                    available = isoStore.AvailableFreeSpace / 1048576; // convert it into MB
                }
                if (available < App.PlayToConnect.LowSpace)
                {
                    string[] allfiles = isoStore.GetFileNames();
                    foreach (string fileName in allfiles)
                    {
                        // && binds tighter than ||, so any name containing "jpg" or "JPG" matches
                        // whatever the OneDrive setting. The root id test needs OneDrive on, its
                        // instance (made at start only) and a non-empty RootId.
                        if (fileName.Contains("jpg") || fileName.Contains("JPG") || (App.PlayToConnect.OneDrive) && App.Skydrive != null && !(string.IsNullOrEmpty(App.Skydrive.RootId)) && fileName.Contains(App.Skydrive.RootId))
                        {

                            try
                            {
                                // With check true, a matching file is deleted only when OneDrive
                                // is on and the name does not contain FinishedDownload (or
                                // FinishedDownload is empty). With OneDrive off, nothing is
                                // deleted. With check false, every matching file goes.
                                if (!check || ((App.PlayToConnect.OneDrive) && (string.IsNullOrEmpty(App.Skydrive.FinishedDownload) || !fileName.Contains(App.Skydrive.FinishedDownload))))
                                {
                                    // never delete the one I am downloading
                                    isoStore.DeleteFile(fileName);
                                }

                            }
                            catch (Exception)
                            {

                            }

                        }

                    }
                }
            }

        }
        /// <summary>
        /// Resumes a paused item with Continue. Otherwise it sets the state for the item's type and
        /// sends the whole item dictionary to the renderer. The return value is the Sharing flag
        /// after the call: false with no item or no renderer, and unchanged when a start fails
        /// without a stop.
        /// </summary>
        public bool Play()
        {
            if (_sharingItemInfo == null || _sharingItemInfo.Count == 0 || CurrentDMR == null)
            {
                return false;
            }
            // A fresh start from Stopped zeroes the counted position so the new item does not
            // inherit the old one's.
            if (CurrentPlayState == PlayState.Stopped)
            {
                _mediaPositionTimer.Stop();
                MediaPosition = 0;
            }
            if (CurrentPlayState == PlayState.Paused)
            {
                DMROperationResult result = CurrentDMR.Continue();
                // Any failure other than serviceCrashed leaves the state Paused with no message.
                if (result == DMROperationResult.success)
                {
                    CurrentPlayState = PlayState.Playing;
                }
                else if (DMROperationResult.serviceCrashed == result)
                {
                    ShowDeviceBusyError();
                }


            }
            else
            {
                switch (SharingType)
                {
                    case MediaType.IMAGE:
                        // A slideshow image keeps its SlideShow state, which the failure branch
                        // below, PlayNextItem and the unsupported-media report check through
                        // IsSlideShow.
                        if (_playMode != PlayMode.slideshow)
                        {
                            CurrentPlayState = PlayState.Stopped;
                        }
                        // Images get PauseSupported up front. Audio and video start with none and
                        // wait for the renderer's SupportedActions report to add flags.
                        SupportedPlayState = SupportedActions.PauseSupported;
                        SetLastSharedImage();
                        break;
                    case MediaType.VIDEO:
                    case MediaType.AUDIO:
                        CurrentPlayState = PlayState.Playing;
                        SupportedPlayState = SupportedActions.None;
                        break;
                }

                // Forgets the previous item's renderer state, so ChangeDmrState treats the next
                // Active report as a change.
                _dmrState = DMRState.Inactive;
                // When space is low, cached images may be cleared before the new item is shared.
                CheckCache(true, "");
                DMROperationResult result = CurrentDMR.StartSharingMedia(_sharingItemInfo);
                if (result == DMROperationResult.success)
                {
                    // IsProgressing stays true until the next DMRState report clears it, unless a
                    // cloud download is still pending.
                    IsProgressing = true;
                    Sharing = true;
                    sendEvent(new ContextEvent("PlayState", (int)CurrentPlayState, SharingType, _shareRootMediaId, _queueIndex));

                }
                else if (DMROperationResult.serviceCrashed == result)
                {
                    ShowDeviceBusyError();
                }
                else if (IsSlideShow && (SharingIndex < _sharingIDQueue.Count()))
                {

                    // failed to share one item in the slide show, goto the next one automatically
                    var timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromSeconds(3);
                    timer.Tick += (object sender, EventArgs arg) =>
                        {
                            SkipNext(false);
                            timer.Stop();
                        };
                    timer.Start();

                }
                else
                {
                    // can't play so stop
                    Stop();
                }
            }
            return Sharing;
        }

        /// <summary>
        /// Images have no renderer pause. In a slideshow, pausing leaves slideshow mode and cancels
        /// the pending advance; a single image is left as it is and no event is sent. Audio and
        /// video set Paused before asking the renderer, so the state reads Paused even when the
        /// call fails.
        /// </summary>
        public void Pause()
        {
            bool stateChanged = false;
            switch (SharingType)
            {
                case MediaType.IMAGE:
                    // check to see if slideshow. If so it is like a pause so unset the slide show and treat as stopped
                    if (_playMode == PlayMode.slideshow)
                    {
                        CurrentPlayState = PlayState.Stopped;
                        SetPlayMode(PlayMode.remote);
                        stateChanged = true;
                    }
                    break;
                case MediaType.VIDEO:
                case MediaType.AUDIO:
                    CurrentPlayState = PlayState.Paused;
                    DMROperationResult result = CurrentDMR.Pause();
                    if (result == DMROperationResult.success)
                    {
                        stateChanged = true;
                    }
                    if (DMROperationResult.serviceCrashed == result)
                    {
                        ShowDeviceBusyError();
                    }
                    break;
            }
            if (stateChanged)
            {
                // The event value is always Paused, including in the slideshow case where the
                // local state is now Stopped.
                sendEvent(new ContextEvent("PlayState", (int)PlayState.Paused, SharingType, _shareRootMediaId, _queueIndex));
                IsProgressing = true;
            }
        }

        /// <summary>
        /// Local state is cleared only when the renderer confirms the stop. On failures other than
        /// serviceCrashed nothing changes. The Stopped event carries UNKNOWN and index -1.
        /// </summary>
        public void Stop()
        {
            if (CurrentDMR != null)
            {

                DMROperationResult result = CurrentDMR.StopSharing();

                if (result == DMROperationResult.success)
                {
                    stopSharingProcess();
                    sendEvent(new ContextEvent("PlayState", (int)PlayState.Stopped, MediaType.UNKNOWN, _shareRootMediaId, -1));
                }
                else if (DMROperationResult.serviceCrashed == result)
                {
                    ShowDeviceBusyError();
                }
            }
        }

        /// <summary>
        /// Builds the parameters for the id at _queueIndex and plays it. For a cloud item,
        /// parameters are built at once when the connection interface streams from the cloud.
        /// Otherwise a download starts, item stays null here, and Skydrive_DownloadDone plays it
        /// later.
        /// </summary>
        private void PlayNextItem(bool fromUser)
        {

            IDictionary<string, object> item = null;
            if (Cloud)
            {
                foreach (SkyDriveMediaObject sm in App.Skydrive.MediaQ.Q)
                {
                    if (sm.ID_S == _sharingIDQueue[_queueIndex])
                    {
                        if (_connectInterface.Cloud)
                        {
                            item = sm.FormItemParameters();
                        }
                        else
                        {
                            App.Skydrive.DownloadAsync(sm, fromUser);
                            sendEvent(new ContextEvent("PlayState", (int)CurrentPlayState, SharingType, _shareRootMediaId, _queueIndex));
                        }
                        break;
                    }
                }
            }
            else
            {
                item = ModelFactory.CreateItemParameters(Convert.ToUInt32(_sharingIDQueue[_queueIndex]), _zMediaInterface, SharingType);
            }

            // SharingType still refers to the item being left, because CurrentSharingItem is
            // replaced only below. Any type other than image, video or audio throws.
            switch (SharingType)
            {
                case MediaType.IMAGE:
                    if (IsSlideShow)
                    {
                        _advanceOnTimeout.Stop();
                    }
                    break;
                case MediaType.VIDEO:
                case MediaType.AUDIO:
                    _mediaPositionTimer.Stop();
                    MediaPosition = 0;
                    // Makes Play below start the new item instead of calling Continue on a paused
                    // one.
                    CurrentPlayState = PlayState.Stopped;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            if (item != null)
            {
                CurrentSharingItem = item;
                Play();
            }
        }

        /// <summary>
        /// Returns false for a missing or empty queue. For shuffled audio with more than one entry,
        /// it first sets a random index that the caller then steps from. For example, with a count
        /// of 3 and a random 1, SkipNext plays index 2.
        /// </summary>
        private bool PrepareForSkip()
        {
            if (_sharingIDQueue == null || _sharingIDQueue.Count == 0)
            {
                return false;
            }

            // handle album shuffle; a single track has nothing to pick from, and a random pick
            // would make the wrap in SkipNext and SkipPrevious repeat without end.
            if (Shuffle && SharingType == MediaType.AUDIO && _sharingIDQueue.Count > 1)
            {
                Random rand = new Random();
                _queueIndex = rand.Next(0, _sharingIDQueue.Count);
            }

            return true;
        }

        /// <summary>
        /// Advances by one. At the last index it sets -1 and calls itself so the increment lands on
        /// 0; for example, with a count of 4 and index 3, it goes to -1, then 0, and item 0 plays.
        /// With shuffle, each recursive call draws a new random index first.
        /// </summary>
        public void SkipNext(bool fromUser = false)
        {
            if (!PrepareForSkip())
            {
                return;
            }

            if (_queueIndex < _sharingIDQueue.Count() - 1)
            {
                _queueIndex++;

                // get the next item
                PlayNextItem(fromUser);

            }
            else
            {
                _queueIndex = -1;
                SkipNext(fromUser);
            }
        }

        /// <summary>
        /// Mirror of SkipNext: at index 0 it sets the index to Count and recurses so the decrement
        /// lands on the last item. For example, with a count of 4 and index 0, it goes to 4, then
        /// 3.
        /// </summary>
        public void SkipPrevious(bool fromUser)
        {
            if (!PrepareForSkip())
            {
                return;
            }
            if (_queueIndex > 0)
            {
                _queueIndex--;

                // get the next item
                PlayNextItem(fromUser);
            }
            else
            {
                _queueIndex = _sharingIDQueue.Count();
                SkipPrevious(fromUser);
            }
        }

        /// <summary>
        /// Sends the current Volume property to the renderer, so set Volume first. Only
        /// serviceCrashed shows an error; other failures are ignored.
        /// </summary>
        public void VolumeChanged()
        {
            if (CurrentDMR != null)
            {
                if (DMROperationResult.serviceCrashed == CurrentDMR.SetVolume(Volume))
                {
                    ShowDeviceBusyError();
                }
            }
        }

        /// <summary>
        /// Sends the current MediaPosition in seconds, already clamped to MediaLength by its
        /// setter.
        /// </summary>
        public void MediaPositionChanged()
        {
            if (CurrentDMR != null)
            {
                if (DMROperationResult.serviceCrashed == CurrentDMR.SetMediaPosition(MediaPosition))
                {
                    ShowDeviceBusyError();
                }
            }
        }

        /// <summary>
        /// Clears the session locally without telling the renderer and without sending an event.
        /// </summary>
        public void UnSetMediaContext()
        {
            stopSharingProcess();

        }

        /// <summary>
        /// Replaces the queue, index, container name and current item for a new selection without
        /// starting playback. mediaItem must contain Type and a string Id. SharingType is compared
        /// before CurrentSharingItem is replaced, so it is the old item's type.
        /// </summary>
        public void SetMediaItemContext(IList<string> mediaIDList, int currentMediaItemIndex, IDictionary<string, object> mediaItem, string rootMediaId, string rootName, bool cloud = false)
        {
            MediaType type = (MediaType)mediaItem["Type"];
            Cloud = cloud;
            // On a type change, audio switches to single so finished tracks advance through
            // ChangeDmrState; other types switch to remote.
            if (SharingType != type)
            {
                // it is a collection but the item is of a different type
                SetPlayMode(type == MediaType.AUDIO ? PlayMode.single : PlayMode.remote);
            }
            else if (_sharingItemInfo != null && (string)mediaItem["Id"] != (string)_sharingItemInfo["Id"])
            {
                // different item from the same collection so requested the current state
                SetPlayMode(_playMode);
            }
            // The null check covers calls made before Initialize has created the timer.
            if (_advanceOnTimeout != null)
            {
                _advanceOnTimeout.Stop();
            }
            MediaPosition = 0;

            _sharingIDQueue = mediaIDList;
            _queueIndex = currentMediaItemIndex;
            _sharingItemContainer = rootName;
            CurrentSharingItem = mediaItem;
            _shareRootMediaId = rootMediaId;

        }

        /// <summary>
        /// Marks the disconnect as the user's. If still connected, it clears the session and sends
        /// Stopped with index -1. The event is built first because stopSharingProcess empties
        /// _shareRootMediaId.
        /// </summary>
        public void SetUserInitiatedDisconnect()
        {
            _userInitiatedDisconnect = true;
            if (Connected)
            {
                ContextEvent evnt = new ContextEvent("PlayState", (int)PlayState.Stopped, MediaType.UNKNOWN, _shareRootMediaId, -1);
                stopSharingProcess();
                sendEvent(evnt);
            }
        }

        public int SharingIndex
        {
            get { return _queueIndex; }
        }
        public string SharingListID
        {
            get
            {
                return _shareRootMediaId;
            }
        }
        public IList<string> SharingIDQueue
        {
            get { return _sharingIDQueue; }
        }
        /// <summary>
        /// Private wrapper whose setter notifies IsPlaying and Paused. Writing _currentPlayState
        /// directly skips both notifications.
        /// </summary>
        private PlayState CurrentPlayState
        {
            get
            {
                return _currentPlayState;
            }
            set
            {
                _currentPlayState = value;
                NotifyPropertyChanged("IsPlaying");
                NotifyPropertyChanged("Paused");
            }
        }
        public SupportedActions SupportedPlayState
        {
            get;
            set;
        }

        /// <summary>
        /// Read from the item's Type entry, and UNKNOWN when no item is set.
        /// </summary>
        public MediaType SharingType
        {
            get
            {

                if (_sharingItemInfo != null && _sharingItemInfo.ContainsKey("Type"))
                {
                    return (MediaType)_sharingItemInfo["Type"];
                }
                return MediaType.UNKNOWN;
            }
        }
        /// <summary>
        /// Video gives null. Without a container name, an image gives its capture month and an
        /// audio item its artist. Any other type gives an empty string.
        /// </summary>
        public string Container
        {
            get
            {
                if (SharingType == MediaType.VIDEO)
                {
                    return null;
                }
                // the container is the media list set from a album, playlist or search (or the date captured for image collectoin)
                // or the name of the root item itself if it is a top level
                string container = "";
                if (string.IsNullOrEmpty(_sharingItemContainer))
                {

                    if (SharingType == MediaType.IMAGE)
                    {
                        container = ItemDate;
                    }
                    else if (SharingType == MediaType.AUDIO)
                    {
                        container = ArtistName;
                    }
                }
                else
                {
                    container = _sharingItemContainer;
                }
                return container;
            }

        }
        /// <summary>
        /// The private setter notifies every property derived from the item, so setting null in
        /// stopSharingProcess refreshes all of them.
        /// </summary>
        public IDictionary<string, object> CurrentSharingItem
        {
            get
            {
                return _sharingItemInfo;
            }
            private set
            {
                _sharingItemInfo = value;
                NotifyPropertyChanged("Sharing");
                NotifyPropertyChanged("ItemName");
                NotifyPropertyChanged("Container");
                NotifyPropertyChanged("MediaDetailsVisibility");
                NotifyPropertyChanged("MediaLength");
                NotifyPropertyChanged("MediaPosition");
            }
        }
        public string NavigationUrl
        {
            get
            {
                return _navigationUrl;
            }
            set
            {
                _navigationUrl = value;
            }
        }
        public int Volume
        {
            get
            {
                return _volume;
            }
            set
            {
                _volume = value;
                NotifyPropertyChanged("Volume");
            }
        }
        /// <summary>
        /// Maps the connection interface's flag to two labels. Any value other than exactly "Full
        /// HD" sets the flag to true.
        /// </summary>
        public string TVResolution
        {
            get
            {
                if (_connectInterface.TVResolution)
                {
                    return "Ultra HD";
                }
                else
                {
                    return "Full HD";
                }
            }
            set
            {
                _connectInterface.TVResolution = "Full HD" != value;
            }
        }

        /// <summary>
        /// Maps seconds to three labels: Fast is SlideShowSpeedFast, Medium adds one
        /// SlideShowSpeedInterval, Slow adds two. For example, Fast 3 and Interval 2 give 3, 5 and
        /// 7 seconds. Any other stored value reads as Fast.
        /// </summary>
        public string SlideShowSpeed
        {
            get
            {
                if (_slideShowSpeed == _connectInterface.SlideShowSpeedFast)
                {
                    return "Fast";
                }
                if (_slideShowSpeed == (_connectInterface.SlideShowSpeedFast + _connectInterface.SlideShowSpeedInterval))
                {
                    return "Medium";
                }
                if (_slideShowSpeed == (_connectInterface.SlideShowSpeedFast + (2 * _connectInterface.SlideShowSpeedInterval)))
                {
                    return "Slow";
                }
                return "Fast";
            }
            // An unknown label keeps the seconds unchanged but still reassigns the timer interval
            // and raises the notification.
            set
            {

                switch (value)
                {
                    case "Fast":
                        _slideShowSpeed = _connectInterface.SlideShowSpeedFast;
                        break;
                    case "Medium":
                        _slideShowSpeed = _connectInterface.SlideShowSpeedFast + _connectInterface.SlideShowSpeedInterval;
                        break;
                    case "Slow":
                        _slideShowSpeed = _connectInterface.SlideShowSpeedFast + (2 * _connectInterface.SlideShowSpeedInterval);
                        break;
                }
                _advanceOnTimeout.Interval = TimeSpan.FromSeconds(_slideShowSpeed);
                NotifyPropertyChanged("SlideShowSpeed");
            }
        }

        /// <summary>
        /// A non-empty dictionary without a Name key fails at the indexer instead of returning
        /// null.
        /// </summary>
        public string ItemName
        {
            get
            {
                if (_sharingItemInfo == null || _sharingItemInfo.Count <= 0)
                {
                    return null;
                }
                return _sharingItemInfo["Name"] as string;
            }
        }
        public string ItemID
        {
            get
            {
                if (_sharingItemInfo == null || _sharingItemInfo.Count <= 0)
                {
                    return null;
                }
                return _sharingItemInfo["Id"] as string;
            }
        }

        /// <summary>
        /// FileTime is stored as a boxed long of Windows file time ticks. The "y" format gives the
        /// current culture's year-month pattern.
        /// </summary>
        private string ItemDate
        {
            get
            {
                if (_sharingItemInfo == null || !_sharingItemInfo.ContainsKey("FileTime") || _sharingItemInfo["FileTime"] == null)
                {
                    return null;
                }
                long ft = (long)_sharingItemInfo["FileTime"];
                return DateTime.FromFileTimeUtc(ft).ToString("y");
            }
        }

        private string ArtistName
        {
            get
            {
                if (_sharingItemInfo == null || !_sharingItemInfo.ContainsKey("Artist") || _sharingItemInfo["Artist"] == null)
                {
                    return null;
                }
                return _sharingItemInfo["Artist"] as string;
            }
        }

        public bool MediaDetailsVisibility
        {
            get
            {
                return _sharing && (SharingType == MediaType.AUDIO || SharingType == MediaType.VIDEO);
            }
        }

        /// <summary>
        /// Clamped to MediaLength: with a 200 s item, setting 250 stores 200. With no Duration,
        /// MediaLength is 0, so any positive value is stored as 0.
        /// </summary>
        public int MediaPosition
        {
            get
            {
                return _MediaPosition;
            }
            set
            {
                _MediaPosition = value > MediaLength ? MediaLength : value;
                NotifyPropertyChanged("MediaPosition");
            }
        }

        /// <summary>
        /// Duration is parsed from its string form, and an unparseable value gives 0. For example,
        /// 215000 gives 215, and 215999 also gives 215, because integer division drops the
        /// remainder.
        /// </summary>
        public int MediaLength
        {
            get
            {
                int length = 0;
                if (CurrentSharingItem != null && CurrentSharingItem.ContainsKey("Duration"))
                {
                    int.TryParse(CurrentSharingItem["Duration"].ToString(), out length);
                }
                // duration is given in milliseconds
                length /= 1000;
                return length;
            }
        }

        public bool Shuffle
        {
            get;
            set;
        }

        #endregion
        #region support
        /// <summary>
        /// Handlers run synchronously on the calling thread, which is the UI thread for renderer
        /// reports.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Writes to App.Settings under imgPath, adding the key if absent. Any exception is
        /// swallowed.
        /// </summary>
        private void SaveLastSharedImagePath()
        {
            try
            {
                string key = "imgPath";
                if (App.Settings.Contains(key))
                {
                    App.Settings[key] = LastSharedImagePath;
                }
                else
                {
                    App.Settings.Add(key, LastSharedImagePath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs only when the key exists. A stored value that is not a string yields null.
        /// </summary>
        private void LoadLastSharedImagePath()
        {
            string key = "imgPath";
            if (App.Settings.Contains(key))
            {

                LastSharedImagePath = App.Settings[key] as string;
            }
        }
        /// <summary>
        /// Only local items are recorded, so a cloud image leaves the last path unchanged.
        /// </summary>
        private void SetLastSharedImage()
        {
            if (_sharingItemInfo != null && _sharingItemInfo.ContainsKey("FilePath") && !Cloud)
            {
                LastSharedImagePath = _sharingItemInfo["FilePath"].ToString();

            }
        }
        /// <summary>
        /// Raises the context event synchronously, and only when someone has subscribed.
        /// </summary>
        void sendEvent(ContextEvent context)
        {
            if (Ev_ContextEvent != null)
            {
                Ev_ContextEvent(this, context);
            }
        }

        void sendNavigationEvent(NavigationEvent navigationEvent)
        {
            if (Ev_NavigationEvent != null)
            {
                Ev_NavigationEvent(this, navigationEvent);
            }

        }

        /// <summary>
        /// Returns the context to idle. SetPlayMode(remote) sets Stopped again and stops the
        /// advance timer. The queue, index and root id are cleared, so any event needing the root
        /// id must be built before calling this.
        /// </summary>
        void stopSharingProcess()
        {
            SupportedPlayState = SupportedActions.None;
            Sharing = false;
            CurrentSharingItem = null;
            CurrentPlayState = PlayState.Stopped;
            SetPlayMode(PlayMode.remote);
            _queueIndex = -1;
            _sharingIDQueue = null;
            _shareRootMediaId = string.Empty;
            _advanceOnTimeout.Stop();
            _mediaPositionTimer.Stop();
        }

        /// <summary>
        /// Shows the busy dialog only when no popup is visible, so repeated failures do not stack
        /// dialogs.
        /// </summary>
        void ShowDeviceBusyError()
        {
            if (!ErrorPopup.IsVisible)
            {
                ErrorPopup.Show(AppResources.NLPlayToRemoteNotAsweringDialogTitleText, AppResources.NLPlayToRemoteNotAnsweringDialogText, AppResources.NLPlayToTryAgainButtonText);
            }
        }

        /// <summary>
        /// Shows the lost-connection dialog, whose button navigates to the connection view. It then
        /// clears RecoveredUDN and the session and sends Stopped, with the event built first so it
        /// keeps the root id.
        /// </summary>
        void Disconnect()
        {

            ErrorPopup.Show(AppResources.NLPlayToRemoteLostDialogTitleText, AppResources.NLPlayToRemoteLostDialogText, AppResources.NLPlayToReconnectButtonText, ReconnectEventHandler);
            ContextEvent evnt = new ContextEvent("PlayState", (int)PlayState.Stopped, MediaType.UNKNOWN, _shareRootMediaId, -1);
            RecoveredUDN = null;
            stopSharingProcess();
            sendEvent(evnt);

        }


        /// <summary>
        /// Every renderer report is handled on the UI dispatcher. sender is a DMREvent whose Data
        /// type follows PropertyName: int for Volume and MediaPositionInSecs, ConnectionStateType,
        /// DMRState, or a string for SupportedActions.
        /// </summary>
        private void _connectInterface_ConnectionEventHandler(object sender, PropertyChangedEventArgs args)
        {
            App.RootFrame.Dispatcher.BeginInvoke(delegate()
            {
                DMREvent dmrEvent = sender as DMREvent;
                switch (args.PropertyName)
                {
                    case "Volume":
                        Volume = (int)dmrEvent.Data;
                        break;
                    case "DMRConnection":
                        switch ((ConnectionStateType)dmrEvent.Data)
                        {
                            case ConnectionStateType.connected:
                                _userInitiatedDisconnect = false;
                                // it has been recovered need to tell the view about it
                                if (RecoveredUDN != null && dmrEvent.DeviceUdn == RecoveredUDN)
                                {
                                    // Lets the next DMRState report through ChangeDmrState even if
                                    // it repeats the last state.
                                    _returnFromBackground = true;
                                    // Without background play, or for anything other than audio or
                                    // video, the state is forced to Stopped on the field directly,
                                    // raising no notification. With background play on, audio and
                                    // video keep their state.
                                    if (App.BackgroundState == BackgroundPlay.Off || (SharingType != MediaType.VIDEO && SharingType != MediaType.AUDIO))
                                    {
                                        _currentPlayState = PlayState.Stopped;
                                    }
                                    if (SharingType == MediaType.IMAGE)
                                    {
                                        // Images come back in remote mode, so a later Inactive
                                        // report stops sharing rather than advancing a slideshow,
                                        // and a slideshow's pending advance is dropped.
                                        _playMode = PlayMode.remote;
                                        _advanceOnTimeout.Stop();
                                    }
                                    if (App.BackgroundState == BackgroundPlay.Off && Cloud)
                                    {
                                        // wait a bit to allow download of cloud item to finish
                                        DispatcherTimer timer = new DispatcherTimer();
                                        timer.Interval = TimeSpan.FromSeconds(3);
                                        // step++ compares before incrementing. While RootId stays
                                        // empty, ticks 1 to 21 return and the 22nd, about 66 s in,
                                        // sends the event anyway; a non-empty RootId sends at the
                                        // first tick.
                                        int step = 0;
                                        timer.Tick += (object s, EventArgs arg1) =>
                                        {
                                            // after 20 ticks update the ui anyway
                                            if (string.IsNullOrEmpty(App.Skydrive.RootId) && step++ <= 20)
                                            {
                                                return;
                                            }
                                            sendEvent(new ContextEvent("PlayState", (int)CurrentPlayState, SharingType, _shareRootMediaId, _queueIndex, true));
                                            timer.Stop();
                                        };
                                        timer.Start();
                                    }
                                    else
                                    {
                                        sendEvent(new ContextEvent("PlayState", (int)CurrentPlayState, SharingType, _shareRootMediaId, _queueIndex));
                                    }
                                    // With background play on, the current item dictionary is
                                    // handed to the renderer object again.
                                    if (App.BackgroundState == BackgroundPlay.On)
                                    {
                                        CurrentDMR.SetCurrentSharedInfo(_sharingItemInfo);
                                    }
                                }
                                // Cleared after every connected report, matching or not, so only
                                // the first reconnection counts as a recovery.
                                RecoveredUDN = null;
                                break;
                            case ConnectionStateType.notConnected:
                                // A drop while an error popup is already visible, or one the user
                                // asked for, triggers no second teardown.
                                if (!_userInitiatedDisconnect && !ErrorPopup.IsVisible)
                                {
                                    Disconnect();
                                }
                                break;
                        }
                        break;
                    case "DMRState":
                        // App.Skydrive is null when OneDrive is off. While a cloud download is
                        // pending, the progress indicator stays on.
                        if (App.Skydrive == null || !App.Skydrive.IsDownLoadPending)
                        {
                            IsProgressing = false;
                        }
                        if (_dmrState != (DMRState)dmrEvent.Data || _returnFromBackground)
                        {
                            ChangeDmrState((DMRState)dmrEvent.Data);
                        }
                        _returnFromBackground = false;
                        break;
                    case "MediaPositionInSecs":
                        MediaPosition = (int)dmrEvent.Data;
                        // Local counting starts only once the renderer reports a positive position
                        // while audio or video plays. The timer then fills the gaps between
                        // reports.
                        if ((MediaPosition > 0) && (!_mediaPositionTimer.IsEnabled) && ((CurrentPlayState == PlayState.Playing || CurrentPlayState == PlayState.SlideShow) && (SharingType == MediaType.AUDIO || SharingType == MediaType.VIDEO)))
                        {
                            _mediaPositionTimer.Start();
                        }
                        break;
                    case "SupportedActions":
                        string actionstring = (string)dmrEvent.Data;
                        // Flags only accumulate here. They are reset to None by Play for audio and
                        // video, by an Inactive state and by stopSharingProcess.
                        if (actionstring.Contains("Pause"))
                        {
                            SupportedPlayState |= SupportedActions.PauseSupported;
                        }
                        if (actionstring.Contains("Seek"))
                        {
                            SupportedPlayState |= SupportedActions.SeekSupported;
                        }
                        sendEvent(new ContextEvent("SupportedActions", (int)SupportedPlayState, SharingType, _shareRootMediaId, _queueIndex));
                        break;

                    case "DMRMediaNotSupported":
                        // No dialog is shown during a slideshow or while another popup is visible.
                        if (!IsSlideShow && !ErrorPopup.IsVisible)
                        {
                            ErrorPopup.Show(AppResources.NLPlayToNoSupportDialogTitleText, AppResources.NLPlayToNoSupportDialogTextText, AppResources.NLPlayToCloseButtonText);
                        }
                        break;

                    case "DMRConnectionError":
                        ErrorPopup.Show(AppResources.NLPlayToRemoteCantConnectDialogTitleText, AppResources.NLPlayToRemoteCantConnectTextText, AppResources.NLPlayToTryAgainButtonText, ReconnectEventHandler);
                        break;

                    case "DMRMediaError":
                        ErrorPopup.Show(AppResources.NLPlayToCannotRenderSongDialogTitleText, AppResources.NLPlayToCannotRenderSongDialogTextText, AppResources.NLPlayToCloseButtonText);
                        break;

                    case "serviceCrashed":
                        // This dialog cannot be cancelled, and its button terminates the
                        // application.
                        ErrorPopup.ShowCannotCancel(AppResources.NLPlayToSomethingWentWrongTitleText, AppResources.NLPlayToDLNAServicesNotRunningTextText, AppResources.NLPlayToCloseButtonText, delegate(object s, RoutedEventArgs a) { Application.Current.Terminate(); });
                        break;
                    case "wifiOff":
                        // Wi-Fi loss tears the session down only while playing and when no popup
                        // is showing.
                        if (!ErrorPopup.IsVisible)
                        {
                            if (IsPlaying)
                            {
                                Disconnect();
                            }
                        }

                        break;
                }
            });
        }
        /// <summary>
        /// Turns a renderer state into local state. _dmrState keeps the previous state until the
        /// final assignment, so branches can recognise an Active-to-Inactive end of item.
        /// </summary>
        private void ChangeDmrState(DMRState newState)
        {
            switch (newState)
            {
                case DMRState.Inactive:
                    SupportedPlayState = SupportedActions.None;
                    _mediaPositionTimer.Stop();

                    // In single mode, an item that was Playing and whose renderer was Active
                    // counts as finished. For example, with a count of 3 and index 2, the index
                    // becomes -1 and SkipNext moves to 0 and plays it.
                    if (_playMode == PlayMode.single && CurrentPlayState == PlayState.Playing && _sharingIDQueue != null && _dmrState == DMRState.Active)
                    {
                        if (!_returnFromBackground)
                        {
                            // finished item so do next:
                            MediaPosition = 0;
                            if (_queueIndex == _sharingIDQueue.Count() - 1)
                            {
                                _queueIndex = -1;
                            }
                            SkipNext();
                        }
                        else
                        {
                            // When back from background, the end is not acted on. Switching to
                            // remote makes the block below tear down the session and send index
                            // -2.
                            _playMode = PlayMode.remote; //ensure it does not do next
                        }
                    }

                    // In remote mode, an Inactive renderer ends the session. The event is built
                    // before stopSharingProcess clears the root id.
                    if (_playMode == PlayMode.remote)
                    {
                        CurrentPlayState = PlayState.Stopped;
                        int index = _returnFromBackground ? -2 : -1; // -2 when returning from background
                        ContextEvent evnt1 = new ContextEvent("PlayState", (int)PlayState.Stopped, MediaType.UNKNOWN, _shareRootMediaId, index);
                        stopSharingProcess();
                        sendEvent(evnt1);
                    }
                    else if (CurrentPlayState != PlayState.Stopped)
                    {
                        CurrentPlayState = PlayState.Stopped;
                        sendEvent(new ContextEvent("PlayState", (int)CurrentPlayState, MediaType.UNKNOWN, _shareRootMediaId, -1));
                    }
                    Sharing = false;
                    break;
                case DMRState.Active:
                    Sharing = true;
                    // Starts the advance for the image now showing. Each tick advances once and
                    // stops the timer, so every image stays on screen a full interval after it
                    // becomes Active.
                    if (_playMode == PlayMode.slideshow && SharingType == MediaType.IMAGE)
                    {
                        if (!_advanceOnTimeout.IsEnabled)
                        {
                            _advanceOnTimeout.Start();
                            CurrentPlayState = PlayState.SlideShow;
                        }
                    }
                    else if (CurrentPlayState != PlayState.Playing)
                    {
                        CurrentPlayState = PlayState.Playing;
                        sendEvent(new ContextEvent("PlayState", (int)CurrentPlayState, SharingType, _shareRootMediaId, _queueIndex));
                    }
                    if ((SharingType == MediaType.AUDIO || SharingType == MediaType.VIDEO) && (!_mediaPositionTimer.IsEnabled))
                    {
                        _mediaPositionTimer.Start();

                    }
                    break;
                case DMRState.Transitioning:
                    // A video that is already counting is shown as paused while the renderer
                    // transitions, and its counting stops.
                    if ((SharingType == MediaType.VIDEO) && _mediaPositionTimer.IsEnabled)
                    {
                        _mediaPositionTimer.Stop();
                        if (CurrentPlayState != PlayState.Paused)
                        {
                            CurrentPlayState = PlayState.Paused;
                            sendEvent(new ContextEvent("PlayState", (int)CurrentPlayState, SharingType, _shareRootMediaId, _queueIndex));
                        }
                    }
                    IsProgressing = true;
                    break;
                // A media error reads as Paused. In single mode counting always stops; otherwise
                // it stops only for video.
                case DMRState.MError:
                    if (CurrentPlayState != PlayState.Paused)
                    {
                        CurrentPlayState = PlayState.Paused;
                        sendEvent(new ContextEvent("PlayState", (int)CurrentPlayState, SharingType, _shareRootMediaId, _queueIndex));
                    }
                    if (_playMode == PlayMode.single)
                    {
                        _mediaPositionTimer.Stop();
                    }
                    else if ((SharingType == MediaType.VIDEO) && (_mediaPositionTimer.IsEnabled))
                    {
                        _mediaPositionTimer.Stop();
                    }
                    break;
            }
            _dmrState = newState;
        }

        /// <summary>
        /// Asks the view to navigate to the connection page, from the reconnect and try-again
        /// dialogs.
        /// </summary>
        private void ReconnectEventHandler(object sender, RoutedEventArgs e)
        {
            sendNavigationEvent(new NavigationEvent("/View/ConnectionView.xaml"));
        }

        private async void WifiOffEventHandler(object sender, RoutedEventArgs e)
        {
            // show the wifi settings page. 
            await Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings-wifi:"));
        }

        /// <summary>
        /// Stops at MediaLength. With no duration the length is 0, so the first tick stops the
        /// timer.
        /// </summary>
        private void _mediaPosition_tick(object sender, EventArgs e)
        {
            if (MediaPosition >= MediaLength)
            {
                _mediaPositionTimer.Stop();
                return;
            }
            MediaPosition += 1;
        }

        /// <summary>
        /// Advances one item per tick and stops the timer. Setting -1 at the last index lets
        /// SkipNext continue at 0, so the slideshow loops until it is paused or stopped.
        /// </summary>
        private void _advanceOnTimeout_Tick(object sender, EventArgs e)
        {
            if (_queueIndex == _sharingIDQueue.Count() - 1)
            {
                _queueIndex = -1;
            }
            SkipNext(false);
            _advanceOnTimeout.Stop();
        }
        #endregion
    }
}
