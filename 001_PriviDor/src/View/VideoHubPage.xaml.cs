/*
 * Lists videos from VideoPageViewModel and shares a tapped video through the play context under a
 * fixed list id. On arrival the model is initialised, the video being shared from this list is
 * highlighted and scrolled into view, and a pending auto share is started. Selection updates from
 * the play context are passed on to the view model. Tapping the now playing bar refocuses the
 * shared video, or opens the sharing page if the shared list is another one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Resources;
using Microsoft.Phone.Controls;

using PriviDor.DataModel;
using PriviDor.ViewModel;
namespace PriviDor.View
{
    public partial class VideoHubPage : DataModel.PageBaseClass
    {
        /// <summary>
        /// Identifies the video list in the play context; ToString yields its decimal form "65521",
        /// which is what SharingListID is compared with.
        /// </summary>
        private const uint _VIDEOLIST_ID = 0xFFF1;
        private VideoPageViewModel vm;

        public VideoHubPage()
            : base(App.PlaytoContext)
        {
            InitializeComponent();
            InitControl(this.ContentGrid, this.HitTestCanvas, VolumeControl, SeekController, SpeedController, ResolutionController, NowPlayingControl);
            vm = new VideoPageViewModel();
            DataContext = vm;
        }

        protected async override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            VolumeControl.VolumeChanged += new CustomControl.VolumeControl.VolumeEvent(VolumeControl_VolumeChanged);
            SeekController.MediaPositionChanged += new CustomControl.SeekControl.SeekEvent(SeekController_MediaPositionChanged);
            // Focusing waits for Initialize, so VideoList is filled before SharingIndex is used on
            // it.
            await vm.Initialize();
            FocusOnSharedItem();
            if (PlayContext.AutoShareAfterConnection)
            {
                // Auto share starts playback only when nothing is playing or a slide show is
                // running, then clears the flag so it is attempted once.
                if (!PlayContext.IsPlaying || PlayContext.IsSlideShow)
                {
                    PlayContext.Play();
                }
                PlayContext.AutoShareAfterConnection = false;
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
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            if (CloseControls())
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Highlights the shared video only when connected, sharing and the shared list is this
        /// page's; SharingIndex indexes VideoList directly.
        /// </summary>
        private void FocusOnSharedItem()
        {
            vm.RemoveHighlight();
            if (PlayContext.Connected && PlayContext.Sharing)
            {
                if (PlayContext.SharingListID == _VIDEOLIST_ID.ToString())
                {
                    try
                    {
                        vm.SelectedItem = vm.VideoList[PlayContext.SharingIndex];
                        vm.SelectedItem.Selected = true;
                        base.UpdateLayout();
                        VideoItemList.ScrollIntoView(vm.SelectedItem);
                    }
                    catch (Exception)
                    {
                        // Exceptions may happen when the frm is tombstoned. 
                    }

                }
            }
        }

        private void Canvas_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            CloseControls();
        }

        private void NowPlayingControl_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // A video shared from this list is refocused in place; any other shared list opens the
            // sharing page.
            if (PlayContext.SharingListID == _VIDEOLIST_ID.ToString())
            {
                FocusOnSharedItem();
                return;
            }
            NavigateToSharing();
        }

        /// <summary>
        /// Forwards play context selection changes to the view model once VideoList exists,
        /// together with this page's list id for comparison.
        /// </summary>
        public override void SelectionChanged(int index, string listId, bool tombstone = false)
        {
            try
            {
                if (null != vm.VideoList)
                {
                    vm.SelectionChanged(index, listId, _VIDEOLIST_ID.ToString(), vm.VideoList,
                        -100);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Makes the video list the play context queue at the tapped video's VideoList position,
        /// then clears the list selection.
        /// </summary>
        private void videoSelected(object sender, SelectionChangedEventArgs e)
        {
            var video = VideoItemList.SelectedItem as VideoObject;
            if (video != null)
            {
                vm.RemoveHighlight();
                vm.SelectedItem = video;
                vm.SelectedItem.Selected = true;
                PlayContext.SetMediaItemContext(vm.VideoIds, vm.VideoList.IndexOf(video), video.FormItemParameters(), _VIDEOLIST_ID.ToString(), "", false);
                PlayContext.NavigationUrl = "/View/VideoHubPage.xaml";
                VideoItemList.SelectedItem = null;
                // Without a connection the connection page opens. When connected, playback starts
                // only if nothing is playing or paused, and the play button is then refreshed.
                if (!PlayContext.Connected)
                {
                    GoToConnectionPage();
                }
                else if (!PlayContext.IsPlaying && !PlayContext.IsPlayStatePaused)
                {
                    PlayContext.Play();
                    UpdatePlayButton();
                }
            }
        }
    }
}
