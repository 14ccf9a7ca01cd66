/*
 * Starts the app once for the whole xUnit "app" collection. It writes a renderer list and sets the
 * PHONE_* environment variables. It then runs a dispatcher on a background UI thread and, through
 * that thread, constructs App, raises Launching and navigates to the manifest's start page. Tests
 * share this instance through AppCollection and use Ui, WaitFor and Page from their own threads.
 * Dispose raises Closing, shuts the dispatcher down and deletes the temporary local folder and
 * renderer file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Xunit;

namespace PriviDor.Tests
{
    /// <summary>
    /// The app started as the host starts it: a UI thread, App, Launching, and the page the
    /// manifest names; one per test run, with two renderers on the Wi-Fi and a media folder.
    /// </summary>
    public sealed class PhoneApp : IDisposable
    {
        /// <summary>
        /// Renderer UDNs; tests find and connect renderers by these exact strings.
        /// </summary>
        public const string Tv = "uuid:11111111-1111-1111-1111-111111111111";
        public const string Box = "uuid:22222222-2222-2222-2222-222222222222";

        readonly Thread _ui;
        public readonly MediaFolder Media = new MediaFolder();
        /// <summary>
        /// A fresh GUID suffix gives each run its own local-storage folder under the temp
        /// directory.
        /// </summary>
        public readonly string Local = Path.Combine(Path.GetTempPath(), "privi-local-" + Guid.NewGuid().ToString("N"));

        public PhoneApp()
        {
            Directory.CreateDirectory(Local);
            string renderers = Local + ".renderers";
            // One renderer per line: UDN, friendly name, then comma-separated protocol info. The
            // TV accepts JPEG, PNG, MP4 and MPEG audio; the box accepts only MPEG audio.
            File.WriteAllLines(renderers, new[]
            {
                Tv + "|Living Room TV|http-get:*:image/jpeg:*,http-get:*:image/png:*,http-get:*:video/mp4:*,http-get:*:audio/mpeg:*",
                Box + "|Media Box|http-get:*:audio/mpeg:*",
            });
            Environment.SetEnvironmentVariable("PHONE_RENDERERS", renderers);
            Environment.SetEnvironmentVariable("PHONE_LOCAL", Local);
            Environment.SetEnvironmentVariable("PHONE_MEDIA", Media.Root);
            Environment.SetEnvironmentVariable("PHONE_WIFI", "HomeNet");

            // A background thread, so a dispatcher that never stops cannot keep the test process
            // alive.
            _ui = new Thread(() => Ui.Run()) { IsBackground = true, Name = "UI" };
            _ui.Start();
            // Uses DefaultTask's NavigationPage, so the start page is the one the packaged
            // manifest names.
            string start = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml"))
                .Descendants("DefaultTask").Single().Attribute("NavigationPage").Value;
            // App is constructed, Launching raised and the start page navigated in a single
            // UI-thread call, in that order.
            Ui.Invoke(() =>
            {
                new App();
                PhoneApplicationService.Current.RaiseLaunching();
                App.RootFrame.Navigate(new Uri("/" + start, UriKind.Relative));
            });
            Ui.WaitForIdle();
        }

        public static Dispatcher Ui
        {
            get { return Deployment.Current.Dispatcher; }
        }

        /// <summary>The page the frame shows, read on the UI thread.</summary>
        public object Page
        {
            get { return Ui.Invoke(() => App.RootFrame.Content); }
        }

        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // The condition runs on the UI thread and is polled every 50 ms. A timeout fails the
            // test through Assert rather than returning.
            while (!Ui.Invoke(condition))
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Ui.Invoke(() => PhoneApplicationService.Current.RaiseClosing());
            Ui.Shutdown();
            // Waits at most 5 s for the UI thread to end.
            _ui.Join(5000);
            Media.Dispose();
            // An IOException during cleanup, such as a file still in use, is ignored so it does
            // not fail the run.
            try
            {
                Directory.Delete(Local, true);
                File.Delete(Local + ".renderers");
            }
            catch (IOException)
            {
            }
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<PhoneApp>
    {
    }
}
