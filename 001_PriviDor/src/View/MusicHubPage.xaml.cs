/*
 * Shows the music library in a pivot of songs, albums, artists and optionally playlists, and sends
 * a chosen song to the playback target through the PlayContext held by the base page. On each
 * visit it hooks the volume and seek events and waits for the view model to load. It then
 * highlights the playing song when the shared list is the all-songs list, and starts any share
 * that was waiting on a connection. Picking a song stores the song ID list, index and a return URL
 * on PlayContext, then opens the connection page or plays. Picking an album, artist or playlist
 * opens its detail page with the item's ID.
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
using System.IO.IsolatedStorage;

namespace PriviDor.View
{
    public partial class MusicHubPage : PageBaseClass
    {
        /// <summary>
        /// Created once per page instance and used as the DataContext; every handler reads SongIds
        /// and the highlighted item from it.
        /// </summary>
        private MusicPageViewModel vm;

        public MusicHubPage()
            : base(App.PlaytoContext)
        {
            InitializeComponent();

            // Hands the overlay controls to the base page, whose CloseControls and Close* methods
            // are used on back press, canvas tap and navigation away.
            InitControl(ContentGrid, HitTestCanvas, VolumeControl, SeekController, SpeedController, ResolutionController, NowPlayingControl);

            vm = new MusicPageViewModel();
            this.DataContext = vm;
        }
 
        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Attached before the await, so leaving the page before the view model is ready still
            // detaches them.
            VolumeControl.VolumeChanged += VolumeControl_VolumeChanged;
            SeekController.MediaPositionChanged += SeekController_MediaPositionChanged;

            // Everything below runs only after loading, because FocusOnSharedItem indexes
            // vm.SongIds.
            await vm.Initialize();

            string focus;
            // The query "focusOnShared=1" is the NavigationUrl that songSelected stores, so
            // returning from the player also switches to the songs tab; any other visit highlights
            // without changing tab.
            if (this.NavigationContext.QueryString.TryGetValue("focusOnShared", out focus) && focus == "1")
            {
                FocusOnSharedItem();
            }
            else
            {
                FocusOnSharedItem(false);
            }

            if (PlayContext.AutoShareAfterConnection)
            {
                // Cleared before Play, so the waiting share starts only once.
                PlayContext.AutoShareAfterConnection = false;
                PlayContext.Play();
            }

            // The playlist tab is the fourth pivot item (index 3); the Count check stops a second
            // removal on later visits, when it is already gone.
            if (vm.ShowPlaylist == false && MusicPivot.Items.Count == 4)
            {
                MusicPivot.Items.RemoveAt(3);
            }
        }

        /// <summary>
        /// Detaches the handlers added in OnNavigatedTo so they do not pile up over repeated
        /// visits.
        /// </summary>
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
            // Cancelling when an overlay was closed makes the first back press dismiss the overlay
            // instead of leaving the page.
            if (CloseControls())
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Maps the shared index to a song through vm.SongIds, e.g. SharingIndex 2 with SongIds
        /// ["10","42","7"] selects song 7. Any failure leaves the highlight cleared.
        /// </summary>
        private void FocusOnSharedItem(bool ChangePivot = true)
        {
            vm.RemoveHighlight();
            // ALLSONGS_ID is the list ID this page gives the all-songs list in songSelected; a shared
            // playlist or album uses a different ID and is not highlighted here.
            if (PlayContext.Connected && PlayContext.Sharing && PlayContext.SharingListID == App.ALLSONGS_ID.ToString())
            {
                try
                {
                    if (ChangePivot)
                    {
                        MusicPivot.SelectedItem = SongPivotItem;
                    }
                    vm.SelectedItem = vm.GetSongObjectFromGroup(UInt32.Parse(vm.SongIds[PlayContext.SharingIndex]));
                    vm.SelectedItem.Selected = true;
                    // Lays out the list, which may have just become visible through the pivot
                    // change, before scrolling to the item.
                    this.UpdateLayout();
                    SongSelector.ScrollTo(vm.SelectedItem);
                }
                catch (Exception) { }
            }
        }




        private void albumSelected(object sender, SelectionChangedEventArgs e)
        {
            if (albumList.SelectedItem != null)
            {
                SongAlbumObject album = albumList.SelectedItem as SongAlbumObject;
                // Clearing the selection lets the same album fire the handler again after the user
                // comes back.
                albumList.SelectedItem = null;
                NavigationService.Navigate(new Uri("/View/MusicAlbumPage.xaml?Id=" + album.ID, UriKind.Relative));
            }
        }





        private void songSelected(object sender, SelectionChangedEventArgs e)
        {
            SongObject song = SongSelector.SelectedItem as SongObject;

            if (song != null)
            {
                // The position is found by string comparison, because SongIds holds IDs as
                // strings.
                int index = vm.SongIds.IndexOf(song.ID.ToString());

                PlayContext.NavigationUrl = "/View/MusicHubPage.xaml?focusOnShared=1";
                PlayContext.SetMediaItemContext(vm.SongIds, index, song.FormItemParameters(), App.ALLSONGS_ID.ToString(), "", false);

                if (!PlayContext.Connected)
                {
                    SongSelector.SelectedItem = null;
                    GoToConnectionPage();
                    return;
                }

                // While a song is already playing and no slideshow is active, only the context is
                // replaced and the list selection stays set.
                if (!PlayContext.IsPlaying || PlayContext.IsSlideShow)
                {
                    SongSelector.SelectedItem = null;
                    PlayContext.Play();
                }
            }
        }







        private void playlistSelected(object sender, SelectionChangedEventArgs e)
        {
            if (playlistList.SelectedItem != null)
            {
                PlaylistObject playlist = playlistList.SelectedItem as PlaylistObject;
                playlistList.SelectedItem = null;
                NavigationService.Navigate(new Uri("/View/MusicPlaylistPage.xaml?Id=" + playlist.ID, UriKind.Relative));
            }
        }




        private void artistSelected(object sender, SelectionChangedEventArgs e)
        {
            if (artistList.SelectedItem != null)
            {
                ArtistObject item = artistList.SelectedItem as ArtistObject;
                artistList.SelectedItem = null;
                NavigationService.Navigate(new Uri("/View/MusicArtistPage.xaml?Id=" + item.ID, UriKind.Relative));
            }
        }


        private void Canvas_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            CloseControls();
        }

        private void NowPlayingControl_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Highlights in place when the playing list is this page's all-songs list; any other
            // list is shown on the sharing view.
            if (PlayContext.SharingListID == App.ALLSONGS_ID.ToString())
            {
                FocusOnSharedItem(true);
            }
            else
            {
                NavigateToSharing();
            }
        }

        #region EventHandler
        public override void SelectionChanged(int index, string listId, bool tombstone = false)
        {
            // -1 only clears the highlight; values below -1 leave it untouched, and any negative
            // value stops here.
            if (index >= -1)
            {
                vm.RemoveHighlight();
            }

            if (index < 0)
            {
                return;
            }

            if (listId == App.ALLSONGS_ID.ToString())
            {
                try
                {
                    // Uses PlayContext.SharingIndex, not the index argument, to find the song.
                    vm.SelectedItem = vm.GetSongObjectFromGroup(UInt32.Parse(vm.SongIds[PlayContext.SharingIndex]));
                    vm.SelectedItem.Selected = true;
                    SongSelector.ScrollTo(vm.SelectedItem);
                }
                catch (Exception) { }
            }
        }
        #endregion

        private void AlbumPlay_OnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Only sets the flag; navigation comes from the album list selection.
            PlayContext.AlbumAutoPlay = true;
        }
    }
}
