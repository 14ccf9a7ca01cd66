/*
 * These integration tests cover how the library's renderer list and current renderer follow
 * changes on the simulated network, and what happens when a connect is refused. They also cover
 * reconnecting to the last renderer after Activate, settings persistence and the native version
 * query. Each test builds a Phone fixture and changes the network through static UPnpClientRT
 * calls. Renderers and Wi-Fi set that way outlast the test, so every test that changes them
 * restores them in a finally block and waits for both renderers to be listed again before the next
 * test relies on them.
 */
using System.IO;
using System.Linq;
using PlayToLibrary.Interface;
using PlayToLibrary.Utils;
using PlayToRT;
using Xunit;

namespace PlayToLibrary.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ARendererThatLeavesIsDroppedAndOneThatComesIsListed()
        {
            using (var phone = new Phone())
            {
                phone.Connect(Phone.Box);
                // The box was just made current by Connect, so dropping it from the network must
                // both remove it from DMRList and clear CurrentDMR.
                UPnpClientRT.RemoveRenderer(Phone.Box);
                try
                {
                    Phone.WaitFor(() => phone.Library.DMRList.All(d => d.DeviceUDN != Phone.Box));
                    Assert.Null(phone.Library.CurrentDMR);
                    Assert.True(phone.Saw("DMRConnection", ConnectionStateType.disconnected));
                }
                finally
                {
                    // The box is added back with the same name and protocol list as in the
                    // renderers file, so later tests, which expect two renderers, find the network
                    // as it was.
                    UPnpClientRT.AddRenderer(Phone.Box, "Media Box", "http-get:*:audio/mpeg:DLNA.ORG_PN=MP3");
                }
                Phone.WaitFor(() => phone.Library.DMRList.Count == 2);
            }
        }

        [Fact]
        public void WifiLossDropsTheRenderersAndTheirReturnIsAnnounced()
        {
            using (var phone = new Phone())
            {
                phone.Connect(Phone.Tv);
                UPnpClientRT.SetWifi(false);
                // The count is taken after Wi-Fi is switched off, so the comparison below counts
                // only collection changes caused by its return.
                int changes = phone.CollectionChanges;
                try
                {
                    // There is no WaitFor before these asserts, so the test expects the event and
                    // the emptied list to be in place as soon as SetWifi(false) returns.
                    Assert.True(phone.Saw("wifiOff"));
                    Assert.Empty(phone.Library.DMRList);
                    Assert.Null(phone.Library.CurrentDMR);
                }
                finally
                {
                    UPnpClientRT.SetWifi(true);
                }
                Phone.WaitFor(() => phone.Library.DMRList.Count == 2);
                Assert.True(phone.Saw("wifiOn"));
                Assert.True(phone.CollectionChanges > changes);
                // HomeNet is the PHONE_WIFI value set in Phone's static constructor.
                Assert.Equal("HomeNet", phone.Library.WifiName);
            }
        }

        [Fact]
        public void AConnectThatIsRefusedKeepsTheRenderersStateAndLeavesNoCurrentRenderer()
        {
            using (var phone = new Phone())
            {
                phone.Connect(Phone.Tv);
                var tv = (DMRmodel)phone.Library.CurrentDMR;
                // Connecting the renderer that is already connected is refused, and the test
                // expects its state to stay connected.
                Assert.False(tv.Connect());
                Assert.Equal(ConnectionStateType.connected, tv.ConnectionState);

                var box = (DMRmodel)phone.Library.DMRList.Single(d => d.DeviceUDN == Phone.Box);
                box.Connect();
                // After the box's own Connect, connecting it through the library is expected to
                // fail and to leave CurrentDMR null, although it held the TV until then.
                Assert.False(phone.Library.ConnectToDMR(Phone.Box));
                Assert.Null(phone.Library.CurrentDMR);
            }
        }

        [Fact]
        public void AfterDeactivateTheLastRendererIsReconnectedWhenRediscovered()
        {
            using (var phone = new Phone())
            {
                phone.Connect(Phone.Tv);
                phone.Library.Deactivate();
                Assert.Empty(phone.Library.DMRList);
                // The queue is drained so that the Saw check below matches only a connection made
                // after Activate, not the one from the start of the test.
                while (phone.Events.TryDequeue(out _))
                {
                }

                phone.Library.LastUDN = Phone.Tv;
                phone.Library.Activate();

                Phone.WaitFor(() => phone.Saw("DMRConnection", ConnectionStateType.connected));
                Assert.Equal(Phone.Tv, phone.Library.CurrentDMR.DeviceUDN);
                // LastUDN names the renderer to reconnect once it is rediscovered, and it is
                // expected to be cleared after that reconnect.
                Assert.Null(phone.Library.LastUDN);
            }
        }

        [Fact]
        public void SettingsAreWrittenToTheSettingsFileAndReadByTheNextStart()
        {
            using (var phone = new Phone(false))
            {
                // The local folder is new for each Phone, so no settings file exists yet and 5 is
                // the default.
                Assert.Equal(5, phone.Library.PollingInterval);
                phone.Library.PollingInterval = 7;
                phone.Library.Cloud = true;

                Assert.Contains("pollingInterval=7", File.ReadAllLines(Path.Combine(phone.Local, "Settings.txt")));
                var next = new PlayToConnection(phone.Local);
                Assert.Equal(7, next.PollingInterval);
                // Cloud was set to true but a new instance reads it as false, and as true only
                // once OneDrive is set.
                Assert.False(next.Cloud);
                next.OneDrive = true;
                Assert.True(next.Cloud);
            }
        }

        [Fact]
        public void VersionsComeFromTheNativeClient()
        {
            using (var phone = new Phone(false))
            {
                Assert.True(phone.Library.IsDLNASVCPluginAvailable());
                Assert.StartsWith("PlayToRT ", phone.Library.GetDllVersions()[0]);
            }
        }
    }
}
