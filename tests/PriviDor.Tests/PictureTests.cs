/*
 * Exercises the picture hub, folder pages and slideshow against the TV renderer. It checks the
 * bytes the TV would fetch rather than only UI state. Open navigates and waits for a new page of
 * the given type; OpenCameraRoll first connects the TV, then opens the Camera Roll folder from the
 * hub; Tile finds a tile in a folder page's wrap panel. Shown asks the renderer for its URI and
 * downloads it, and WaitShown polls that until it equals a file in the media folder. The
 * constructor and Dispose reset PHONE_MEDIA, sharing and the back stack between tests.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using Microsoft.Phone.Shell;
using PlayToRT;
using PriviDor.CustomControl.PictureWrap;
using PriviDor.DataModel;
using PriviDor.View;
using PriviDor.ViewModel;
using Xunit;

namespace PriviDor.Tests
{
    /// <summary>The picture hub, a picture folder's page and the slideshow, on the Living Room TV.</summary>
    [Collection("app")]
    public class PictureTests : IDisposable
    {
        readonly PhoneApp _phone;

        public PictureTests(PhoneApp phone)
        {
            _phone = phone;
            // The media library reads the folder at its first use; another test class may have
            // pointed PHONE_MEDIA elsewhere.
            Environment.SetEnvironmentVariable("PHONE_MEDIA", phone.Media.Root);
        }

        /// <summary>Sharing stopped and the app back on its start page, as the next test expects.</summary>
        public void Dispose()
        {
            PhoneApp.Ui.Invoke(() =>
            {
                // Stops only when sharing is active, so the reset works whether or not the test
                // sent anything.
                if (App.PlaytoContext.Sharing)
                {
                    App.PlaytoContext.Stop();
                }
            });
            while (PhoneApp.Ui.Invoke(() => App.RootFrame.CanGoBack))
            {
                PhoneApp.Ui.Invoke(() => App.RootFrame.GoBack());
                PhoneApp.Ui.WaitForIdle();
            }
        }

        /// <summary>
        /// The current page is captured first so the wait cannot succeed on it when it is already a
        /// T, as when a hub is opened while a hub is shown.
        /// </summary>
        static T Open<T>(string uri)
        {
            object before = PhoneApp.Ui.Invoke(() => App.RootFrame.Content);
            PhoneApp.Ui.Invoke(() => App.RootFrame.Navigate(new Uri(uri, UriKind.Relative)));
            PhoneApp.WaitFor(() => App.RootFrame.Content is T && App.RootFrame.Content != before);
            return (T)PhoneApp.Ui.Invoke(() => App.RootFrame.Content);
        }

        static string[] Names(IEnumerable items)
        {
            // Cast fails if any item is not a MediaObject.
            return items.Cast<MediaObject>().Select(m => m.Name).ToArray();
        }

        static ImageHubPage OpenHub()
        {
            var hub = Open<ImageHubPage>("/View/ImageHubPage.xaml");
            // Waits until all three hub lists have an ItemsSource before a test reads them.
            PhoneApp.WaitFor(() => hub.AlbumList.ItemsSource != null && hub.DateList.ItemsSource != null && hub.FavoriteList.ItemsSource != null);
            return hub;
        }

        /// <summary>Opens each hub till its "lonely here" texts are all shown (empty) or its lists are filled and the texts hidden; the texts.</summary>
        static string[] LonelyTexts(bool empty)
        {
            // The picture hub is checked first, then the music hub. Each is left with GoBack, so
            // the method ends on the page it started from.
            var pictures = Open<ImageHubPage>("/View/ImageHubPage.xaml");
            var pictureTexts = PhoneApp.Ui.Invoke(() => new[] { pictures.AlbumLonelyHereText, pictures.DateLonelyHereText, pictures.FavoriteLonelyHereText });
            // With empty false, all three lists must have items and every text must be hidden.
            // With empty true, the lists are not checked and every text must be visible.
            PhoneApp.WaitFor(() => PhoneApp.Ui.Invoke(() => (empty || new[] { pictures.AlbumList, pictures.DateList, pictures.FavoriteList }.All(l => l.ItemsSource?.Count > 0)) && pictureTexts.All(t => (t.Visibility == Visibility.Visible) == empty)));
            PhoneApp.Ui.Invoke(() => App.RootFrame.GoBack());
            var music = Open<MusicHubPage>("/View/MusicHubPage.xaml");
            var musicTexts = PhoneApp.Ui.Invoke(() => new[] { music.ArtistLonelyHereText, music.AlbumLonelyHereText, music.SongLonelyHereText });
            PhoneApp.WaitFor(() => PhoneApp.Ui.Invoke(() => (empty || new[] { music.artistList, music.albumList, music.SongSelector }.All(l => l.ItemsSource?.Count > 0)) && musicTexts.All(t => (t.Visibility == Visibility.Visible) == empty)));
            PhoneApp.Ui.Invoke(() => App.RootFrame.GoBack());
            // Distinct merges repeated texts across the six elements, so one text per hub gives
            // two entries: the picture text, then the music text.
            return PhoneApp.Ui.Invoke(() => pictureTexts.Concat(musicTexts).Select(t => t.Text).Distinct().ToArray());
        }

        [Fact]
        public void TheHubsSayItIsLonelyHereOnlyOnAPhoneWithNoPicturesOrMusic()
        {
            // The texts are read while the media folder is full; the later call must show the same
            // texts once the folder is empty.
            string[] texts = LonelyTexts(false);
            // Saved so the finally block can put the app's original media manager back.
            IZmediaInterface media = App.ZmediaInstance;
            string empty = Path.Combine(Path.GetTempPath(), "privi-empty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(empty);
            try
            {
                Environment.SetEnvironmentVariable("PHONE_MEDIA", empty);
                // A new ZMediaManager replaces the app's instance after PHONE_MEDIA points at the
                // empty folder, so the hubs load from that folder.
                PhoneApp.Ui.Invoke(() => App.ZmediaInstance = new ZMediaManager(null));
                Assert.Equal(texts, LonelyTexts(true));
                // Exactly two distinct texts: one for photos and one for music.
                Assert.Equal(new[] { "It's lonely here. There are no photos on the phone.", "It's lonely here. There is no music on the phone." }, texts);
            }
            finally
            {
                PhoneApp.Ui.Invoke(() => App.ZmediaInstance = media);
                // Restores the real media folder for later tests; the empty folder is then
                // deleted.
                Environment.SetEnvironmentVariable("PHONE_MEDIA", _phone.Media.Root);
                Directory.Delete(empty, true);
            }
        }

        /// <summary>The Camera Roll folder's page, opened from the hub, with the TV connected.</summary>
        static PictureAlbumPage OpenCameraRoll()
        {
            // The same connect step as in the music tests, except that ConnectToDMR's result is
            // not asserted.
            PhoneApp.WaitFor(() => App.PlayToConnect.DMRList.Any(d => d.DeviceUDN == PhoneApp.Tv));
            PhoneApp.Ui.Invoke(() =>
            {
                if (!App.PlaytoContext.Connected || App.PlayToConnect.CurrentDMR.DeviceUDN != PhoneApp.Tv)
                {
                    App.PlayToConnect.ConnectToDMR(PhoneApp.Tv);
                }
            });
            PhoneApp.WaitFor(() => App.PlaytoContext.Connected);
            var hub = OpenHub();
            // The page is recorded before selecting, so the wait cannot match a folder page that
            // is already showing.
            object before = PhoneApp.Ui.Invoke(() => App.RootFrame.Content);
            PhoneApp.Ui.Invoke(() => hub.AlbumList.SelectedItem = hub.AlbumList.ItemsSource.Cast<MediaObject>().First(a => a.Name == "Camera Roll"));
            PhoneApp.WaitFor(() => App.RootFrame.Content is PictureAlbumPage && App.RootFrame.Content != before);
            return (PictureAlbumPage)PhoneApp.Ui.Invoke(() => App.RootFrame.Content);
        }

        static PictureListItem Tile(PictureAlbumPage page, string name)
        {
            // The scroller holds a ScrollViewer whose content is the wrap panel of tiles.
            var panel = (PictureWrapPanel)((System.Windows.Controls.ScrollViewer)page.scroller.Content).Content;
            // Tiles are matched by their model's Name. Single fails if the name is missing or
            // appears twice.
            return panel.Children.OfType<PictureListItem>().Single(t => ((MediaObject)t.Model).Name == name);
        }

        /// <summary>What the TV gets when it fetches the URI it was given.</summary>
        static byte[] Shown()
        {
            var tv = new UPnpClientRT();
            tv.SetSelectedRenderer(PhoneApp.Tv);
            string uri;
            tv.GetMediaInfo(out uri);
            using (var http = new HttpClient())
            {
                // An empty URI means nothing has been sent and yields no bytes. Otherwise .Result
                // blocks until the download finishes.
                return uri.Length == 0 ? new byte[0] : http.GetByteArrayAsync(uri).Result;
            }
        }

        static void WaitShown(string file, int seconds = 10)
        {
            byte[] expected = File.ReadAllBytes(file);
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Polls every 100 ms until the fetched bytes equal the file. With seconds set to 0 it
            // still makes one comparison, and a mismatch then fails at once.
            while (!Shown().SequenceEqual(expected))
            {
                Assert.True(DateTime.Now < end, "the TV does not show " + file);
                System.Threading.Thread.Sleep(100);
            }
        }

        static void ClickBarButton(PageBaseClass page, string text)
        {
            // Only icon buttons are searched, not menu items.
            PhoneApp.Ui.Invoke(() => page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Single(b => b.Text == text).PerformClick());
        }

        [Fact]
        public void TheHubListsTheRootFoldersPicturesByDateAndFavourites()
        {
            var hub = OpenHub();
            PhoneApp.Ui.Invoke(() =>
            {
                // The folders must appear in exactly this order.
                Assert.Equal(new[] { "Camera Roll", "Screens", "Other pictures" }, Names(hub.AlbumList.ItemsSource));
                var dated = hub.DateList.ItemsSource.Cast<IEnumerable>().SelectMany(g => g.Cast<MediaObject>()).Select(p => p.Name);
                // Names are sorted ordinally so that the date grouping does not affect the check.
                // A space sorts before a dot, so " .png" comes before ".secret.png".
                Assert.Equal(new[] { " .png", ".secret.png", "a.jpg", "b.png", "c.gif", "loose.png", "s.bmp" }, dated.OrderBy(n => n, StringComparer.Ordinal));
                Assert.Equal(new[] { "b.png" }, Names(hub.FavoriteList.ItemsSource));
            });
        }

        [Fact]
        public void TheOneDriveTileComesLastOnlyWhenOneDriveIsOn()
        {
            try
            {
                // The flag is set before the hub opens, so the hub builds its folder list with the
                // tile. The finally block clears the flag even if the assertion fails.
                PhoneApp.Ui.Invoke(() => App.PlayToConnect.OneDrive = true);
                Assert.Equal("OneDrive", Names(OpenHub().AlbumList.ItemsSource).Last());
            }
            finally
            {
                PhoneApp.Ui.Invoke(() => App.PlayToConnect.OneDrive = false);
            }
            // A fresh hub, opened after the flag is cleared, must leave the tile out.
            Assert.DoesNotContain("OneDrive", Names(OpenHub().AlbumList.ItemsSource));
        }

        [Fact]
        public void AFavouriteChosenInTheHubIsSharedWithTheFavouriteListId()
        {
            // OpenCameraRoll is called here for its TV connection; a new hub is then opened on top
            // of the folder page.
            OpenCameraRoll();
            var hub = OpenHub();
            PhoneApp.Ui.Invoke(() => hub.FavoriteList.SelectedItem = hub.FavoriteList.ItemsSource[0]);
            WaitShown(_phone.Media.PathOf("Pictures/Camera Roll/b.png"));
            // SharingListID must hold the favourite list's ID as text, not the Camera Roll
            // folder's.
            Assert.Equal(App.FAVORITELIST_ID.ToString(), PhoneApp.Ui.Invoke(() => App.PlaytoContext.SharingListID));
        }

        [Fact]
        public void APictureTappedInAFolderIsTheFileTheTvFetches()
        {
            var page = OpenCameraRoll();
            PhoneApp.Ui.Invoke(() =>
            {
                Assert.Equal("Camera Roll", page.AlbumTitle.Text);
                // Sub-folders come first, then the pictures.
                Assert.Equal(new[] { "Trip", "a.jpg", "b.png" }, Names(((PictureAlbumPageViewModel)page.DataContext).Album.ChildItems));
                // The folder has items, so its lonely text must be off.
                Assert.False(((PictureAlbumPageViewModel)page.DataContext).ShowLonelyHereText);
                // The tap goes to the tile's thumbnail, and PerformTap must report true.
                Assert.True(Tile(page, "b.png").thumbnail.PerformTap());
            });
            WaitShown(_phone.Media.PathOf("Pictures/Camera Roll/b.png"));
        }

        [Fact]
        public void APictureTappedBeforeATvIsConnectedIsSentOnceOneIsPicked()
        {
            // Marking a user disconnect and restarting discovery leaves the TV listed but not
            // connected. The tap below must therefore go through the renderer picker.
            PhoneApp.Ui.Invoke(() =>
            {
                ((PlayToContext)App.PlaytoContext).SetUserInitiatedDisconnect();
                App.PlayToConnect.Deactivate();
                App.PlayToConnect.Activate();
            });
            PhoneApp.WaitFor(() => !App.PlaytoContext.Connected && App.PlayToConnect.DMRList.Any(d => d.DeviceUDN == PhoneApp.Tv));
            var hub = OpenHub();
            PhoneApp.Ui.Invoke(() => hub.AlbumList.SelectedItem = hub.AlbumList.ItemsSource.Cast<MediaObject>().First(a => a.Name == "Camera Roll"));
            PhoneApp.WaitFor(() => App.RootFrame.Content is PictureAlbumPage);
            var page = (PictureAlbumPage)PhoneApp.Ui.Invoke(() => App.RootFrame.Content);
            PhoneApp.Ui.Invoke(() => Tile(page, "a.jpg").thumbnail.PerformTap());

            // With no renderer connected, tapping the picture opens ConnectionView.
            PhoneApp.WaitFor(() => App.RootFrame.Content is ConnectionView);
            PhoneApp.Ui.Invoke(() =>
            {
                var list = ((ConnectionView)App.RootFrame.Content).RendererList;
                // Picking the TV must return to the same folder page instance, and the tapped
                // picture must then reach the TV.
                list.SelectedItem = list.Items.Cast<PlayToLibrary.Interface.IDMR>().Single(d => d.DeviceUDN == PhoneApp.Tv);
            });
            PhoneApp.WaitFor(() => App.RootFrame.Content == page);
            WaitShown(_phone.Media.PathOf("Pictures/Camera Roll/a.jpg"));
        }

        [Fact]
        public void AFolderTileOpensTheSubFoldersPage()
        {
            var page = OpenCameraRoll();
            PhoneApp.Ui.Invoke(() => Tile(page, "Trip").PerformTap());
            PhoneApp.WaitFor(() => App.RootFrame.Content is PictureAlbumPage && App.RootFrame.Content != page);
            PhoneApp.Ui.Invoke(() => Assert.Equal(new[] { "c.gif" }, Names(((PictureAlbumPageViewModel)((PictureAlbumPage)App.RootFrame.Content).DataContext).Album.ChildItems)));
        }

        [Fact]
        public void ThePlayButtonRunsASlideshowThroughTheFolderAndPauseStopsIt()
        {
            var page = OpenCameraRoll();
            PhoneApp.Ui.Invoke(() =>
            {
                // Set before the slideshow starts, so it runs at the Fast interval.
                page.SpeedController.SpeedPicker.SelectedItem = "Fast";
                Tile(page, "a.jpg").PerformTap();
            });
            WaitShown(_phone.Media.PathOf("Pictures/Camera Roll/a.jpg"));
            // The slideshow starts from the picture shown, a.jpg, and the next one expected is
            // b.png.
            ClickBarButton(page, "play");

            // Fast is 3 s in the packaged settings.
            WaitShown(_phone.Media.PathOf("Pictures/Camera Roll/b.png"), 8);
            // The tile of the picture shown is marked.
            PhoneApp.WaitFor(() => Tile(page, "b.png").selectedMark.IsChecked == true && Tile(page, "a.jpg").selectedMark.IsChecked == false);

            ClickBarButton(page, "play/pause");
            // IsSlideShow is checked right after the click, without waiting.
            Assert.False(PhoneApp.Ui.Invoke(() => App.PlaytoContext.IsSlideShow));
            // The 4 s pause exceeds the 3 s Fast interval, so a running slideshow would have
            // advanced. The 0-second WaitShown then confirms b.png is still shown, in a single
            // comparison.
            System.Threading.Thread.Sleep(4000);
            WaitShown(_phone.Media.PathOf("Pictures/Camera Roll/b.png"), 0);
        }
    }
}
