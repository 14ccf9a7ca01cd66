/*
 * Checks the settings page, the error buttons on the localization button page and the landing
 * page's about page. Home walks back to the first page of the stack. Navigate goes home, opens a
 * page and waits for its type. Find looks up a named element in the current page's name scope on
 * the UI thread. Tests return Home at the end so the next one finds the landing page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.Phone.Shell;
using PlayToLibrary;
using PriviDor.CustomControl;
using PriviDor.View;
using Xunit;

namespace PriviDor.Tests
{
    /// <summary>The settings page, the error-text page and the about page.</summary>
    [Collection("app")]
    public class SettingsTests
    {
        readonly PhoneApp _phone;

        public SettingsTests(PhoneApp phone)
        {
            _phone = phone;
        }

        /// <summary>Back to the first page (the landing page), as a test found the app.</summary>
        static void Home()
        {
            while (PhoneApp.Ui.Invoke(() => App.RootFrame.CanGoBack))
            {
                PhoneApp.Ui.Invoke(() => App.RootFrame.GoBack());
                PhoneApp.Ui.WaitForIdle();
            }
        }

        static void Navigate<T>(string uri)
        {
            Home();
            PhoneApp.Ui.Invoke(() => App.RootFrame.Navigate(new Uri(uri, UriKind.Relative)));
            PhoneApp.WaitFor(() => App.RootFrame.Content is T);
        }

        static T Find<T>(string name)
        {
            // Gives null when no element has that name; the cast fails if the element is of
            // another type.
            return PhoneApp.Ui.Invoke(() => (T)NameScope.GetNameScope((DependencyObject)App.RootFrame.Content).FindName(name));
        }

        [Fact]
        public void APollingIntervalSetOnTheSettingsPageIsWrittenToSettingsTxtAndReadByANewConnection()
        {
            Navigate<LocalizationButtonPage>("/View/LocalizationButtonPage.xaml");
            PhoneApp.Ui.Invoke(() => Find<Button>("Settings").PerformTap());
            PhoneApp.WaitFor(() => App.RootFrame.Content is SettingsPage);
            TextBox box = Find<TextBox>("PollingInterval");
            string old = PhoneApp.Ui.Invoke(() => box.Text);
            // Before any edit, the box must show the connection's current interval.
            Assert.Equal(App.PlayToConnect.PollingInterval.ToString(), old);
            try
            {
                // Setting Text alone must update the connection and Settings.txt, as the next two
                // assertions check; no separate save step is taken.
                PhoneApp.Ui.Invoke(() => box.Text = "17");
                Assert.Equal(17, App.PlayToConnect.PollingInterval);
                Assert.Contains("pollingInterval=17", File.ReadAllLines(Path.Combine(_phone.Local, "Settings.txt")));
                // A new PlayToConnection over the same local folder must read 17 back from
                // Settings.txt.
                Assert.Equal(17, new PlayToConnection(_phone.Local).PollingInterval);
                // OneDrive was off at start: there is no one to sign out, and nothing fails.
                Assert.Null(App.Skydrive);
                Assert.True(PhoneApp.Ui.Invoke(() => Find<Button>("Logout").PerformTap()));
            }
            finally
            {
                // Restores the old interval even when an assertion failed, so later tests see the
                // original setting.
                PhoneApp.Ui.Invoke(() => box.Text = old);
                Home();
            }
        }

        [Fact]
        public void EachErrorButtonShowsAPopupOfItsOwnText()
        {
            Navigate<LocalizationButtonPage>("/View/LocalizationButtonPage.xaml");
            // One button per error, tapped in turn on the localization button page.
            var names = new[]
            {
                "WifiConnectionLost", "ConnectionLost", "RemoteDeviceNotAnswering", "ConnectionCannotBeEstablished",
                "RebootOfTheRemoteDeviceNeeded", "ImcompatibilityWithTheFirmware", "MediaCannotBeRendered",
                "RendererDoesNotSupportTheMedia", "DLNAServicesNotRunning", "SkydriveCorrectTimeText",
                "SkydriveNoConnectionText", "SkydriveUnableToConnectText"
            };
            // A set of the popup notes texts. Its size equals names.Length only if every button
            // showed a different text.
            var texts = new HashSet<string>();
            foreach (string name in names)
            {
                Assert.True(PhoneApp.Ui.Invoke(() => Find<Button>(name).PerformTap()), name);
                PhoneApp.WaitFor(() => VisualTreeHelper.GetOpenPopups().Any());
                PhoneApp.Ui.Invoke(() =>
                {
                    var popup = (ErrorPopup)VisualTreeHelper.GetOpenPopups().Single().Child;
                    // Only the notes text is collected; the title is not compared.
                    texts.Add(((TextBlock)popup.FindName("TextBlockNotes")).Text);
                    ((Button)popup.FindName("Button1")).PerformTap();
                });
                // Waiting for the popup to close keeps the next iteration's Single from finding
                // two popups.
                PhoneApp.WaitFor(() => !VisualTreeHelper.GetOpenPopups().Any());
            }
            Home();
            Assert.Equal(names.Length, texts.Count);
        }

        [Fact]
        public void TheLandingPagesAboutItemShowsTheAboutTextsAndTheLibraryVersions()
        {
            Home();
            PhoneApp.Ui.Invoke(() => ((LandingPage)App.RootFrame.Content).ApplicationBar.MenuItems
                .Cast<ApplicationBarMenuItem>().Single(item => item.Text == "about").PerformClick());
            PhoneApp.WaitFor(() => App.RootFrame.Content is AboutPage);
            Assert.Equal(Resources.AppResources.NLPlayToAboutCopyrightText, PhoneApp.Ui.Invoke(() => Find<TextBlock>("Copyright").Text));
            Assert.Equal(App.PlayToConnect.GetDllVersions(), PhoneApp.Ui.Invoke(() => Find<ItemsControl>("Versions").Items.Cast<string>().ToArray()));
            Home();
        }
    }
}
