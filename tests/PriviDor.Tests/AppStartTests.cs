using System.Linq;
using Microsoft.Phone.Shell;
using PriviDor.View;
using Xunit;

namespace PriviDor.Tests
{
    /// <summary>
    /// Classes in the "app" collection share one PhoneApp and its running App, so state carries
    /// over between tests.
    /// </summary>
    [Collection("app")]
    public class AppStartTests
    {
        readonly PhoneApp _phone;

        public AppStartTests(PhoneApp phone)
        {
            _phone = phone;
        }

        [Fact]
        public void TheAppStartsOnTheLandingPageWithItsAppBarAndTheRenderersFound()
        {
            // The landing page must be first, with no back entry, before the app bar is inspected.
            PhoneApp.WaitFor(() => App.RootFrame.Content is LandingPage);
            PhoneApp.WaitFor(() => App.PlayToConnect.DMRList.Count == 2);
            PhoneApp.Ui.Invoke(() =>
            {
                Assert.False(App.RootFrame.CanGoBack);
                var bar = ((LandingPage)App.RootFrame.Content).ApplicationBar;
                Assert.Contains(bar.MenuItems.Cast<ApplicationBarMenuItem>(), item => item.Text == "connect");
                Assert.Equal(new[] { PhoneApp.Tv, PhoneApp.Box }, App.PlayToConnect.DMRList.Select(d => d.DeviceUDN).OrderBy(u => u));
            });
        }
    }
}
