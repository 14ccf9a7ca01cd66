/*
 * Lists the songs of one playlist, chosen by the Id query value, and plays a tapped song through
 * PlayContext. Event hooks, overlay closing and back handling follow the same pattern as the hub
 * page. The playing song is highlighted when PlayContext's list ID matches the playlist's ID_S,
 * and SharingIndex is used directly as a position in Songs. Selection changes are forwarded to the
 * view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PriviDor.CustomControl;
using PriviDor.DataModel;
using PriviDor.ViewModel;
using System.Windows.Input;

namespace PriviDor.View
{
    public partial class MusicPlaylistPage : PageBaseClass
    {
        /// <summary>
        /// Holds the loaded playlist; Playlist stays null until Initialize is given an Id.
        /// </summary>
        private MusicPlaylistPageViewModel vm;

        public MusicPlaylistPage()
            : base(App.PlaytoContext)
        {
            InitializeComponent();

            InitControl(ContentGrid, HitTestCanvas, VolumeControl, SeekController, SpeedController, ResolutionController, NowPlayingControl);

            vm = new MusicPlaylistPageViewModel();
            this.DataContext = vm;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            VolumeControl.VolumeChanged += VolumeControl_VolumeChanged;
            SeekController.MediaPositionChanged += SeekController_MediaPositionChanged;

            string id;
            // The Id comes from the playlist list on the hub page or from the NavigationUrl that
            // songSelected stores here.
            if (this.NavigationContext.QueryString.TryGetValue("Id", out id))
            {
                vm.Initialize(UInt32.Parse(id));
            }


            if (PlayContext.AutoShareAfterConnection)
            {
                // Here Play runs before the flag is cleared.
                PlayContext.Play();
                PlayContext.AutoShareAfterConnection = false;
            }

            FocusOnSharedItem();
        }

        

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            VolumeControl.VolumeChanged -= VolumeControl_VolumeChanged;
            SeekController.MediaPositionChanged -= SeekController_MediaPositionChanged;
            CloseSlideShowControl();
            CloseVolumeControl();
            CloseSeekControl();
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
        /// The index fits Songs directly because songSelected sets the context with Songs.IndexOf;
        /// an index out of range is caught and leaves nothing highlighted.
        /// </summary>
        private void FocusOnSharedItem()
        {
            vm.RemoveHighlight();
            if (PlayContext.Connected && PlayContext.Sharing && PlayContext.SharingListID == vm.Playlist.ID_S)
            {
                try
                {
                    vm.SelectedItem = vm.Playlist.Songs[PlayContext.SharingIndex];
                    vm.SelectedItem.Selected = true;
                    SongSelector.ScrollTo(vm.SelectedItem);
                }
                catch (Exception) { }
            }
        }

        private void songSelected(object sender, SelectionChangedEventArgs e)
        {
            SongObject song = SongSelector.SelectedItem as SongObject;
            if (song != null)
            {
                vm.RemoveHighlight();
                // The context carries the playlist's song IDs, the song's position, the list ID
                // and the playlist name, which are matched again in FocusOnSharedItem and
                // SelectionChanged.
                PlayContext.SetMediaItemContext(vm.Playlist.SongIdList, vm.Playlist.Songs.IndexOf(song), song.FormItemParameters(), vm.Playlist.ID_S, vm.Playlist.Name, false);
                PlayContext.NavigationUrl = "/View/MusicPlaylistPage.xaml?Id=" + vm.Playlist.ID;
                SongSelector.SelectedItem = null;
                if (!PlayContext.Connected)
                {
                    GoToConnectionPage();
                    return;
                }
                // Unlike the hub page, a connected tap always starts playback, even if something
                // is already playing.
                PlayContext.Play();
            }
        }

        private void Canvas_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            CloseControls();
        }

        private void NowPlayingControl_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Highlights in place when this playlist is the one playing; otherwise the sharing
            // view is opened.
            if (PlayContext.SharingListID == vm.Playlist.ID_S)
            {
                FocusOnSharedItem();
            }
            else
            {
                NavigateToSharing();
            }
        }

        #region EventHandler
        public override void SelectionChanged(int index, string listId, bool tombstone = false)
        {
            try
            {
                // Skipped until a playlist has been loaded.
                if (vm.Playlist != null)
                {
                    vm.SelectionChanged(index, listId, vm.Playlist.ID_S, vm.Playlist.Songs, -100);
                }
            }
            catch (Exception) { }
        }
        #endregion
    }
}
