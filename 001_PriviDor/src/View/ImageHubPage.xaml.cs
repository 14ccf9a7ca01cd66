/*
 * Shows the picture hub and turns a tap on a date or favourite picture into a shared item on the
 * play context, while albums open their own pages. On arrival it hooks the volume and seek
 * controls, waits for the view model to load its lists, then highlights the picture already being
 * shared and, if AutoShareAfterConnection is set, plays it. Leaving the page unhooks the handlers
 * and closes the overlay controls. SharePicture sets the highlight and the context, and sends the
 * user to the connection page when no renderer is connected. SelectionChanged maps an index in a
 * list back to a picture and marks it selected.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Navigation;
using PriviDor.DataModel;
using PriviDor.Resources;
using PriviDor.ViewModel;

namespace PriviDor.View
{
    /// <summary>
    /// The picture hub: albums (with the OneDrive tile when OneDrive is on), pictures by date and
    /// favourites, loaded by PicturePageViewModel. A picture chosen in the date or favourite list
    /// is shared with that list's id.
    /// </summary>
    public partial class ImageHubPage : PageBaseClass
    {
        /// <summary>
        /// Owned by this page and set as its DataContext; it holds the lists, their id lists and
        /// the one selected picture.
        /// </summary>
        private PicturePageViewModel vm;

        public ImageHubPage()
            : base(App.PlaytoContext)
        {
            InitializeComponent();

            InitControl(ContentGrid, HitTestCanvas, VolumeControl, SeekController, SpeedController, ResolutionController, NowPlayingControl);

            vm = new PicturePageViewModel();
            this.DataContext = vm;
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Hooked here and unhooked in OnNavigatedFrom, so returning to the page does not add a
            // second handler for each change.
            VolumeControl.VolumeChanged += VolumeControl_VolumeChanged;
            SeekController.MediaPositionChanged += SeekController_MediaPositionChanged;

            // The lists must be loaded before the shared picture can be found in them.
            await vm.Initialize(PicturePageInitialization.AlbumsFirst);
            FocusOnSharedItem(false);

            if (PlayContext.AutoShareAfterConnection)
            {
                // Cleared before Play, so coming back to this page later does not send the share a
                // second time.
                PlayContext.AutoShareAfterConnection = false;
                PlayContext.Play();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            VolumeControl.VolumeChanged -= VolumeControl_VolumeChanged;
            SeekController.MediaPositionChanged -= SeekController_MediaPositionChanged;
            CloseSlideShowControl();
            CloseVolumeControl();
            CloseSeekControl();
            CloseResolutionControl();
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            // When CloseControls returns true, the back navigation is cancelled, so a press
            // dismisses open controls before it leaves the page.
            if (CloseControls())
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Highlights the shared picture when it was shared from the date or favourite list, and
        /// optionally shows that list.
        /// </summary>
        private void FocusOnSharedItem(bool changePivot)
        {
            if (!PlayContext.Sharing)
            {
                return;
            }
            // For an album or any other list id, SelectionChanged only clears the highlight,
            // because neither branch matches.
            SelectionChanged(PlayContext.SharingIndex, PlayContext.SharingListID);
            if (changePivot && vm.SelectedItem != null)
            {
                // Any list id other than the date list shows the favourites, because that is the
                // only other case that reaches here with a selected item.
                bool dates = PlayContext.SharingListID == App.DATELIST_ID.ToString();
                PicturePivot.SelectedItem = dates ? DatePivotItem : FavoritePivotItem;
                (dates ? DateList : FavoriteList).ScrollTo(vm.SelectedItem);
            }
        }

        private void albumSelected(object sender, SelectionChangedEventArgs e)
        {
            PictureAlbumObject album = AlbumList.SelectedItem as PictureAlbumObject;
            if (album != null)
            {
                // Cleared so the same album can be chosen again.
                AlbumList.SelectedItem = null;
                // The OneDrive tile opens its own page; any other album passes its ID in the query
                // string.
                if (album is SkyDriveAlbumObject)
                {
                    NavigationService.Navigate(new Uri("/View/SkyDrivePage.xaml", UriKind.Relative));
                }
                else
                {
                    NavigationService.Navigate(new Uri("/View/PictureAlbumPage.xaml?Id=" + album.ID, UriKind.Relative));
                }
            }
        }

        private void dateSelected(object sender, SelectionChangedEventArgs e)
        {
            PictureObject picture = DateList.SelectedItem as PictureObject;
            if (picture != null)
            {
                DateList.SelectedItem = null;
                // The date list is shared with an empty name, while the favourites use the
                // localised favourites text.
                SharePicture(picture, vm.GroupedPicturesIDs, App.DATELIST_ID, "");
            }
        }

        private void favoriteSelected(object sender, SelectionChangedEventArgs e)
        {
            PictureObject picture = FavoriteList.SelectedItem as PictureObject;
            if (picture != null)
            {
                FavoriteList.SelectedItem = null;
                SharePicture(picture, vm.FavoritePicturesListIDs, App.FAVORITELIST_ID, AppResources.NLPlayToSharingNotificationFavouritesText);
            }
        }

        private void SharePicture(PictureObject picture, List<string> ids, int listId, string listName)
        {
            // The old highlight is cleared before the new picture is marked, so only one item is
            // shown as selected.
            vm.RemoveHighlight();
            vm.SelectedItem = picture;
            vm.SelectedItem.Selected = true;

            // The context is set before the connection check, so the picture is sent when the
            // connection page brings the user back.
            PlayContext.NavigationUrl = "/View/ImageHubPage.xaml";
            // The index comes from the id list, so it is -1 when the picture's id is missing. For
            // example, ids {"5","9"} and picture 9 give index 1.
            PlayContext.SetMediaItemContext(ids, ids.IndexOf(picture.ID.ToString()), picture.FormItemParameters(), listId.ToString(), listName, false);
            if (!PlayContext.Connected)
            {
                GoToConnectionPage();
                return;
            }
            PlayContext.Play();
        }

        private void Canvas_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            CloseControls();
        }

        private void NowPlayingControl_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Shares started from this hub's date or favourite list are highlighted here; any
            // other list goes to the sharing page.
            if (PlayContext.SharingListID == App.DATELIST_ID.ToString() || PlayContext.SharingListID == App.FAVORITELIST_ID.ToString())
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
            // Any index of -1 or more clears the highlight. An index of -1 then returns, and
            // anything below -1 returns without clearing, so the old highlight stays.
            if (index >= -1)
            {
                vm.RemoveHighlight();
            }

            if (index < 0)
            {
                return;
            }

            try
            {
                // The lists are null until loaded, and the index may not fit them; then nothing
                // is highlighted.
                if (listId == App.DATELIST_ID.ToString())
                {
                    // Maps the index to a picture id through GroupedPicturesIDs. For example,
                    // index 2 with ids {"4","7","11"} looks up picture 11, and an id that fails
                    // UInt32.Parse is caught below.
                    vm.SelectedItem = vm.GetPictureFromGroupedPictures(UInt32.Parse(vm.GroupedPicturesIDs[index]));
                }
                else if (listId == App.FAVORITELIST_ID.ToString())
                {
                    vm.SelectedItem = vm.FavoriteList[index];
                }
                if (vm.SelectedItem != null)
                {
                    vm.SelectedItem.Selected = true;
                }
            }
            catch (Exception) { }
        }
        #endregion
    }
}
