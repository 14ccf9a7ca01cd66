/*
 * Drives the app's music pages through the shared app fixture and checks what reaches the TV
 * renderer. Each test reads or changes UI state only inside PhoneApp.Ui.Invoke and waits with
 * PhoneApp.WaitFor, because pages and lists fill in after navigation. ConnectTv connects to the TV
 * and subscribes OnConnectionEvent, which fills _notSupported; RefusedAndPopupClosed then polls
 * that queue and dismisses the error popup. RendererUri asks the renderer which URI it was given,
 * and the tests compare its ending or its fetched bytes with the song chosen. Dispose unsubscribes
 * the handler and walks the frame back to the first page.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Microsoft.Phone.Shell;
using PlayToLibrary.Interface;
using PlayToRT;
using PriviDor.CustomControl;
using PriviDor.DataModel;
using PriviDor.Utils;
using PriviDor.View;
using Xunit;

namespace PriviDor.Tests
{
    /// <summary>
    /// The music pages on MediaFolder's music: Alpha/First (01.wav, 02.mp3), Beta/Second (03.wma),
    /// Gamma without songs, the playlist Mix. Of these only an MP3 is both in the library's DLNA
    /// tables and on the TV's list, so 02.mp3 is the song that plays; a WAV is refused.
    /// </summary>
    [Collection("app")]
    public class MusicTests : IDisposable
    {
        /// <summary>
        /// Shared fixture, injected by xUnit through the "app" collection; used here for its media
        /// folder paths.
        /// </summary>
        readonly PhoneApp _phone;
        /// <summary>
        /// Renderer events reporting unsupported media. A concurrent queue lets the handler enqueue
        /// while WaitFor's condition reads it on the UI thread, with no lock.
        /// </summary>
        readonly ConcurrentQueue<DMREvent> _notSupported = new ConcurrentQueue<DMREvent>();

        public MusicTests(PhoneApp phone)
        {
            _phone = phone;
        }

        /// <summary>Back to the page the app started on, as the other tests expect.</summary>
        public void Dispose()
        {
            // Unsubscribing first keeps events raised during a later test out of this instance's
            // queue.
            App.PlayToConnect.ConnectionEventHandler -= OnConnectionEvent;
            // CanGoBack and GoBack run on the UI thread. WaitForIdle lets each navigation finish
            // before the stack is checked again, so the loop stops at the first page.
            while (PhoneApp.Ui.Invoke(() => App.RootFrame.CanGoBack))
            {
                PhoneApp.Ui.Invoke(() => App.RootFrame.GoBack());
                PhoneApp.Ui.WaitForIdle();
            }
        }

        static T Page<T>() where T : class
        {
            // Gives null when the current page is not a T.
            return PhoneApp.Ui.Invoke(() => App.RootFrame.Content as T);
        }

        static MusicHubPage OpenHub()
        {
            // The hub fills its three lists after navigation. Waiting until all of them have items
            // keeps tests from reading empty ItemsSource collections.
            PhoneApp.Ui.Invoke(() => App.RootFrame.Navigate(new Uri("/View/MusicHubPage.xaml", UriKind.Relative)));
            PhoneApp.WaitFor(() => App.RootFrame.Content is MusicHubPage page && page.SongSelector.ItemsSource.Count > 0
                && page.artistList.ItemsSource.Count > 0 && page.albumList.ItemsSource.Count > 0);
            return Page<MusicHubPage>();
        }

        static MusicAlbumPage OpenAlbumFirst(MusicHubPage hub, bool glyph = false)
        {
            PhoneApp.Ui.Invoke(() =>
            {
                // Single fails the test if no album, or more than one, is named First.
                SongAlbumObject first = hub.albumList.ItemsSource.Cast<AlphaKeyGroup<SongAlbumObject>>().SelectMany(g => g).Single(a => a.Name == "First");
                // With glyph, the album item template is built off-screen with the album as its
                // DataContext, and its AlbumPlay element is tapped. PerformTap must return true.
                if (glyph)
                {
                    var item = (FrameworkElement)hub.albumList.ItemTemplate.LoadContent();
                    item.DataContext = first;
                    Assert.True(((UIElement)NameScope.GetNameScope(item).FindName("AlbumPlay")).PerformTap());
                }
                // Both paths rely on this selection to navigate to the album page that the wait
                // below expects.
                hub.albumList.SelectedItem = first;
            });
            PhoneApp.WaitFor(() => App.RootFrame.Content is MusicAlbumPage);
            return Page<MusicAlbumPage>();
        }

        /// <summary>Connected to the TV; the library's not-supported reports are recorded.</summary>
        void ConnectTv()
        {
            // The TV must appear in the discovered renderer list before ConnectToDMR is tried.
            PhoneApp.WaitFor(() => App.PlayToConnect.DMRList.Any(d => d.DeviceUDN == PhoneApp.Tv));
            PhoneApp.Ui.Invoke(() =>
            {
                // Connects only when not already connected to the TV, so a connection left by an
                // earlier test is reused.
                if (!App.PlaytoContext.Connected || App.PlayToConnect.CurrentDMR.DeviceUDN != PhoneApp.Tv)
                {
                    Assert.True(App.PlayToConnect.ConnectToDMR(PhoneApp.Tv));
                }
            });
            PhoneApp.WaitFor(() => App.PlaytoContext.Connected);
            // Subscribed only after the connection is up, so not-supported events raised before
            // this point are not recorded.
            App.PlayToConnect.ConnectionEventHandler += OnConnectionEvent;
        }

        void OnConnectionEvent(object sender, PropertyChangedEventArgs e)
        {
            // Only not-supported notifications are kept. The sender is the DMREvent, whose Data is
            // later compared with the refused song's ID as text.
            if (e.PropertyName == DMREvent.mediaNotSupportedProperty)
            {
                _notSupported.Enqueue((DMREvent)sender);
            }
        }

        /// <summary>Waits for the library to refuse the song, then closes the app's popup.</summary>
        void RefusedAndPopupClosed(uint songId)
        {
            // Waits up to 20 s for a report whose Data equals the ID's decimal text; for example,
            // ID 7 must match "7".
            PhoneApp.WaitFor(() => _notSupported.Any(e => (string)e.Data == songId.ToString()), 20);
            PhoneApp.WaitFor(() => VisualTreeHelper.GetOpenPopups().Any());
            PhoneApp.Ui.Invoke(() =>
            {
                // Single requires exactly one open popup. Its child must be the app's ErrorPopup
                // titled "Not supported".
                var popup = (ErrorPopup)VisualTreeHelper.GetOpenPopups().Single().Child;
                Assert.Equal("Not supported", popup.TextBlockTitle.Text);
                popup.Button1.PerformTap();
            });
            // Also waits on ErrorPopup.IsVisible, so the next test does not find the popup still
            // flagged as shown.
            PhoneApp.WaitFor(() => !VisualTreeHelper.GetOpenPopups().Any() && !ErrorPopup.IsVisible);
        }

        static string RendererUri()
        {
            // A fresh UPnP client with the TV selected reports the media URI the renderer
            // currently holds. Callers treat null as nothing sent yet.
            var tv = new UPnpClientRT();
            tv.SetSelectedRenderer(PhoneApp.Tv);
            string uri;
            tv.GetMediaInfo(out uri);
            return uri;
        }

        /// <summary>MPEG-1 Layer III frames, 32 kbit/s, 32 kHz, mono: 144 bytes for 36 ms each.</summary>
        static byte[] Mp3(int frames)
        {
            // Each frame is its 4-byte header followed by zero bytes up to 144. For 28 frames that
            // is 4032 bytes, and 28 × 36 ms is about 1 s of audio.
            var bytes = new byte[144 * frames];
            for (int i = 0; i < frames; i++)
            {
                new byte[] { 0xFF, 0xFB, 0x18, 0xC0 }.CopyTo(bytes, 144 * i);
            }
            return bytes;
        }

        [Fact]
        public void MusicHub_GroupsByFirstLetter_LeavingOutTheArtistWithoutSongs()
        {
            MusicHubPage hub = OpenHub();
            PhoneApp.Ui.Invoke(() =>
            {
                // Gamma has no songs, so it gets no artist entry. The song names begin with
                // digits, so all three songs fall in the "#" group.
                Assert.Equal(4, hub.MusicPivot.Items.Count);
                Assert.Equal(new[] { "A:Alpha", "B:Beta" }, hub.artistList.ItemsSource.Cast<AlphaKeyGroup<ArtistObject>>().SelectMany(g => g.Select(a => g.Key + ":" + a.Name)));
                Assert.Equal(new[] { "F:First", "S:Second" }, hub.albumList.ItemsSource.Cast<AlphaKeyGroup<SongAlbumObject>>().SelectMany(g => g.Select(a => g.Key + ":" + a.Name)));
                Assert.Equal(new[] { "#:01", "#:02", "#:03" }, hub.SongSelector.ItemsSource.Cast<AlphaKeyGroup<SongObject>>().SelectMany(g => g.Select(a => g.Key + ":" + a.Name)));
            });
        }

        [Fact]
        public async Task AlbumSong_IsSentAndWhenItEndsTheAlbumsNextSongFollows()
        {
            // The library's 02.mp3 is swapped for a generated one-second MP3 so that it ends
            // quickly. The finally block writes the original bytes back.
            string mp3 = _phone.Media.PathOf("Music/Alpha/First/02.mp3");
            byte[] before = File.ReadAllBytes(mp3);
            File.WriteAllBytes(mp3, Mp3(28));
            try
            {
                ConnectTv();
                MusicAlbumPage album = OpenAlbumFirst(OpenHub());
                // IDs are read in list order, so ids[1] is 02, the song selected next, and ids[0]
                // is 01.
                uint[] ids = PhoneApp.Ui.Invoke(() => album.songList.ItemsSource.Cast<SongObject>().Select(s => s.ID).ToArray());
                PhoneApp.Ui.Invoke(() => album.songList.SelectedItem = album.songList.ItemsSource[1]);

                // The URI must end in "ID=" plus the selected song's ID; for example, ID 42 gives
                // a URI ending "ID=42". RendererUri is queried twice per poll.
                PhoneApp.WaitFor(() => App.PlaytoContext.IsPlaying && RendererUri() != null && RendererUri().EndsWith("ID=" + ids[1]));
                // The bytes the TV would fetch must equal the generated file on disk.
                Assert.Equal(File.ReadAllBytes(mp3), await new HttpClient().GetByteArrayAsync(RendererUri()));

                // 02 lasts 1 s; then the album goes on with its next song, 01 (the list wraps),
                // which the library refuses, being a WAV.
                RefusedAndPopupClosed(ids[0]);
            }
            finally
            {
                // Restores the original file even when a wait or an assertion failed.
                File.WriteAllBytes(mp3, before);
            }
        }

        [Fact]
        public void AlbumPlayGlyph_OpensTheAlbumAndSendsItsFirstSong()
        {
            ConnectTv();
            MusicAlbumPage album = OpenAlbumFirst(OpenHub(), true);
            // The glyph sends the album's first song, 01, which is a WAV, so the expected outcome
            // is the library's refusal of that ID.
            RefusedAndPopupClosed(PhoneApp.Ui.Invoke(() => ((SongObject)album.songList.ItemsSource[0]).ID));
            // AlbumAutoPlay must be false once the refused song's popup is closed.
            Assert.False(App.PlaytoContext.AlbumAutoPlay);
        }

        [Fact]
        public void Shuffle_PicksWithinTheList()
        {
            ConnectTv();
            MusicAlbumPage album = OpenAlbumFirst(OpenHub());
            PhoneApp.Ui.Invoke(() => album.songList.SelectedItem = album.songList.ItemsSource[1]);
            PhoneApp.WaitFor(() => App.PlaytoContext.IsPlaying);
            // Keeps the queue instance set up by the album selection. The loop compares against it
            // by reference to see that shuffle keeps the same list.
            IList<string> list = PhoneApp.Ui.Invoke(() => App.PlaytoContext.SharingIDQueue);
            // Looks a command up by its text among both the bar's buttons and its menu items.
            Func<string, ApplicationBarMenuItem> item = text => PhoneApp.Ui.Invoke(() =>
                album.ApplicationBar.Buttons.Cast<ApplicationBarMenuItem>().Concat(album.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>()).Single(i => i.Text == text));
            PhoneApp.Ui.Invoke(() => item("shuffle on").PerformClick());
            try
            {
                // Six shuffled "next" presses. Each must keep the same queue, land on an index
                // inside it, and make the renderer get that song's ID.
                for (int i = 0; i < 6; i++)
                {
                    PhoneApp.Ui.Invoke(() => item("next").PerformClick());
                    // Reads the shuffle flag, the queue identity and the index in one UI call. -1
                    // stands for shuffle off or the queue replaced, and it fails the InRange
                    // check.
                    int index = PhoneApp.Ui.Invoke(() => App.PlaytoContext.Shuffle && App.PlaytoContext.SharingIDQueue == list ? App.PlaytoContext.SharingIndex : -1);
                    Assert.InRange(index, 0, list.Count - 1);
                    PhoneApp.WaitFor(() => App.PlaytoContext.IsPlaying && RendererUri() != null && RendererUri().EndsWith("ID=" + list[index]));
                }

                // A one-song list: next and previous play that song again.
                var song = PhoneApp.Ui.Invoke(() => (SongObject)album.songList.ItemsSource[1]);
                // Replaces the queue with a single ID at index 0, so both "next" and "previous"
                // can only land on index 0 again.
                PhoneApp.Ui.Invoke(() => App.PlaytoContext.SetMediaItemContext(new List<string> { song.ID.ToString() }, 0, song.FormItemParameters(), "one", "one"));
                foreach (string text in new[] { "next", "previous" })
                {
                    PhoneApp.Ui.Invoke(() => item(text).PerformClick());
                    Assert.Equal(0, PhoneApp.Ui.Invoke(() => App.PlaytoContext.SharingIndex));
                    PhoneApp.WaitFor(() => App.PlaytoContext.IsPlaying && RendererUri() != null && RendererUri().EndsWith("ID=" + song.ID));
                }
            }
            finally
            {
                // Shuffle is turned off and playback stopped so that later tests start from an
                // idle, unshuffled context.
                PhoneApp.Ui.Invoke(() =>
                {
                    App.PlaytoContext.Shuffle = false;
                    App.PlaytoContext.Stop();
                });
            }
        }
    }
}
