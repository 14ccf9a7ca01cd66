using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Phone.Shell;
using PlayToRT;
using PriviDor.DataModel;
using PriviDor.View;
using PriviDor.ViewModel;
using Xunit;

namespace PriviDor.Tests
{
    /// <summary>Leaving and coming back: tombstoning and relaunch, and a playto: deep link.</summary>
    [Collection("app")]
    public class LifecycleTests
    {
        const string Bedroom = "uuid:33333333-3333-3333-3333-333333333333";

        public LifecycleTests(PhoneApp phone)
        {
            // Points the app's media reads at the fixture folder before any test in this class
            // runs.
            Environment.SetEnvironmentVariable("PHONE_MEDIA", phone.Media.Root);
        }

        static void Connect(string udn)
        {
            // Waits for discovery, then connects only when not already on udn, so a repeated call
            // starts no new connection.
            PhoneApp.WaitFor(() => App.PlayToConnect.DMRList.Any(d => d.DeviceUDN == udn));
            PhoneApp.Ui.Invoke(() =>
            {
                if (!App.PlaytoContext.Connected || App.PlayToConnect.CurrentDMR.DeviceUDN != udn)
                {
                    App.PlayToConnect.ConnectToDMR(udn);
                }
            });
            PhoneApp.WaitFor(() => App.PlaytoContext.Connected && App.PlayToConnect.CurrentDMR.DeviceUDN == udn);
        }

        /// <summary>The app goes to the background, as the phone sends it there.</summary>
        static void Deactivate()
        {
            // Deactivated is raised before the frame navigates away.
            PhoneApplicationService.Current.RaiseDeactivated();
            App.RootFrame.NavigateToExternal();
        }

        static void Wifi(bool on)
        {
            Environment.SetEnvironmentVariable("PHONE_WIFI", on ? "HomeNet" : "");
            UPnpClientRT.SetWifi(on);
        }

        static string Shown(string udn)
        {
            // A separate client reads the renderer's media URI without using the app's connection.
            var renderer = new UPnpClientRT();
            renderer.SetSelectedRenderer(udn);
            string uri;
            renderer.GetMediaInfo(out uri);
            return uri;
        }

        [Fact]
        public void AShareStoredOnDeactivationIsRestoredByTheAppRelaunchedAfterTombstoning()
        {
            Connect(PhoneApp.Tv);
            PictureAlbumObject album = null;
            string page = null;
            PhoneApp.Ui.Invoke(() =>
            {
                App.ZmediaInstance.GenerateImageCache();
                // The share is built as the album page would build it: the album's id list, its
                // string id and name, and the last picture as the shared index.
                album = App.ZmediaInstance.GetRootAlbums().Select(id => new PictureAlbumObject(id, App.ZmediaInstance)).First(a => a.Name == "Camera Roll");
                var picture = album.ChildItems.OfType<PictureObject>().Last();
                // focusOnShared=1 is part of NavigationUrl, which must come back unchanged after
                // the relaunch.
                page = "/View/PictureAlbumPage.xaml?Id=" + album.ID + "&focusOnShared=1";
                App.PlaytoContext.NavigationUrl = page;
                App.PlaytoContext.SetMediaItemContext(album.PictureIds, album.PictureIds.Count - 1, picture.FormItemParameters(), album.ID_S, album.Name);
                Assert.True(App.PlaytoContext.Play());
                App.RootFrame.Navigate(new Uri(page, UriKind.Relative));
            });
            string id = album.PictureIds.Last();
            // The page is shown and the TV shows the last picture before the app is sent away.
            PhoneApp.WaitFor(() => App.RootFrame.Content is PictureAlbumPage && Shown(PhoneApp.Tv).EndsWith("ID=" + id));

            // A OneDrive share stored on an earlier deactivation, left by a preserved resume, is not
            // what the relaunch restores.
            PhoneApp.Ui.Invoke(() => App.Settings["skyDriveMedia"] = new List<string> { "file.old", "old.jpg", "", "http://127.0.0.1:9/old.jpg", "1", "Picture" });
            // Tombstoned: deactivated with the page stack kept, and the process is gone. The next
            // start is a new App, activated without its instance, on the restored page stack; the
            // phone is back on the Wi-Fi only after that, so the TV is discovered once the page shows.
            object oldContext = App.PlaytoContext;
            Uri current = null;
            List<Uri> backStack = null;
            PhoneApp.Ui.Invoke(() =>
            {
                Deactivate();
                // Source and back stack are captured after Deactivate; they are what the relaunch
                // restores.
                current = App.RootFrame.CurrentSource;
                backStack = App.RootFrame.BackStack.Select(e => e.Source).ToList();
            });
            try
            {
                Wifi(false);
                PhoneApp.Ui.Invoke(() =>
                {
                    // A new App replaces the instance; RaiseActivated(false) says the instance was
                    // not preserved, so state must come back from storage.
                    new App();
                    PhoneApplicationService.Current.RaiseActivated(false);
                    App.RootFrame.RestoreJournal(backStack, current);
                });
                // The new App built its own context, so the checks below see restored state, not
                // the old object.
                Assert.NotSame(oldContext, App.PlaytoContext);
                // ItemID is restored while Wi-Fi is still off, before any renderer can be found.
                PhoneApp.WaitFor(() => App.RootFrame.Content is PictureAlbumPage && ((PlayToContext)App.PlaytoContext).ItemID == id);
            }
            finally
            {
                // Wi-Fi comes back even if the relaunch fails, so later tests find the renderers.
                Wifi(true);
            }
            PhoneApp.WaitFor(() => App.PlaytoContext.Connected && App.PlayToConnect.CurrentDMR.DeviceUDN == PhoneApp.Tv);
            // The page's view model selects the restored item once the page and share are back.
            PhoneApp.WaitFor(() => ((PictureAlbumPageViewModel)((PictureAlbumPage)App.RootFrame.Content).DataContext).SelectedItem?.ID.ToString() == id);
            PhoneApp.Ui.Invoke(() =>
            {
                var context = (PlayToContext)App.PlaytoContext;
                Assert.Equal(id, context.ItemID);
                Assert.Equal(album.PictureIds, context.SharingIDQueue);
                Assert.Equal(album.ID_S, context.SharingListID);
                Assert.Equal(page, context.NavigationUrl);
                // The stored share under "sharedItem" is gone once restored.
                Assert.False(App.Settings.Contains("sharedItem"));
                Assert.True(((PictureAlbumPageViewModel)((PictureAlbumPage)App.RootFrame.Content).DataContext).SelectedItem.Selected);
                // Stop then GoBack leaves the app on a LandingPage with no back entries.
                context.Stop();
                App.RootFrame.GoBack();
            });
            PhoneApp.WaitFor(() => App.RootFrame.Content is LandingPage && !App.RootFrame.CanGoBack);
        }

