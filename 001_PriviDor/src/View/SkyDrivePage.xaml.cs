/*
 * Shows one OneDrive folder as a list. Tapping a subfolder opens a new instance of this same page,
 * and tapping a media item hands it to the shared play context. On first arrival the view model is
 * loaded from the Id, Name and Count query values. On a return visit the loaded model is reused,
 * and the item being shared is reselected and scrolled into view. Picking a media item records the
 * folder's id queue and index in the play context, starts a download when not in cloud mode, and
 * shows a waiting overlay while a user download is pending.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using PriviDor.DataModel;
using PriviDor.ViewModel;
using PriviDor.Utils;
using PriviDor.Resources;

namespace PriviDor.View
{
    public partial class SkyDrivePage : DataModel.PageBaseClass
    {
        /// <summary>
        /// View model for the folder shown here; it is created once per page instance, so its
        /// loaded album survives back navigation to this page.
        /// </summary>
        private SkyDriveAlbumPageViewModel vm;
        /// <summary>
        /// Fallback timer that hides the waiting overlay after ten seconds if no READY download
        /// result arrives first; it is recreated on every arrival and stopped on leaving.
        /// </summary>
        private DispatcherTimer timer_;

        public SkyDrivePage() : base(App.PlaytoContext)
        {
            this.InitializeComponent();

            InitControl(this.ContentGrid, this.HitTestCanvas, VolumeControl, SeekController, SpeedController, ResolutionController, NowPlayingControl);
            vm = new SkyDriveAlbumPageViewModel();
        }

        protected async override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Each handler added here is removed in OnNavigatedFrom. Removing a freshly
            // constructed delegate works because delegates compare equal by target and method.
            vm.SkyDriveEvent += vm_SkyDriveEvent;
            VolumeControl.VolumeChanged += new CustomControl.VolumeControl.VolumeEvent(VolumeControl_VolumeChanged);
            SeekController.MediaPositionChanged += new CustomControl.SeekControl.SeekEvent(SeekController_MediaPositionChanged);
            App.Skydrive.DownloadDone += SkyDrive_DownloadDone;
            timer_ = new DispatcherTimer();
            timer_.Interval = TimeSpan.FromSeconds(10);
            timer_.Tick += (o, a) =>
            {
                stopWaitingOverlay();
            };
            // An empty queue id means the view model has not been loaded yet, so the folder is
            // read from the query string; otherwise the page is being revisited and only a pending
            // auto share is handled.
            if (String.IsNullOrEmpty(vm.MediaQ.Id))
            {
                string id = null, name = null, count = null;
                NavigationContext.QueryString.TryGetValue("Id", out id);
                NavigationContext.QueryString.TryGetValue("Name", out name);
                NavigationContext.QueryString.TryGetValue("Count", out count);
                if (name != null)
                {
                    // The name is URL-encoded when the navigation Uri is built in
                    // OneDriveList_SelectionChanged, so it is decoded here before use.
                    name = HttpUtility.UrlDecode(name);
                }
                DataContext = vm;
                await initialize(id, name, count);
            }
            else
            {
                // Playback starts here only when no download is pending; the flag is cleared
                // either way, so the auto share is attempted once.
                if (PlayContext.AutoShareAfterConnection)
                {
                    if (!App.Skydrive.IsDownLoadPending)
                    {
                        PlayContext.Play();
                    }
                    PlayContext.AutoShareAfterConnection = false;
                }
            }
            try
            {
                // When nothing is selected and this folder is the shared list, the child whose id
                // matches the MediaIdQ entry at SharingIndex becomes the selection.
                if (vm.CurrentAlbum != null && vm.SelectedItem == null && PlayContext.SharingListID == vm.CurrentAlbum.ID_S)
                {
                    if (vm.CurrentAlbum.ChildItems.Count == 0)
                    {
                        return;
                    }

                    int i = 0;
                    foreach (var m in vm.CurrentAlbum.ChildItems)
                    {
                        if (vm.CurrentAlbum.ChildItems[i].ID_S == vm.MediaIdQ[PlayContext.SharingIndex])
                        {
                            break;
                        }
                        i = i + 1;
                    }
                    if (i == 0 && vm.CurrentAlbum.ChildItems[0].ID_S != vm.MediaIdQ[PlayContext.SharingIndex])
                    {
                        return;
                    }
                    vm.SelectedItem = vm.CurrentAlbum.ChildItems[i];
                }
                // The item is highlighted only if it is in the list's source; UpdateLayout lays
                // the page out before ScrollTo is called.
                if (vm.SelectedItem != null && OneDriveList.ItemsSource.Contains(vm.SelectedItem))
                {
                    vm.SelectedItem.Selected = true;
                    this.UpdateLayout();
                    OneDriveList.ScrollTo(vm.SelectedItem);
                    // The overlay is shown again only when a download is still pending, no slide
                    // show runs and CurrentDMR is set.
                    if (App.Skydrive.IsDownLoadPending && !App.PlaytoContext.IsSlideShow && App.PlaytoContext.CurrentDMR != null)
                    {
                        showWaitingOverlay();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            CloseSlideShowControl();
            CloseVolumeControl();
            CloseSeekControl();
            VolumeControl.VolumeChanged -= new CustomControl.VolumeControl.VolumeEvent(VolumeControl_VolumeChanged);
            SeekController.MediaPositionChanged -= new CustomControl.SeekControl.SeekEvent(SeekController_MediaPositionChanged);
            vm.SkyDriveEvent -= vm_SkyDriveEvent;
            App.Skydrive.DownloadDone -= SkyDrive_DownloadDone;
            if (timer_ != null)
            {
                timer_.Stop();
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            // A back press that closes an open control is cancelled, so the first press dismisses
            // controls and a later one leaves the page.
            if (CloseControls())
            {
                e.Cancel = true;
            }
        }

        async private System.Threading.Tasks.Task initialize(string id = null, string name = null, string count = null)
        {
            await vm.Initialize(id,name,count);
        }

        /// <summary>
        /// Only Error events show a popup; a DownloadCompleted event for the page's own queue
        /// updates the downloader instead.
        /// </summary>
        void vm_SkyDriveEvent(object sender, SkyDriveEventArg e)
        {
            if (e.Status == SkyDriveEventArg.State.Error)
            {
                String message;
                // Causes are tested in order: no internet connection, then a clock difference
                // above 86,400 times App.PlayToConnect.TimeDelta (with that value at 2, a
                // magnitude above 172,800), otherwise a generic connection failure.
                if (!App.Skydrive.InternetConnection)
                {
                    message = AppResources.NLPlayToSkydriveNoConnectionText; 
                }
                else if (Math.Abs(App.Skydrive.TimeDelta) > (24 * 3600 * App.PlayToConnect.TimeDelta))
                {
                    message = AppResources.NLPlayToSkydriveCorrectTimeText;
                }
                else
                {
                    message = AppResources.NLPlayToSkydriveUnableToConnectText;
                }
                RoutedEventHandler onClosed = null;
                // For authentication failures, closing the popup also navigates back out of the
                // folder that could not be read.
                if (e.Info == "authentication")
                {
                    onClosed = ((s, o) =>
                    {
                        if (NavigationService.CanGoBack)
                        {
                            NavigationService.GoBack();
                        }
                    });
                }
                CustomControl.ErrorPopup.Show(AppResources.NLPlayToRemoteCantConnectDialogTitleText, message, AppResources.NLPlayToCloseButtonText,onClosed );
            }
            else if ((e.Status == SkyDriveEventArg.State.DownloadCompleted) && (App.Skydrive.MediaQ.Id == vm.MediaQ.Id))
            {
                // When a download finishes for the queue this page holds, the downloader's MediaQ
                // is set to this page's queue.
                App.Skydrive.MediaQ = vm.MediaQ;
            }
        }

        /// <summary>
        /// Tapping a folder opens another SkyDrivePage for it; tapping a media item makes this
        /// folder's queue the shared play context.
        /// </summary>
        private async void OneDriveList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = OneDriveList.SelectedItem as SkyDriveObjectModel;
            if (item != null)
            {
                vm.RemoveHighlight();
                vm.SelectedItem = item;
                if (item.Container)
                {
                    var folder = (SkyDriveFolderObject)item;
                    // The folder name is URL-encoded so characters such as spaces or & cannot
                    // break the query string; OnNavigatedTo decodes it.
                    NavigationService.Navigate(new Uri("/View/SkyDrivePage.xaml" + "?Id=" + folder.ID_S + "&Name=" + HttpUtility.UrlEncode(folder.Name) + "&Count="+folder.Size, UriKind.Relative));
                }
                else
                { 
                    var media = (SkyDriveMediaObject)item;
                    if (!App.PlayToConnect.Cloud)
                    {
                        // Outside cloud mode the file is downloaded first, and DownloadDone then
                        // drives the overlay. In cloud mode no download starts, and playback
                        // begins further down.
                        App.Skydrive.DownloadAsync(media,true);
                    }
                    // One drive item, get item id and set it in session
                    int index=0;
                    // Linear search for the item's position in the id queue; if the id is absent,
                    // index ends equal to the queue count.
                    foreach(var id in vm.MediaIdQ)
                    {
                        if(id == item.ID_S)
                        {
                            break;
                        }
                        index++;
                    }
                    vm.Index = index;
                    PlayContext.SetMediaItemContext(vm.MediaIdQ,vm.Index, media.FormItemParameters(), vm.CurrentAlbum.ID_S,vm.CurrentAlbum.Name,true);
                    // Stores this folder's address with the same query values, so the play context
                    // can bring the user back to this page.
                    PlayContext.NavigationUrl="/View/SkyDrivePage.xaml" + "?Id=" + vm.CurrentAlbum.ID_S + "&Name=" + HttpUtility.UrlEncode(vm.CurrentAlbum.Name)+"&Count="+vm.CurrentAlbum.Size;
                    // Not connected/paired, navigate to connections page
                    if (!PlayContext.Connected)
                    {
                        GoToConnectionPage();
                    }
                    else if (App.PlayToConnect.Cloud)
                    {
                        // No download finishes to start it, so it is played here.
                        PlayContext.Play();
                    }
                    // Keeps the downloader's queue in step with the folder whose item was just
                    // chosen.
                    if (App.Skydrive.MediaQ.Id != vm.MediaQ.Id)
                    {
                        App.Skydrive.MediaQ = vm.MediaQ;
                    }
                }
            }
            // Reset selected item to null (no selection)
            OneDriveList.SelectedItem = null;
        }

        /// <summary>
        /// Hides the overlay and stops both the fallback timer and the spinner; it is called by the
        /// timer tick and by a READY download result.
        /// </summary>
        private void stopWaitingOverlay()
        {
            vm.Overlay = false;
            timer_.Stop();
            SpinningAnimation.Stop();

        }
        /// <summary>
        /// Shows the overlay, clears the play context's progress flag, hides the app bar and starts
        /// the ten-second fallback timer that will hide it again.
        /// </summary>
        private void showWaitingOverlay()
        {
            vm.Overlay = true;
            App.PlaytoContext.IsProgressing = false;
            timer_.Start();
            SpinningAnimation.Begin();
            HideAppBar();

        }

        private void SkyDrive_DownloadDone(object sender, DownloadResult result)
        {
            // The UI work is queued on the page's dispatcher, where the overlay and the popup may
            // be touched.
            Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    // A null or failed result shows the error popup whichever item it belongs to.
                    if (result == null || result.Status == DownloadStatus.FAILED)
                    {
                        CustomControl.ErrorPopup.Show(AppResources.NLPlayToRemoteCantConnectDialogTitleText, AppResources.NLPlayToSkydriveUnableToConnectText, AppResources.NLPlayToCloseButtonText);
                    }
                    else if (result.FromUser && vm.SelectedItem != null && vm.SelectedItem.ID_S == result.Id)
                    {
                        // Only user-started downloads of the currently selected item toggle the
                        // overlay: PENDING shows it and READY hides it.
                        if (result.Status == DownloadStatus.PENDING)
                        {
                            showWaitingOverlay();
                        }
                        else if (result.Status == DownloadStatus.READY)
                        {
                            stopWaitingOverlay();
                        }

                    }
                }
                catch(Exception)
                {
                }
            });
        }


        private void Canvas_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            CloseControls();
        }

        private void NowPlayingControl_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var nowPlaying = sender as CustomControl.NowPlaying;
            // When the now playing item belongs to this folder by name and an item is selected,
            // the list scrolls to it instead of navigating away.
            if ((nowPlaying.ContainerName != null) && (vm.Name != null) && (nowPlaying.ContainerName == vm.Name) && (vm.SelectedItem != null))
            {
                OneDriveList.ScrollTo(vm.SelectedItem);
                return;
            }

            NavigateToSharing();
        }

        /// <summary>
        /// Moves the highlight to the MediaIdQ entry at index when listId is this folder; the list
        /// scrolls to it only when tombstone is true.
        /// </summary>
        public override void SelectionChanged(int index, string listId, bool tombstone = false)
        {
            try
            {
                if (string.IsNullOrEmpty(listId) || vm.CurrentAlbum == null || listId != vm.CurrentAlbum.ID_S)
                    return;
                // An index of -1 or more clears the old highlight. For example, -1 then returns
                // with nothing highlighted, while -2 returns leaving the old highlight in place.
                if (index >= (-1))
                {
                    vm.RemoveHighlight();
                }
                if (index < 0)
                {
                    return;
                }
                if (index >= vm.MediaIdQ.Count)
                {
                    return;
                }
                if (listId == vm.CurrentAlbum.ID_S)
                {
                    //Compare all
                    int i = 0;
                    // Finds the child whose id matches the queue entry; i equals the child count
                    // when none matches.
                    foreach (var m in vm.CurrentAlbum.ChildItems)
                    {
                        if (vm.CurrentAlbum.ChildItems[i].ID_S == vm.MediaIdQ[index])
                        {
                            break;
                        }
                        i = i + 1;
                    }
                    // ignore in case if missing
                    if (i == vm.CurrentAlbum.ChildItems.Count || (i == 0 && vm.CurrentAlbum.ChildItems[0].Container))
                    {
                        // A missing id, or a container at position 0, leaves nothing highlighted.
                        return;
                    }

                    vm.SelectedItem = vm.CurrentAlbum.ChildItems[i];
                    vm.SelectedItem.Selected = true;
                    if (tombstone)
                    {
                        OneDriveList.ScrollTo(vm.SelectedItem);
                    }
                }
            }
            catch (Exception )
            {
            }
        }
    }
}
