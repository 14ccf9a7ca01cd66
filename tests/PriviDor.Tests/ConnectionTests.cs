using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PlayToLibrary.Interface;
using PlayToLibrary.Utils;
using PlayToRT;
using PriviDor.CustomControl;
using PriviDor.DataModel;
using PriviDor.View;
using Xunit;

namespace PriviDor.Tests
{
    /// <summary>
    /// Connecting through ConnectionView, and sharing local items through PlayToContext and
    /// PlayToConnection as App joins them, watched on the renderer stand-in.
    /// </summary>
    [Collection("app")]
    public class ConnectionTests
    {
        /// <summary>
        /// Protocol info for the TV when a test adds it back: JPEG, PNG, MP4 video and MPEG audio,
        /// so picture and clip shares can still play on it; the Box is re-added with MPEG audio
        /// only.
        /// </summary>
        const string TvInfo = "http-get:*:image/jpeg:*,http-get:*:image/png:*,http-get:*:video/mp4:*,http-get:*:audio/mpeg:*";
        readonly PhoneApp _phone;

        /// <summary>
        /// xunit passes the collection's shared PhoneApp fixture; the tests themselves reach the
        /// app through static members.
        /// </summary>
        public ConnectionTests(PhoneApp phone)
        {
            _phone = phone;
        }

        /// <summary>
        /// Casts to the concrete PlayToContext to reach Connected, CurrentDMR and Volume; the cast
        /// throws if App holds another implementation.
        /// </summary>
        static PlayToContext Context
        {
            get { return (PlayToContext)App.PlaytoContext; }
        }

        /// <summary>
        /// Runs f through PhoneApp.Ui.Invoke and returns its value, so controls and App state are
        /// read where the UI work runs.
        /// </summary>
        static T Ui<T>(Func<T> f)
        {
            return PhoneApp.Ui.Invoke(f);
        }

        static void Ui(Action a)
        {
            PhoneApp.Ui.Invoke(a);
        }

        /// <summary>
        /// Looks the name up in the name scope attached to root, which for a page or control loaded
        /// from XAML holds its x:Name elements; an element of another type makes the cast throw.
        /// </summary>
        static T Named<T>(object root, string name) where T : class
        {
            return (T)NameScope.GetNameScope(root).FindName(name);
        }

        /// <summary>The renderer as a second control point sees it.</summary>
        static UPnpClientRT Renderer(string udn)
        {
            // A fresh client per call, so the reading does not go through the app's own connection
            // object.
            var client = new UPnpClientRT();
            client.SetSelectedRenderer(udn);
            return client;
        }

        static DMRState StateOf(string udn)
        {
            // Only the transport state is returned; status is discarded.
            DMRState state;
            DMRStatus status;
            Renderer(udn).GetTransportInfo(out state, out status);
            return state;
        }

        static LandingPage Landing()
        {
            Ui(() => App.RootFrame.Navigate(new Uri("/View/LandingPage.xaml", UriKind.Relative)));
            PhoneApp.WaitFor(() => App.RootFrame.Content is LandingPage);
            return Ui(() =>
            {
                // As at the start, with nothing to go back to.
                while (App.RootFrame.RemoveBackEntry() != null)
                {
                }
                return (LandingPage)App.RootFrame.Content;
            });
        }

        static void Menu(PhoneApplicationPage page, string text)
        {
            // Single throws when no menu item, or more than one, has the text, so a renamed item
            // fails the test here.
            Ui(() => page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>().Single(i => i.Text == text).PerformClick());
        }

        static ConnectionView OpenConnectionView()
        {
            // Landing clears the back stack first, so when ConnectionView goes back after a
            // connection it lands on that landing page.
            Menu(Landing(), "connect");
            PhoneApp.WaitFor(() => App.RootFrame.Content is ConnectionView);
            return Ui(() => (ConnectionView)App.RootFrame.Content);
        }