        /// <summary>Another app opens a playto: link to the renderer: the running app is resumed, reset and sent to the launch URI.</summary>
        static void DeepLink(string udn)
        {
            // The page shown now, so the wait below can tell a new LandingPage from it.
            object before = PhoneApp.Ui.Invoke(() => App.RootFrame.Content);
            PhoneApp.Ui.Invoke(() =>
            {
                Deactivate();
                // Activated with the instance preserved, unlike the tombstone case.
                PhoneApplicationService.Current.RaiseActivated(true);
                App.RootFrame.ResetNavigation();
                // EscapeDataString keeps the whole link one query value: "playto:connect?UDN=x"
                // becomes "playto%3Aconnect%3FUDN%3Dx".
                App.RootFrame.Navigate(new Uri("/Protocol?encodedLaunchUri=" + Uri.EscapeDataString("playto:connect?UDN=" + udn), UriKind.Relative));
            });
            PhoneApp.WaitFor(() => App.RootFrame.Content is LandingPage && App.RootFrame.Content != before && !App.RootFrame.CanGoBack);
        }

        [Fact]
        public void ADeepLinkConnectsTheRendererItNamesWhenDiscoveredInsteadOfTheLastOne()
        {
            PhoneApp.Ui.Invoke(() =>
            {
                // Any share left by an earlier test is stopped before switching renderers.
                if (App.PlaytoContext.Sharing)
                {
                    App.PlaytoContext.Stop();
                }
            });
            Connect(PhoneApp.Box);
            // Connected to the Box first, so the TV connection shows the link wins over the last
            // renderer.
            DeepLink(PhoneApp.Tv);
            PhoneApp.WaitFor(() => App.PlaytoContext.Connected && App.PlayToConnect.CurrentDMR.DeviceUDN == PhoneApp.Tv);

            // A renderer that is not on the network: nothing is connected until it appears.
            DeepLink(Bedroom);
            // The named UDN is kept as LastUDN although no renderer has it.
            Assert.Equal(Bedroom, PhoneApp.Ui.Invoke(() => App.PlayToConnect.LastUDN));
            PhoneApp.WaitFor(() => App.PlayToConnect.DMRList.Count == 2);
            Assert.False(PhoneApp.Ui.Invoke(() => App.PlaytoContext.Connected));
            try
            {
                UPnpClientRT.AddRenderer(Bedroom, "Bedroom TV", "http-get:*:image/jpeg:*");
                PhoneApp.WaitFor(() => App.PlaytoContext.Connected && App.PlayToConnect.CurrentDMR.DeviceUDN == Bedroom);
            }
            finally
            {
                // The disconnect is marked user-initiated before the renderer is removed.
                PhoneApp.Ui.Invoke(() => ((PlayToContext)App.PlaytoContext).SetUserInitiatedDisconnect());
                UPnpClientRT.RemoveRenderer(Bedroom);
            }
            PhoneApp.WaitFor(() => App.PlayToConnect.DMRList.Count == 2 && !App.PlaytoContext.Connected);

            // A link without a renderer id still opens the app.
            DeepLink("");
        }
    }
}
