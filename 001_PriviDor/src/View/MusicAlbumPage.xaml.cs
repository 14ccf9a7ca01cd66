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
	/// Page for showing the songs of an album.
	/// </summary>
    public partial class MusicAlbumPage : PageBaseClass
    {
        private readonly MusicAlbumPageViewModel vm;

        /// <summary>
        /// Constructor for MusicAlbumPage.
        /// </summary>
        public MusicAlbumPage() : base(App.PlaytoContext)
        {
            InitializeComponent();
			InitControl(ContentGrid, HitTestCanvas, VolumeControl, SeekController, SpeedController, ResolutionController, NowPlayingControl);
					
			vm = new MusicAlbumPageViewModel();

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

            // Initialize album object
            string id;
            if (NavigationContext.QueryString.TryGetValue("Id", out id))
            {
                // Throws when Id is not a non-negative integer that fits in uint; the
                // song-selection handler builds this query string from the album ID.
                vm.Initialize(uint.Parse(id));

                // After a connection made on behalf of a pending share, playback is started once
                // and the flag is cleared so that a later visit does not start it again.
                if (PlayContext.AutoShareAfterConnection)
                {
                    // restore control state when playing
                    PlayContext.Play();
                    PlayContext.AutoShareAfterConnection = false;
                    FocusOnSharedItem();
                }
                else if (PlayContext.AlbumAutoPlay && vm.CurrentAlbum.Songs != null && vm.CurrentAlbum.Songs.Count > 0)
                {
                    songList.SelectedItem = songList.ItemsSource[0];
                    PlayContext.AlbumAutoPlay = false;
                }
                else
                {
                    // focus on shared item
                    FocusOnSharedItem();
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
        private void FocusOnSharedItem()
        {
            vm.RemoveHighlight();

            if (PlayContext.Connected)
            {
                // The album ID is compared as a string with SharingListID, which songSelected sets
                // through ID_S.
                if (PlayContext.SharingListID == vm.CurrentAlbum.ID.ToString())
                {
                    try
                    {
                        // SharingIndex can be out of range for this album's song list; any failure
                        // while restoring focus is ignored, so the page just shows no highlight.
                        vm.SelectedItem = vm.CurrentAlbum.Songs[PlayContext.SharingIndex];
                        vm.SelectedItem.Selected = true;
                        // Layout is forced first so that ScrollTo can find the item's container.
                        UpdateLayout();
                        songList.ScrollTo(vm.SelectedItem);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        #endregion

        #region Control event handler
		/// <summary>
		/// Share the selected song.
		/// </summary>
		/// <param name="sender">Event object</param>
		/// <param name="e">Event arguments</param>
        private void songSelected(object sender, SelectionChangedEventArgs e)
        {
            vm.RemoveHighlight();
            var song = songList.SelectedItem as SongObject;
            if (song != null)
            {
                // The context stores the whole album's song ID list together with the chosen
                // index, so playback can continue through the album on the remote device.
                PlayContext.SetMediaItemContext(vm.CurrentAlbum.SongIds, vm.CurrentAlbum.Songs.IndexOf(song), song.FormItemParameters(), vm.CurrentAlbum.ID_S, vm.CurrentAlbum.Name, false);
                // The navigation URL is stored so the now-playing control can bring the user back
                // to this album.
                PlayContext.NavigationUrl = "/View/MusicAlbumPage.xaml" + "?Id=" + vm.CurrentAlbum.ID;

                // The selection is reset so that tapping the same song again raises
                // SelectionChanged; this call re-enters this handler with a null item, which the
                // null check skips.
                songList.SelectedItem = null;

                if (!PlayContext.Connected)
                {
                    // Without a connection the share stays pending in PlayContext and the
                    // connection page takes over; playback is started later through
                    // AutoShareAfterConnection.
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
		/// Jump to currently played item.
		/// </summary>
		/// <param name="sender">Event object</param>
		/// <param name="e">Event arguments</param>		
		private void NowPlayingControl_Tap(object sender, GestureEventArgs e)
		{
			// When the shared list is this album, the page only scrolls to the playing song;
			// otherwise it navigates to the page that started the sharing.
			if (PlayContext.SharingListID == vm.CurrentAlbum.ID_S)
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
                if (vm.CurrentAlbum != null)
                {
                    // Called from the base class when the playing index changes; exceptions are
                    // ignored so that a stale index cannot crash the page.
                    vm.SelectionChanged(index, listId, vm.CurrentAlbum.ID_S, vm.CurrentAlbum.Songs, PlayContext.SharingIndex);
                    songList.ScrollTo(vm.SelectedItem);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