        /// <summary>Picks the renderer on the page; the page goes back once it is connected.</summary>
        static void Select(ConnectionView page, string udn)
        {
            // The list is filled by discovery asynchronously, so this waits until the renderer is
            // listed before picking it.
            PhoneApp.WaitFor(() => Ui(() => Named<ListBox>(page, "RendererList").Items.Cast<IDMR>().Any(d => d.DeviceUDN == udn)));
            Ui(() =>
            {
                ListBox list = Named<ListBox>(page, "RendererList");
                // Setting SelectedItem stands in for a tap on the list entry.
                list.SelectedItem = list.Items.Cast<IDMR>().Single(d => d.DeviceUDN == udn);
            });
            // Done only when all three hold: the frame is back on LandingPage, the context is
            // connected, and its current renderer is udn.
            PhoneApp.WaitFor(() => App.RootFrame.Content is LandingPage && Context.Connected && Context.CurrentDMR.DeviceUDN == udn);
        }

        static void ConnectTv()
        {
            // Tests share one app, so a TV connection left by an earlier test is reused instead of
            // going through the list again.
            if (!Ui(() => Context.Connected && Context.CurrentDMR.DeviceUDN == PhoneApp.Tv))
            {
                Select(OpenConnectionView(), PhoneApp.Tv);
            }
        }

        /// <summary>Waits for the error popup, closes it with its first button, returns its title.</summary>
        static string ClosePopup()
        {
            // The popup opens asynchronously after the failure, so this waits for any open popup
            // first.
            PhoneApp.WaitFor(() => VisualTreeHelper.GetOpenPopups().Any());
            return Ui(() =>
            {
                // Single assumes exactly one popup is open; the cast fails if it is not an
                // ErrorPopup.
                var popup = (ErrorPopup)VisualTreeHelper.GetOpenPopups().Single().Child;
                Assert.True(Named<Button>(popup, "Button1").PerformTap());
                // The title is read after the tap, from the same popup object.
                return Named<TextBlock>(popup, "TextBlockTitle").Text;
            });
        }

        static string[] Ids(uint[] all, MediaType type, params string[] files)
        {
            // Maps each file name to the one id in all whose file name matches, in the order of
            // files, as strings like the context's queue; Single throws if a file is missing or
            // matched twice. Example: files a.jpg, b.png give ids[0] for a.jpg and ids[1] for
            // b.png.
            return Ui(() => files.Select(f => all.Single(i => App.ZmediaInstance.GetItemFileName(type, i) == f).ToString()).ToArray());
        }

        static string[] CameraRoll()
        {
            // The image cache is generated before albums are read; the first root album is taken
            // as the one holding a.jpg and b.png.
            uint album = Ui(() => { App.ZmediaInstance.GenerateImageCache(); return App.ZmediaInstance.GetRootAlbums()[0]; });
            return Ids(Ui(() => App.ZmediaInstance.GetItems(MediaType.PhotoAlbum, album, MediaType.Photo)), MediaType.Photo, "a.jpg", "b.png");
        }

        /// <summary>Shares ids[index] as the pages do and plays it; the result of Play.</summary>
        static bool Share(IList<string> ids, int index, Func<uint, MediaObject> item)
        {
            return Ui(() =>
            {
                // The list id "list" given here is what the recorded events are later checked
                // against.
                App.PlaytoContext.SetMediaItemContext(ids, index, item(uint.Parse(ids[index])).FormItemParameters(), "list", "name");
                return App.PlaytoContext.Play();
            });
        }

        static bool SharePicture(IList<string> ids, int index)
        {
            return Share(ids, index, id => new PictureObject(id, App.ZmediaInstance));
        }

        static string PlayingUri()
        {
            string uri;
            // Reads the TV's current media URI; tests match its end, "ID=" plus the item id.
            Renderer(PhoneApp.Tv).GetMediaInfo(out uri);
            return uri;
        }

