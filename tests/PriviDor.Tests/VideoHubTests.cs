/*
 * UI tests drive the running phone app through the shared "app" collection fixture, reaching its
 * pages and Play To state through the static App members on the UI dispatcher. Each test opens the
 * video hub, waits for the list to fill and connects the TV renderer, and selecting a list item
 * starts sharing that video. A separate UPnP client pointed at the same TV watches the renderer's
 * own transport state, so every check confirms that the renderer and the app agree. Each test ends
 * by stopping playback and going back, so the next test does not start on the hub with a share
 * still running.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Shell;
using PlayToRT;
using PriviDor.DataModel;
using PriviDor.View;
using PriviDor.ViewModel;
using Xunit;

namespace PriviDor.Tests
{
    [Collection("app")]
    public class VideoHubTests
    {
        /// <summary>
        /// Collection fixture shared by the tests, used here to find the source media files on
        /// disk.
        /// </summary>
        readonly PhoneApp _phone;

        public VideoHubTests(PhoneApp phone)
        {
            _phone = phone;
        }

        /// <summary>
        /// Looks the list up by its XAML name in the page's name scope, since the tests have no
        /// field to reach it by.
        /// </summary>
        static ListBox List(VideoHubPage page)
        {
            return (ListBox)NameScope.GetNameScope(page).FindName("VideoItemList");
        }

        /// <summary>
        /// Asks the renderer itself over UPnP rather than the app's PlaytoContext; the status value
        /// is discarded.
        /// </summary>
        static DMRState State(UPnpClientRT tv)
        {
            DMRState state;
            DMRStatus status;
            tv.GetTransportInfo(out state, out status);
            return state;
        }

        /// <summary>Connects the TV unless it is the connected renderer already (a reconnect would report it lost).</summary>
        static void ConnectTv()
        {
            // Used both as the check inside the UI call and as the condition waited on afterwards.
            Func<bool> onTv = () => App.PlaytoContext.Connected && App.PlaytoContext.CurrentDMR.DeviceUDN == PhoneApp.Tv;
            // Connects only after discovery has put the TV into DMRList.
            PhoneApp.WaitFor(() => App.PlayToConnect.DMRList.Any(d => d.DeviceUDN == PhoneApp.Tv));
            PhoneApp.Ui.Invoke(() =>
            {
                if (!onTv())
                {
                    // A connection to some other renderer is flagged as a user disconnect before
                    // the switch.
                    if (App.PlaytoContext.Connected)
                    {
                        ((PlayToContext)App.PlaytoContext).SetUserInitiatedDisconnect();
                    }
                    App.PlayToConnect.ConnectToDMR(PhoneApp.Tv);
                }
            });
            // The connect call returns before the connection is made, so the test waits until the
            // context reports the TV.
            PhoneApp.WaitFor(onTv);
        }

        static void Click(string text)
        {
            // App bar buttons appear and change state as playback changes, so the test waits for
            // an enabled button with this text before clicking it on the UI thread.
            PhoneApp.WaitFor(() => ((VideoHubPage)App.RootFrame.Content).ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Any(b => b.Text == text && b.IsEnabled));
            PhoneApp.Ui.Invoke(() => ((VideoHubPage)App.RootFrame.Content).ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().First(b => b.Text == text).PerformClick());
        }

        [Fact]
        public async Task TheHubListsTheVideosAndSharingOneSendsThatFileWhichTheAppBarPausesAndContinues()
        {
            PhoneApp.Ui.Invoke(() => App.RootFrame.Navigate(new Uri("/View/VideoHubPage.xaml", UriKind.Relative)));
            PhoneApp.WaitFor(() => App.RootFrame.Content is VideoHubPage page && List(page).Items.Count > 0);
            // The expected order is the fixture's Videos folder as the media manager lists it.
            PhoneApp.Ui.Invoke(() => Assert.Equal(new[] { "clip", "trip" }, List((VideoHubPage)App.RootFrame.Content).Items.Cast<VideoObject>().Select(v => v.Name)));

            ConnectTv();
            // Independent observer of the TV, so the test checks renderer state without relying on
            // the app's own report.
            var tv = new UPnpClientRT();
            tv.SetSelectedRenderer(PhoneApp.Tv);
            // Selecting a list item is the action that shares it.
            PhoneApp.Ui.Invoke(() => List((VideoHubPage)App.RootFrame.Content).SelectedItem = List((VideoHubPage)App.RootFrame.Content).Items[0]);
            PhoneApp.WaitFor(() => State(tv) == DMRState.Playing && App.PlaytoContext.IsPlaying);

            string uri;
            // The URI the renderer was given; fetching it proves the app serves the exact bytes of
            // clip.mp4 as video/mp4.
            tv.GetMediaInfo(out uri);
            using (var http = new HttpClient())
            using (HttpResponseMessage response = await http.GetAsync(uri))
            {
                Assert.Equal("video/mp4", response.Content.Headers.ContentType.MediaType);
                Assert.Equal(File.ReadAllBytes(_phone.Media.PathOf("Videos/clip.mp4")), await response.Content.ReadAsByteArrayAsync());
            }

            // The button's text changes from "play/pause" to "play" once paused, so each click
            // looks it up by its current label.
            Click("play/pause");
            PhoneApp.WaitFor(() => State(tv) == DMRState.Paused && !App.PlaytoContext.IsPlaying);
            Click("play");
            PhoneApp.WaitFor(() => State(tv) == DMRState.Playing && App.PlaytoContext.IsPlaying);
            // Cleanup so the next test starts with nothing playing and off the hub.
            PhoneApp.Ui.Invoke(() =>
            {
                App.PlaytoContext.Stop();
                App.RootFrame.GoBack();
            });
        }

        [Fact]
        public void ReturningToTheHubMarksAndScrollsToTheSharedVideoWithoutSharingItAgain()
        {
            PhoneApp.Ui.Invoke(() => App.RootFrame.Navigate(new Uri("/View/VideoHubPage.xaml", UriKind.Relative)));
            PhoneApp.WaitFor(() => App.RootFrame.Content is VideoHubPage page && List(page).Items.Count > 0);
            ConnectTv();
            PhoneApp.Ui.Invoke(() => List((VideoHubPage)App.RootFrame.Content).SelectedItem = List((VideoHubPage)App.RootFrame.Content).Items[0]);
            PhoneApp.WaitFor(() => App.PlaytoContext.IsPlaying);
            // Kept to compare by reference after returning, proving no new share was started.
            var shared = ((PlayToContext)App.PlaytoContext).CurrentSharingItem;

            PhoneApp.Ui.Invoke(() => App.RootFrame.GoBack());
            // Going back and navigating again creates a fresh hub page, which must find the
            // running share on its own.
            PhoneApp.Ui.Invoke(() => App.RootFrame.Navigate(new Uri("/View/VideoHubPage.xaml", UriKind.Relative)));
            // Waits for the new page to scroll its list to the shared item.
            PhoneApp.WaitFor(() => App.RootFrame.Content is VideoHubPage page && List(page).ScrolledTo != null);
            PhoneApp.Ui.Invoke(() =>
            {
                var list = List((VideoHubPage)App.RootFrame.Content);
                var clip = (VideoObject)list.Items[0];
                Assert.Same(clip, list.ScrolledTo);
                Assert.True(clip.Selected);
                // Same instance means returning to the hub did not share the video again.
                Assert.Same(shared, ((PlayToContext)App.PlaytoContext).CurrentSharingItem);
                App.PlaytoContext.Stop();
                App.RootFrame.GoBack();
            });
        }
    }
}
