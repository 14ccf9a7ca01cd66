/*
 * Shows one picture album as a thumbnail grid in a DynamicScrollViewer, where sub-albums and
 * pictures share the ChildItems list with the albums first. Tapping a sub-album opens this page
 * again with that album's ID. Tapping a picture stores the album's picture IDs on PlayContext and
 * plays it. The shared index counts pictures only, so NumberOfAlbums is added to reach ChildItems:
 * with 3 sub-albums, SharingIndex 0 is ChildItems[3]. Overlay and event handling follow the other
 * media pages, except that the base OnNavigatedTo runs last.
 */
using System;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using PriviDor.CustomControl;
using PriviDor.ViewModel;
using PriviDor.DataModel;
using System.Windows.Input;
using PriviDor.CustomControl.PictureWrap;
using PriviDor.DataModel.LocalMedia;

namespace PriviDor.View
{
    public partial class PictureAlbumPage : PageBaseClass
    {
        /// <summary>
        /// Supplies Album, AlbumName and the highlighted SelectedItem; SelectedItem also lets
        /// PictureSelected ignore repeated taps.
        /// </summary>
        private PictureAlbumPageViewModel vm;

        public PictureAlbumPage():base(App.PlaytoContext)
        {
            InitializeComponent();

            InitControl(ContentGrid, HitTestCanvas, VolumeControl, SeekController, SpeedController, ResolutionController, NowPlayingControl);
    
            vm = new PictureAlbumPageViewModel();
            this.DataContext = vm;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            VolumeControl.VolumeChanged += VolumeControl_VolumeChanged;
            SeekController.MediaPositionChanged += SeekController_MediaPositionChanged;

            string id;
            if (this.NavigationContext.QueryString.TryGetValue("Id", out id))
            {
                // Only the key's presence is checked; PictureSelected puts "focusOnShared=1" in
                // the return URL so coming back scrolls to the playing picture.
                var focus = this.NavigationContext.QueryString.ContainsKey("focusOnShared");

                vm.Initialize(UInt32.Parse(id));
                // Fills the grid with the new album's items before FocusOnSharedItem highlights
                // and scrolls to one.
                this.InitializePhotoGrid();

                FocusOnSharedItem(focus);
            }

            if (PlayContext.AutoShareAfterConnection)
            {
                PlayContext.Play();
                PlayContext.AutoShareAfterConnection = false;
            }

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
   
            CloseSlideShowControl();
            CloseVolumeControl();
            CloseSeekControl();

            VolumeControl.VolumeChanged -= VolumeControl_VolumeChanged;
            SeekController.MediaPositionChanged -= SeekController_MediaPositionChanged;
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            if (CloseControls())
            {
                e.Cancel = true;
            }
        }

        private void Canvas_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            CloseControls();
        }


        /// <summary>
        /// Shared index shifted past the sub-albums; with no album loaded it is the raw index.
        /// </summary>
        private int SharingIndexWithAlbums
        {
            get
            {
                if (vm != null && vm.Album != null)
                {
                    return PlayContext.SharingIndex + vm.Album.NumberOfAlbums;
                }
                return PlayContext.SharingIndex;
            }
        }

        private void NowPlayingControl_Tap(object sender, GestureEventArgs e)
        {
            if (PlayContext.SharingListID == vm.Album.ID_S)
            {
                if (vm.SelectedItem != null)
                {
                    // Jumps to the highlighted item's Y position; false here where
                    // FocusOnSharedItem passes true.
                    scroller.SetPosition(vm.SelectedItem.Y, false);
                }
            }
            else
            {
                NavigateToSharing();
            }
        }

        private void scroller_Tap(object sender, GestureEventArgs e)
        {
            var scrollViewer = (sender as DynamicScrollViewer);

            if (scrollViewer != null)
            {
                // Find out which thumbnail was tapped
                if (scrollViewer.LastPictureListItemTap != null && scrollViewer.LastPictureListItemTap.Model != null)
                {
                    IModel item = scrollViewer.LastPictureListItemTap.Model;

                    // Container marks a sub-album.
                    if (item.Container)
                    {
                        FolderSelected(item as PictureAlbumObject);
                    }
                    else
                    {
                        PictureSelected(item as PictureObject);
                        // Set after PictureSelected, so its duplicate check compares with the
                        // previous selection and tapping the same picture twice does nothing.
                        this.vm.SelectedItem = item;
                    }
                }
            }
        }




        private void FocusOnSharedItem(bool scrollToItem)
        {
            vm.RemoveHighlight();
            if (PlayContext.Connected && PlayContext.Sharing && PlayContext.SharingListID == vm.Album.ID_S)
            {
                try
                {
                    // The same offset as SharingIndexWithAlbums. The grid scrolls only when
                    // scrollToItem is set.
                    vm.SelectedItem = vm.Album.ChildItems[PlayContext.SharingIndex + vm.Album.NumberOfAlbums];
                    vm.SelectedItem.Selected = true;
                    if (scrollToItem)
                    {
                        scroller.SetPosition(vm.SelectedItem.Y, true);
                    }
                }
                catch (Exception) { }
            }
        }



        private void PictureSelected(PictureObject photo)
        {
            if (photo == null)
                return;

            if(vm.SelectedItem != null && photo.ID == vm.SelectedItem.ID)
                return; 

            vm.RemoveHighlight();

            // Position among pictures only, matched as a string ID, which is why readers of the
            // shared index add NumberOfAlbums.
            int index = vm.Album.PictureIds.IndexOf(photo.ID.ToString());

            // Stored as the return address, so the player comes back to this album and scrolls to
            // the picture.
            PlayContext.NavigationUrl = "/View/PictureAlbumPage.xaml?Id=" + vm.Album.ID+ "&focusOnShared=1";
            PlayContext.SetMediaItemContext(vm.Album.PictureIds, index, photo.FormItemParameters(),vm.Album.ID_S,vm.AlbumName,false);
            if (!PlayContext.Connected)
            {
                GoToConnectionPage();
                return;
            }
            PlayContext.Play();
        }

        private void FolderSelected(IPictureAlbum album)
        {
            if (album != null)
            {
                // Opens a new instance of this page per level, so back returns to the parent
                // album.
                this.NavigationService.Navigate(new Uri("/View/PictureAlbumPage.xaml?Id=" + album.ID, UriKind.Relative));
            }
        }

        private void InitializePhotoGrid()
        {
            if (vm.Album != null)
            {
                this.scroller.PhotoDataContext = vm.Album.ChildItems; // Album contains the items because this can contain both photos and albums, where Pictures contains just pictures.
                this.scroller.CalculateItemPositions();
                // Resets to the top for each newly loaded album.
                this.scroller.SetPosition(0, true);
            }
        }

        #region EventHandler
        public override void SelectionChanged(int index, string listId, bool tombstone = false)
        {
            // Same rule as the hub page: -1 clears, values below -1 keep the highlight, and
            // negative values stop here.
            if (index >= -1)
            {
                vm.RemoveHighlight();
            }

            if (index < 0)
            {
                return;
            }

            if (vm.Album != null && listId == vm.Album.ID_S)
            {
                try
                {
                    if (vm.Album != null)
                    {
                        // the index numration starts after the albums.
                        vm.SelectedItem = vm.Album.ChildItems[index + vm.Album.NumberOfAlbums];
                        vm.SelectedItem.Selected = true;
                    }
                }
                catch (Exception) { }
            }
        }
        #endregion
    }
}