        [Fact]
        public void TheConnectItemListsTheRenderersAndPickingOneConnectsItAndGoesBack()
        {
            ConnectionView page = OpenConnectionView();
            PhoneApp.WaitFor(() => Named<ListBox>(page, "RendererList").Items.Count == 2);
            Ui(() =>
            {
                // Sorted by name so the order of discovery does not matter.
                Assert.Equal(new[] { "Living Room TV", "Media Box" }, Named<ListBox>(page, "RendererList").Items.Cast<IDMR>().Select(d => d.Name).OrderBy(n => n));
                Assert.Equal("HomeNet", Named<TextBlock>(page, "WifiName").Text);
                // The progress bar shows while searching with Wi-Fi on; the Wi-Fi-off test checks
                // it collapsed.
                Assert.Equal(Visibility.Visible, Named<ProgressBar>(page, "SearchProgress").Visibility);

                // A renderer gone before the list caught up cannot be connected.
                ListBox list = Named<ListBox>(page, "RendererList");
                UPnpClientRT.RemoveRenderer(PhoneApp.Box);
                list.SelectedItem = list.Items.Cast<IDMR>().Single(d => d.DeviceUDN == PhoneApp.Box);
            });
            Assert.Equal("Can't connect", ClosePopup());
            // With the TV gone too, the list empties and EmptyListText shows.
            Ui(() => UPnpClientRT.RemoveRenderer(PhoneApp.Tv));
            PhoneApp.WaitFor(() => Named<TextBlock>(page, "EmptyListText").Visibility == Visibility.Visible);
            Ui(() =>
            {
                // Re-added with the same UDNs and names, so later tests and Select find them as
                // before.
                UPnpClientRT.AddRenderer(PhoneApp.Box, "Media Box", "http-get:*:audio/mpeg:*");
                UPnpClientRT.AddRenderer(PhoneApp.Tv, "Living Room TV", TvInfo);
            });
            PhoneApp.WaitFor(() => Named<ListBox>(page, "RendererList").Items.Count == 2 && Named<TextBlock>(page, "EmptyListText").Visibility == Visibility.Collapsed);
            // No further error popup came from the renderers coming back.
            Assert.False(Ui(() => ErrorPopup.IsVisible));

            Select(page, PhoneApp.Tv);
            // Besides the context, the renderer object itself reports connected.
            Ui(() => Assert.Equal(ConnectionStateType.connected, App.PlayToConnect.CurrentDMR.ConnectionState));
        }

