/*
 * Runs the app's OneDrive pages against a temporary folder named by PHONE_ONEDRIVE and a local
 * SntpServer, checking listing, download, slideshow, cloud sharing and the sign-in refusal popups.
 * The constructor fills the folder from the phone's media and sets the variable. Each test calls
 * Start on the UI thread to rebuild the context with OneDrive on, and Dispose stops sharing, walks
 * the frame back, turns the settings off and deletes the folder. Pages are reached through Open,
 * which waits for a new SkyDrivePage with a filled list. Shown reads back over UPnP what the TV is
 * playing. Download results arrive from the DownloadDone event and are kept under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Shell;
using PlayToRT;
using PriviDor.CustomControl;
using PriviDor.DataModel;
using PriviDor.Utils;
using PriviDor.View;
using PriviDor.ViewModel;
using TimeServer;
using Xunit;

namespace PriviDor.Tests
{
    /// <summary>
    /// OneDrive on a folder this test writes, with the time server stand-in: the SkyDrive page's
    /// listing, sharing a OneDrive item on the Living Room TV, and the sign-in refusals.
    /// </summary>
    [Collection("app")]
    public class OneDriveTests : IDisposable
    {
        readonly string _drive = Path.Combine(Path.GetTempPath(), "privi-drive-" + Guid.NewGuid().ToString("N"));
        readonly SntpServer _time = new SntpServer();
        /// <summary>
        /// Filled on the UI thread by DownloadDone and read on the test thread, so both sides lock
        /// it.
        /// </summary>
        readonly List<DownloadStatus> _downloads = new List<DownloadStatus>();

        public OneDriveTests(PhoneApp phone)
        {
            Write("Holiday/sea.jpg", File.ReadAllBytes(phone.Media.PathOf("Pictures/Camera Roll/a.jpg")));
            Write("Holiday/Beach/one.png", File.ReadAllBytes(phone.Media.PathOf("Pictures/Camera Roll/b.png")));
            Write("Holiday/Beach/two.png", File.ReadAllBytes(phone.Media.PathOf("Pictures/loose.png")));
            Write("cover.jpg", new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // Only cover.jpg, song.mp3 and the Holiday folder are expected at the root, so the
            // video and text files check that other kinds are left out of the listing.
            Write("song.mp3", new byte[10]);
            Write("clip.mp4", new byte[10]);
            Write("notes.txt", new byte[10]);
            // Set only after the whole folder has been written.
            Environment.SetEnvironmentVariable("PHONE_ONEDRIVE", _drive);
        }

        void Write(string relative, byte[] bytes)
        {
            // Creates nested folders such as Holiday/Beach before the file is written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_drive, relative)));
            File.WriteAllBytes(Path.Combine(_drive, relative), bytes);
        }

        /// <summary>OneDrive switched on as App does at start, asking this time server.</summary>
        void Start(string ntpServer = null)
        {
            PhoneApp.Ui.Invoke(() =>
            {
                // Without an address, the local SntpServer's port is used; the refusal case passes
                // an address that never answers.
                IsolatedStorageSettings.ApplicationSettings["ntpServer"] = ntpServer ?? "127.0.0.1:" + _time.Port;
                // Deinitialize comes first, so the context starts again from the changed OneDrive
                // and Music settings.
                App.PlaytoContext.Deinitialize();
                App.PlayToConnect.OneDrive = true;
                App.PlayToConnect.Music = true;
                App.Skydrive = new SkyDrive();
                App.PlaytoContext.Initialize(App.PlayToConnect);
                App.Skydrive.DownloadDone += (s, r) => { lock (_downloads) _downloads.Add(r.Status); };
            });
        }

        /// <summary>Sharing stopped, the start page shown, OneDrive and its settings off again.</summary>
        public void Dispose()
        {
            PhoneApp.Ui.Invoke(() =>
            {
                if (App.PlaytoContext.Sharing)
                {
                    App.PlaytoContext.Stop();
                }
            });
            // Each GoBack is followed by WaitForIdle, so the next CanGoBack sees the finished
            // navigation.
            while (PhoneApp.Ui.Invoke(() => App.RootFrame.CanGoBack))
            {
                PhoneApp.Ui.Invoke(() => App.RootFrame.GoBack());
                PhoneApp.Ui.WaitForIdle();
            }
            PhoneApp.Ui.Invoke(() =>
            {
                App.PlaytoContext.Deinitialize();
                if (App.Skydrive != null)
                {
                    App.Skydrive.Dispose();
                    App.Skydrive = null;
                }
                App.PlayToConnect.Cloud = false;
                App.PlayToConnect.Music = false;
                App.PlayToConnect.OneDrive = false;
                // Initialize runs again with every option off, leaving the context initialized for
                // the next test.
                App.PlaytoContext.Initialize(App.PlayToConnect);
                IsolatedStorageSettings.ApplicationSettings.Remove("ntpServer");
            });
            Environment.SetEnvironmentVariable("PHONE_ONEDRIVE", null);
            _time.Dispose();
            // Recursive, since Write created nested folders.
            Directory.Delete(_drive, true);
        }

        static SkyDrivePage Open(Action navigate)
        {
            // Remembered so the wait does not end on the page already showing, as happens when a
            // folder is chosen from one SkyDrivePage and opens another.
            object before = PhoneApp.Ui.Invoke(() => App.RootFrame.Content);
            PhoneApp.Ui.Invoke(navigate);
            // Also waits for ItemsSource, which stays null until the listing arrives, as the
            // refusal test checks.
            PhoneApp.WaitFor(() => App.RootFrame.Content is SkyDrivePage && App.RootFrame.Content != before
                && ((SkyDrivePage)App.RootFrame.Content).OneDriveList.ItemsSource != null);
            return PhoneApp.Ui.Invoke(() => (SkyDrivePage)App.RootFrame.Content);
        }

        static SkyDrivePage OpenRoot()
        {
            // Waits for SkyDrive to report an internet connection before navigating, so the
            // listing can load.
            PhoneApp.WaitFor(() => App.Skydrive.InternetConnection);
            return Open(() => App.RootFrame.Navigate(new Uri("/View/SkyDrivePage.xaml", UriKind.Relative)));
        }

        static SkyDrivePage Select(SkyDrivePage page, string name)
        {
            // Choosing a folder makes the page navigate to a new SkyDrivePage, which Open then
            // waits for.
            return Open(() => page.OneDriveList.SelectedItem = Item(page, name));
        }

        static SkyDriveObjectModel Item(SkyDrivePage page, string name)
        {
            return page.OneDriveList.ItemsSource.Cast<SkyDriveObjectModel>().Single(i => i.Name == name);
        }

        static string[] Names(SkyDrivePage page)
        {
            return PhoneApp.Ui.Invoke(() => page.OneDriveList.ItemsSource.Cast<SkyDriveObjectModel>().Select(i => i.Name).ToArray());
        }

        static void ConnectTv()
        {
            PhoneApp.WaitFor(() => App.PlayToConnect.DMRList.Any(d => d.DeviceUDN == PhoneApp.Tv));
            PhoneApp.Ui.Invoke(() =>
            {
                // Connects only when nothing is connected or a different renderer is, so repeated
                // calls keep the current session.
                if (!App.PlaytoContext.Connected || App.PlayToConnect.CurrentDMR.DeviceUDN != PhoneApp.Tv)
                {
                    App.PlayToConnect.ConnectToDMR(PhoneApp.Tv);
                }
            });
            PhoneApp.WaitFor(() => App.PlaytoContext.Connected);
        }

        /// <summary>The URI the TV was given, once it plays, and what fetching it gives.</summary>
        static byte[] Shown(out string uri)
        {
            var tv = new UPnpClientRT();
            tv.SetSelectedRenderer(PhoneApp.Tv);
            DMRState state;
            DMRStatus status;
            tv.GetTransportInfo(out state, out status);
            tv.GetMediaInfo(out uri);
            using (var http = new HttpClient())
            {
                // Any state other than Playing, or an empty URI, gives an empty array, so WaitFor
                // keeps polling until the TV plays something.
                return state != DMRState.Playing || string.IsNullOrEmpty(uri) ? new byte[0] : http.GetByteArrayAsync(uri).Result;
            }
        }

        [Fact]
        public void TheRootListsFoldersPicturesAndSongsAndASubFolderOpens()
        {
            Start();
            SkyDrivePage root = OpenRoot();
            // notes.txt and clip.mp4 sit at the root but must not be listed.
            Assert.Equal(new[] { "cover.jpg", "Holiday", "song.mp3" }, Names(root));
            var vm = PhoneApp.Ui.Invoke(() => (SkyDriveAlbumPageViewModel)root.DataContext);
            // The media queue holds the files but not the folder, and its ids match MediaIdQ one
            // to one.
            Assert.Equal(new[] { "cover.jpg", "song.mp3" }, vm.MediaQ.Q.Select(m => m.Name));
            Assert.Equal(vm.MediaQ.Q.Select(m => m.ID_S), vm.MediaIdQ);
            Assert.All(vm.MediaIdQ, id => Assert.Contains(App.Skydrive.RootId, id));

            SkyDrivePage holiday = Select(root, "Holiday");
            Assert.Equal(new[] { "Beach", "sea.jpg" }, Names(holiday));
            Assert.Equal("Holiday", PhoneApp.Ui.Invoke(() => holiday.FolderName.Text));
            // The folder name travels to the new page in its query string.
            Assert.Contains("Name=Holiday", PhoneApp.Ui.Invoke(() => App.RootFrame.CurrentSource.OriginalString));
        }

        [Fact]
        public void APictureIsDownloadedIntoTheLocalFolderAndTheTvShowsTheDownloadedFile()
        {
            Start();
            ConnectTv();
            SkyDrivePage holiday = Select(OpenRoot(), "Holiday");
            string id = PhoneApp.Ui.Invoke(() => Item(holiday, "sea.jpg").ID_S);
            // The downloaded copy is expected under PHONE_LOCAL, named by the item id plus the
            // file extension.
            string local = Path.Combine(Environment.GetEnvironmentVariable("PHONE_LOCAL"), id + ".jpg");
            PhoneApp.Ui.Invoke(() => holiday.OneDriveList.SelectedItem = Item(holiday, "sea.jpg"));

            PhoneApp.WaitFor(() => { lock (_downloads) return _downloads.Contains(DownloadStatus.OK); });
            // Exactly one PENDING and then one OK, so a single download was started.
            Assert.Equal(new[] { DownloadStatus.PENDING, DownloadStatus.OK }, _downloads);
            Assert.Equal(File.ReadAllBytes(Path.Combine(_drive, "Holiday/sea.jpg")), File.ReadAllBytes(local));
            string uri = null;
            PhoneApp.WaitFor(() => Shown(out uri).SequenceEqual(File.ReadAllBytes(local)));
            // The TV was given a URI other than the item's DownloadUri, while the bytes match the
            // local copy, so it plays the downloaded file.
            Assert.NotEqual(PhoneApp.Ui.Invoke(() => ((SkyDriveMediaObject)Item(holiday, "sea.jpg")).DownloadUri), uri);
            Assert.Equal("sea.jpg", PhoneApp.Ui.Invoke(() => ((PlayToContext)App.PlaytoContext).ItemName));
            PhoneApp.WaitFor(() => !((SkyDriveAlbumPageViewModel)holiday.DataContext).Overlay);
        }

        [Fact]
        public void ADownloadThatFailsIsReportedAndTheNextRequestDownloadsItAgain()
        {
            Start();
            SkyDrivePage holiday = Select(OpenRoot(), "Holiday");
            var sea = (SkyDriveMediaObject)PhoneApp.Ui.Invoke(() => Item(holiday, "sea.jpg"));
            string file = Path.Combine(_drive, "Holiday/sea.jpg");
            byte[] bytes = File.ReadAllBytes(file);
            // Removing both the source and any earlier local copy makes the next request a real
            // download, and it fails.
            File.Delete(file);
            File.Delete(Path.Combine(Environment.GetEnvironmentVariable("PHONE_LOCAL"), sea.ID_S + ".jpg"));
            PhoneApp.Ui.Invoke(() => App.Skydrive.DownloadAsync(sea, false));
            PhoneApp.WaitFor(() => { lock (_downloads) return _downloads.Contains(DownloadStatus.FAILED); });
            PhoneApp.WaitFor(() => VisualTreeHelper.GetOpenPopups().Any());
            // Button1 closes the error popup.
            PhoneApp.Ui.Invoke(() => ((Button)((ErrorPopup)VisualTreeHelper.GetOpenPopups().Single().Child).FindName("Button1")).PerformTap());
            PhoneApp.WaitFor(() => !VisualTreeHelper.GetOpenPopups().Any());

            // With the source restored, the second request must download again and report OK
            // rather than keep the failure.
            File.WriteAllBytes(file, bytes);
            PhoneApp.Ui.Invoke(() => App.Skydrive.DownloadAsync(sea, false));
            PhoneApp.WaitFor(() => { lock (_downloads) return _downloads.Contains(DownloadStatus.OK); });
        }

        [Fact]
        public void ASlideshowOfDownloadedPngPicturesGoesFromOneToTheNext()
        {
            Start();
            ConnectTv();
            SkyDrivePage beach = Select(Select(OpenRoot(), "Holiday"), "Beach");
            PhoneApp.Ui.Invoke(() => beach.OneDriveList.SelectedItem = Item(beach, "one.png"));
            string uri = null;
            PhoneApp.WaitFor(() => Shown(out uri).Length > 0 && uri.EndsWith("one.png"));
            // The slideshow starts from the app bar button whose text is play.
            PhoneApp.Ui.Invoke(() => beach.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Single(b => b.Text == "play").PerformClick());

            // Seeing two.png and then one.png again shows the slideshow moving on and returning to
            // the start of the two-picture folder.
            PhoneApp.WaitFor(() => Shown(out uri).Length > 0 && uri.EndsWith("two.png"));
            PhoneApp.WaitFor(() => Shown(out uri).Length > 0 && uri.EndsWith("one.png"));
        }

        [Fact]
        public void WithTheCloudSettingAPictureIsSharedByItsDownloadAddressWithoutADownload()
        {
            Start();
            ConnectTv();
            // Cloud is turned on before the page is opened.
            PhoneApp.Ui.Invoke(() => App.PlayToConnect.Cloud = true);
            SkyDrivePage root = OpenRoot();
            var cover = (SkyDriveMediaObject)PhoneApp.Ui.Invoke(() => Item(root, "cover.jpg"));
            PhoneApp.Ui.Invoke(() => root.OneDriveList.SelectedItem = cover);

            string uri = null;
            PhoneApp.WaitFor(() => Shown(out uri).SequenceEqual(File.ReadAllBytes(Path.Combine(_drive, "cover.jpg"))));
            // With Cloud on, the TV gets DownloadUri itself, no download event fires and no local
            // file is written.
            Assert.Equal(cover.DownloadUri, uri);
            Assert.Empty(_downloads);
            Assert.False(File.Exists(Path.Combine(Environment.GetEnvironmentVariable("PHONE_LOCAL"), cover.ID_S + ".jpg")));
        }

        [Theory]
        [InlineData(30, "NLPlayToSkydriveCorrectTimeText")]
        [InlineData(null, "NLPlayToSkydriveNoConnectionText")]
        public void SignInIsRefusedWithAPopupAndClosingItLeavesThePage(int? skewDays, string text)
        {
            if (skewDays.HasValue)
            {
                // Moves the time server's clock 30 days off before Start, and this case expects
                // the correct-time message.
                _time.Skew = TimeSpan.FromDays(skewDays.Value);
                Start();
                PhoneApp.WaitFor(() => App.Skydrive.InternetConnection);
            }
            else
            {
                // Nothing listens on port 1: the time server does not answer.
                Start("127.0.0.1:1");
                // Waits a fixed time rather than for InternetConnection, which the other case
                // waits on.
                System.Threading.Thread.Sleep(1500);
            }
            PhoneApp.Ui.Invoke(() => App.RootFrame.Navigate(new Uri("/View/SkyDrivePage.xaml", UriKind.Relative)));
            PhoneApp.WaitFor(() => VisualTreeHelper.GetOpenPopups().Any());
            PhoneApp.Ui.Invoke(() =>
            {
                var popup = (ErrorPopup)VisualTreeHelper.GetOpenPopups().Single().Child;
                Assert.Equal(Resources.AppResources.ResourceManager.GetString(text), ((TextBlock)popup.FindName("TextBlockNotes")).Text);
                // The listing has not loaded behind the popup.
                Assert.Null(((SkyDrivePage)App.RootFrame.Content).OneDriveList.ItemsSource);
                ((Button)popup.FindName("Button1")).PerformTap();
            });
            // Tapping Button1 must both close the popup and leave SkyDrivePage.
            PhoneApp.WaitFor(() => !VisualTreeHelper.GetOpenPopups().Any() && !(App.RootFrame.Content is SkyDrivePage));
        }
    }
}
