using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using PriviDor.DataModel;
using PriviDor.CustomControl;
using PriviDor.ViewModel;

namespace PriviDor.View
{
	/// <summary>
	/// Page for showing artist's albums & songs.
	/// </summary>
    public partial class MusicArtistPage : PageBaseClass
    {
        private ArtistPageViewModel vm;

        /// <summary>
        /// Constructor for MusicArtistPage.
        /// </summary>
        public MusicArtistPage() : base(App.PlaytoContext)
        {
            InitializeComponent();
			InitControl(ContentGrid, HitTestCanvas, VolumeControl, SeekController, SpeedController, ResolutionController, NowPlayingControl);
					
			vm = new ArtistPageViewModel();

            // set data source
			DataContext = vm;
        }

        #region Base class override
		/// <summary>
        /// Handle involved operations when navigating to this page.
        /// </summary>
        /// <param name="e">Navigation event arguments</param>
		protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            VolumeControl.VolumeChanged += VolumeControl_VolumeChanged;
			SeekController.MediaPositionChanged += SeekController_MediaPositionChanged;

            // Initialize artist object
            string id;
            if (NavigationContext.QueryString.TryGetValue("Id", out id))
            {
                // Throws when Id is not a non-negative integer that fits in uint, as with the
                // album page.
                vm.Initialize(uint.Parse(id));

                string focus;
                // focusOnShared=1 is added by this page's own songSelected URL; only then does
                // focusing also switch the pivot to the songs list.
                if (NavigationContext.QueryString.TryGetValue("focusOnShared", out focus) && focus == "1")
                {
                    // focus on shared item
                    FocusOnSharedItem();
                }
                else
                {
                    // Without the flag the shared song is still highlighted, but the pivot the
                    // user is on is left as it is.
                    FocusOnSharedItem(false);
                }

                // Unlike the album page, focusing happens before this check, so it runs whether or
                // not a pending share is played.
                if (PlayContext.AutoShareAfterConnection)
                {
                    // restore control state when playing
                    PlayContext.Play();
                    PlayContext.AutoShareAfterConnection = false;
                }
            }
        }

        /// <summary>
        /// Handle involved operations when navigating from this page.
        /// </summary>
        /// <param name="e">Navigation event arguments</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            VolumeControl.VolumeChanged -= VolumeControl_VolumeChanged;
			SeekController.MediaPositionChanged -= SeekController_MediaPositionChanged;
			
            CloseSlideShowControl();
            CloseVolumeControl();
            CloseSeekControl();
        }
        #endregion 

        /// <summary>
        /// Handle involved operations when user press back key.
        /// </summary>
        /// <param name="e">Cancel event arguments</param>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            if (CloseControls())
            {
                e.Cancel = true;
            }
        }

        #region Shared selection
        /// <summary>
        /// Jump to shared item
        /// </summary>
        private void FocusOnSharedItem(bool changePivot = true)
        {
            vm.RemoveHighlight();

            // Focusing also requires Sharing, not only a connection, which the album page does not
            // check.
            if (PlayContext.Connected && PlayContext.Sharing && PlayContext.SharingListID == vm.Artist.ID_S)
            {
                try
                {
                    if (changePivot)
                    {
                        // Pivot index 1 is taken to be the songs pivot item, since SongSelector is
                        // the list scrolled below; reordering the pivot items in the XAML breaks
                        // this.
                        ArtistPivot.SelectedIndex = 1;
                    }
                    // SharingIndex can be out of range for this artist's songs; the exception is
                    // swallowed so focusing simply does nothing.
                    vm.SelectedItem = vm.Artist.Songs[PlayContext.SharingIndex];
                    vm.SelectedItem.Selected = true;
                    UpdateLayout();
                    SongSelector.ScrollTo(vm.SelectedItem);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region Control event handler
        /// <summary>
        /// Navigate to next page.
        /// </summary>
        /// <param name="sender">Event object</param>
        /// <param name="e">Event arguments</param>
        private void albumSelected(object sender, SelectionChangedEventArgs e)
        {
            var selectedAlbum = AlbumSelector.SelectedItem as SongAlbumObject;

			if (selectedAlbum != null)
			{
			    // The selection is cleared before navigating so that coming back and tapping the
			    // same album raises the event again.
			    AlbumSelector.SelectedItem = null;
			    NavigationService.Navigate(new Uri("/View/MusicAlbumPage.xaml" + "?Id=" + selectedAlbum.ID, UriKind.Relative));
			}
        }

        /// <summary>
        /// Share the selected song.
        /// </summary>
        /// <param name="sender">Event object</param>
        /// <param name="e">Event arguments</param>
        private void songSelected(object sender, SelectionChangedEventArgs e)
        {
            vm.RemoveHighlight();
            var song = SongSelector.SelectedItem as SongObject;
            if (song != null)
            {
                // Shares the artist's full song list, so playback can go on through all of the
                // artist's songs, not only one album.
                PlayContext.SetMediaItemContext(vm.Artist.SongIdsList, vm.Artist.Songs.IndexOf(song), song.FormItemParameters(), vm.Artist.ID_S, vm.Artist.Name, false);
                // focusOnShared=1 makes the return visit switch to the songs pivot and scroll to
                // the playing song.
                PlayContext.NavigationUrl = "/View/MusicArtistPage.xaml" + "?Id=" + vm.Artist.ID + "&focusOnShared=1";

                SongSelector.SelectedItem = null;

                if (!PlayContext.Connected)
                {
                    GoToConnectionPage();
                }
                else
                {
                    PlayContext.Play();
                }
            }
        }

		/// <summary>
		/// Close open controls.
		/// </summary>
		/// <param name="sender">Event object</param>
		/// <param name="e">Event arguments</param>		
        private void Canvas_Tap(object sender, GestureEventArgs e)
        {
            CloseControls();
        }

		/// <summary>
		/// Jump to currently played page.
		/// </summary>
		/// <param name="sender">Event object</param>
		/// <param name="e">Event arguments</param>		
		private void NowPlayingControl_Tap(object sender, GestureEventArgs e)
		{
			if (PlayContext.SharingListID == vm.Artist.ID_S)
			{
                FocusOnSharedItem();
			}
			else
            {
                NavigateToSharing();
			}
		}
		#endregion

        /// <summary>
        /// Get notification about song selection changed
        /// </summary>
        /// <param name="index">Item index</param>
        /// <param name="listId">List id</param>
        /// <param name="tombstone">Tombstone flag</param>
        public override void SelectionChanged(int index, string listId, bool tombstone = false)
        {
            try
            {
                if (vm.Artist != null)
                {
                    vm.SelectionChanged(index, listId, vm.Artist.ID_S, vm.Artist.Songs, PlayContext.SharingIndex);
                    SongSelector.ScrollTo(vm.SelectedItem);
                }
            }
            catch (Exception)
            {
            }
        }

        private void AlbumPlay_OnTap(object sender, GestureEventArgs e)
        {
            // Only sets the flag; the album navigation itself comes from albumSelected, and
            // MusicAlbumPage reads the flag to start the first song.
            PlayContext.AlbumAutoPlay = true;
        }

    }
}