        [Fact]
        public void WithTheWifiOffThePageSaysSoAndSearchesForNothing()
        {
            Ui(() => UPnpClientRT.SetWifi(false));
            Environment.SetEnvironmentVariable("PHONE_WIFI", null);
            try
            {
                // Wi-Fi lost while playing is told as a lost connection.
                if (Ui(() => ErrorPopup.IsVisible))
                {
                    Assert.Equal("Connection lost", ClosePopup());
                }
                ConnectionView page = OpenConnectionView();
                Ui(() =>
                {
                    Assert.Equal("Tap to connect to Wi-Fi", Named<TextBlock>(page, "WifiName").Text);
                    Assert.Equal(Visibility.Collapsed, Named<ProgressBar>(page, "SearchProgress").Visibility);
                    Assert.Empty(Named<ListBox>(page, "RendererList").Items);
                    // PerformTap returns true when the tap is handled; what it opens is not
                    // checked.
                    Assert.True(Named<TextBlock>(page, "WifiName").PerformTap());
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("PHONE_WIFI", "HomeNet");
                Ui(() => UPnpClientRT.SetWifi(true));
            }
            // After Wi-Fi returns, discovery must find both renderers again before later tests
            // run.
            PhoneApp.WaitFor(() => App.PlayToConnect.DMRList.Count == 2);
            Landing();
        }

        [Fact]
        public void PicturesPlayOnTheRendererAndStepAlongTheQueueBothWays()
        {
            ConnectTv();
            LandingPage page = Landing();
            // ids[0] is a.jpg and ids[1] is b.png, a two-item queue.
            string[] ids = CameraRoll();
            var events = new List<ContextEvent>();
            // Records every ContextEvent; removed in finally so later tests do not keep adding to
            // this list.
            ContextEventHandler record = (s, e) => events.Add(e);
            Ui(() => App.PlaytoContext.Ev_ContextEvent += record);
            try
            {
                Assert.True(SharePicture(ids, 0));
                // Counted as played when the TV is Playing and its media URI ends with the first
                // id.
                PhoneApp.WaitFor(() => StateOf(PhoneApp.Tv) == DMRState.Playing && PlayingUri().EndsWith("ID=" + ids[0]));
                // The renderer's Playing report reaches the context as Active.
                PhoneApp.WaitFor(() => App.PlaytoContext.IsPlaying, 15);
                // The PlayState event carries the shared index 0 and the list id given in Share.
                Ui(() => Assert.Contains(events, e => e.PropertyName == "PlayState" && e.Index == 0 && e.ListID == "list"));

                // The app bar's previous and next buttons, the queue wrapping round both ways.
                var buttons = Ui(() => page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().ToArray());
                // From index 0, buttons[2] plays ids[1]; pressed again on the last of two items it
                // wraps to ids[0], index 0.
                Ui(() => buttons[2].PerformClick());
                PhoneApp.WaitFor(() => PlayingUri().EndsWith("ID=" + ids[1]));
                Ui(() => buttons[2].PerformClick());
                PhoneApp.WaitFor(() => PlayingUri().EndsWith("ID=" + ids[0]) && App.PlaytoContext.SharingIndex == 0);
                // buttons[0] from index 0 wraps back to the last item, ids[1], index 1.
                Ui(() => buttons[0].PerformClick());
                // Stopped only after the renderer's report on this item is in: a report still on
                // its way would mark the stopped context as sharing again.
                PhoneApp.WaitFor(() => PlayingUri().EndsWith("ID=" + ids[1]) && App.PlaytoContext.SharingIndex == 1 && App.PlaytoContext.IsPlaying, 15);

                Menu(page, "stop sharing");
                // Stopping clears the renderer to NoMediaPresent and ends sharing in the context.
                PhoneApp.WaitFor(() => StateOf(PhoneApp.Tv) == DMRState.NoMediaPresent && !App.PlaytoContext.Sharing);
                // The last PlayState event carries index -1 once nothing is shared.
                Ui(() => Assert.Equal(-1, events.Last(e => e.PropertyName == "PlayState").Index));
            }
            finally
            {
                Ui(() => App.PlaytoContext.Ev_ContextEvent -= record);
            }
        }

        [Fact]
        public void AVideoIsPausedContinuedMovedAndTurnedFromTheAppBarAndOverlays()
        {
            ConnectTv();
            LandingPage page = Landing();
            // The video cache is generated before all video ids are read; clip.mp4 is the fixture
            // movie.
            string[] clip = Ids(Ui(() => { App.ZmediaInstance.GenerateVideoCache(); return App.ZmediaInstance.GetAllItems(MediaType.Video); }), MediaType.Video, "clip.mp4");
            Assert.True(Share(clip, 0, id => new VideoObject(id, App.ZmediaInstance)));
            // GetMediaCurrentTimePosition returns 0 on success; a position of at least 1 s shows
            // the clip is running, not only loaded.
            PhoneApp.WaitFor(() => StateOf(PhoneApp.Tv) == DMRState.Playing && Renderer(PhoneApp.Tv).GetMediaCurrentTimePosition(out int s) == 0 && s >= 1);

            // Play/pause is enabled once the renderer tells it can pause.
            var play = Ui(() => page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().ElementAt(1));
            PhoneApp.WaitFor(() => play.IsEnabled, 15);
            Ui(() => play.PerformClick());
            // Paused must show both on the renderer and in the context.
            PhoneApp.WaitFor(() => StateOf(PhoneApp.Tv) == DMRState.Paused && App.PlaytoContext.IsPlayStatePaused);
            // The clip's length (20 s) is read from its movie header and bounds the seek control.
            Menu(page, "seek");
            Ui(() =>
            {
                Slider seek = Named<Slider>(Named<SeekControl>(page, "SeekController"), "SeekSlider");
                Assert.Equal(20, seek.Maximum);
                // Moving the slider to 12 must move the TV to 12 s, read back below.
                seek.Value = 12;
            });
            PhoneApp.WaitFor(() => Renderer(PhoneApp.Tv).GetMediaCurrentTimePosition(out int s) == 0 && s == 12);
            // The tap on HitTestCanvas must be handled before the play button is used again.
            Ui(() => Assert.True(Named<Canvas>(page, "HitTestCanvas").PerformTap()));
            Ui(() => play.PerformClick());
            PhoneApp.WaitFor(() => StateOf(PhoneApp.Tv) == DMRState.Playing && App.PlaytoContext.IsPlaying);

            // A pause made on the TV's own remote is seen by the context.
            Renderer(PhoneApp.Tv).PauseMedia();
            PhoneApp.WaitFor(() => App.PlaytoContext.IsPlayStatePaused, 15);

            Menu(page, "volume");
            // Picks a value unlike the current one: 30 becomes 40, anything else becomes 30, so
            // the renderer's reading proves the change.
            int volume = Ui(() => Context.Volume == 30 ? 40 : 30);
            Ui(() => Named<Slider>(Named<VolumeControl>(page, "VolumeControl"), "VolumeSlider").Value = volume);
            // GetVolume returns 0 on success.
            PhoneApp.WaitFor(() => Renderer(PhoneApp.Tv).GetVolume(out int v) == 0 && v == volume);
            Ui(() => Assert.True(Named<Canvas>(page, "HitTestCanvas").PerformTap()));

            Menu(page, "stop sharing");
            PhoneApp.WaitFor(() => StateOf(PhoneApp.Tv) == DMRState.NoMediaPresent && !App.PlaytoContext.Sharing);
        }

        [Fact]
        public void ARendererThatGoesAwayShowsTheLostConnectionPopupWhichLeadsBackToTheList()
        {
            ConnectTv();
            Landing();
            // A picture share is running when the TV disappears.
            Assert.True(SharePicture(CameraRoll(), 0));
            Ui(() => UPnpClientRT.RemoveRenderer(PhoneApp.Tv));
            Assert.Equal("Connection lost", ClosePopup());
            // After the popup closes, the app is on ConnectionView with sharing stopped and no
            // connection.
            PhoneApp.WaitFor(() => App.RootFrame.Content is ConnectionView && !App.PlaytoContext.Sharing && !App.PlaytoContext.Connected);

            var page = Ui(() => (ConnectionView)App.RootFrame.Content);
            // Re-added with TvInfo so later tests can still share pictures and clips to it.
            Ui(() => UPnpClientRT.AddRenderer(PhoneApp.Tv, "Living Room TV", TvInfo));
            PhoneApp.WaitFor(() => Named<ListBox>(page, "RendererList").Items.Count == 2);
            // Reconnects, leaving the TV connected for the next test.
            Select(page, PhoneApp.Tv);
        }

        [Fact]
        public void AnItemTheRendererCannotTakeShowsTheNotSupportedPopup()
        {
            ConnectTv();
            Landing();
            // The library knows no DLNA profile for WAV.
            uint album = Ui(() =>
            {
                App.ZmediaInstance.GenerateAudioCache();
                // Single throws unless exactly one music album is named "First"; that album holds
                // 01.wav.
                return App.ZmediaInstance.GetAllItems(MediaType.MusicAlbum).Single(a => App.ZmediaInstance.GetItemName(MediaType.MusicAlbum, a) == "First");
            });
            string[] wav = Ids(Ui(() => App.ZmediaInstance.GetItems(MediaType.MusicAlbum, album, MediaType.Song)), MediaType.Song, "01.wav");
            // Play returns false for the WAV, the "Not supported" popup follows, and nothing stays
            // shared.
            Assert.False(Share(wav, 0, id => new SongObject(id, App.ZmediaInstance)));
            Assert.Equal("Not supported", ClosePopup());
            Assert.False(Ui(() => App.PlaytoContext.Sharing));
        }
    }
}
