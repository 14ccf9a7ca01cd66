/*
 * End-to-end sharing tests against the simulated network. Each test connects the library to a
 * renderer and shares an item dictionary, then checks what the library wrote back into it, such as
 * MediaUri, a new file path and a new size. A second UPnpClientRT from Phone.Observe checks what
 * actually reached the renderer. Covered here are serving a phone picture over HTTP and passing a
 * cloud item's address through. Also covered are transport controls and volume, scaling a large
 * picture, and refusing a format the renderer's protocol list lacks. Most checks poll with
 * WaitFor, because the item and the renderer may change after the call returns.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PlayToLibrary.Interface;
using PlayToLibrary.Utils;
using PlayToRT;
using Xunit;

namespace PlayToLibrary.Tests
{
    public class SharingTests
    {
        [Fact]
        public async Task DiscoversConnectsAndSharesAPictureThatTheRendererFetches()
        {
            using (var phone = new Phone())
            {
                // Sorting puts the TV first because its UDN begins with 1 after the uuid prefix.
                Assert.Equal(new[] { Phone.Tv, Phone.Box }, phone.Library.DMRList.Select(d => d.DeviceUDN).OrderBy(u => u));
                phone.Connect(Phone.Tv);
                // The first connection event recorded must be connecting, so it comes before
                // connected.
                Assert.Equal(ConnectionStateType.connecting, phone.Events.First(e => e.Name == "DMRConnection").Data.Data);
                string picture = phone.Jpeg("small.jpg", 640, 480);
                var item = Phone.Item("7", MediaType.Picture, FormatCode.PTP_FORMATCODE_IMAGE_EXIF, picture, 640, 480);

                Assert.Equal(DMROperationResult.Success, phone.Library.CurrentDMR.StartSharingMedia(item));
                Phone.WaitFor(() => phone.Saw("DMRState", DMRState.Playing));

                // StartSharingMedia writes MediaUri into the dictionary passed to it.
                string uri = (string)item["MediaUri"];
                Assert.StartsWith("http://127.0.0.1:", uri);
                // At 640x480 the picture is served byte for byte unchanged, unlike the scaled one
                // in the large-picture test.
                Assert.Equal(File.ReadAllBytes(picture), await new HttpClient().GetByteArrayAsync(uri));
                Phone.Observe(Phone.Tv).GetMediaInfo(out string shown);
                // The other controller sees the same URI, so it reached the renderer and not only
                // the library.
                Assert.Equal(uri, shown);
            }
        }

        [Fact]
        public void WithCloudPlayOnAPhoneItemIsServedByThePhoneAndACloudItemByItsOwnAddress()
        {
            using (var phone = new Phone())
            {
                // OneDrive is set first because, as ConnectionTests shows, Cloud reads true only
                // with OneDrive on.
                phone.Library.OneDrive = true;
                phone.Library.Cloud = true;
                phone.Connect(Phone.Tv);
                string picture = phone.Jpeg("phone.jpg", 640, 480);
                var local = Phone.Item("p1", MediaType.Picture, FormatCode.PTP_FORMATCODE_IMAGE_EXIF, picture, 640, 480);
                phone.Library.CurrentDMR.StartSharingMedia(local);
                Phone.WaitFor(() => local.ContainsKey("MediaUri"));
                Assert.StartsWith("http://127.0.0.1:", (string)local["MediaUri"]);
                Assert.Contains("/MediaSharing/", (string)local["MediaUri"]);

                var cloud = Phone.Item("c1", MediaType.Picture, FormatCode.PTP_FORMATCODE_IMAGE_EXIF, picture, 640, 480);
                cloud["DownloadUri"] = "http://127.0.0.1:9/cloud/top.jpg";
                phone.Library.CurrentDMR.StartSharingMedia(cloud);
                Phone.WaitFor(() => cloud.ContainsKey("MediaUri"));
                // An item with a DownloadUri gets that address as its MediaUri instead of one on
                // the phone's /MediaSharing/ path.
                Assert.Equal("http://127.0.0.1:9/cloud/top.jpg", cloud["MediaUri"]);
            }
        }

        [Fact]
        public void PauseContinueVolumeSeekAndStopReachTheRenderer()
        {
            using (var phone = new Phone())
            {
                phone.Connect(Phone.Tv);
                // The file is an 8x8 JPEG under an .mp4 name; the MP4 format code and the TV's
                // video/mp4 entry in the renderers file make it playable.
                string video = phone.Jpeg("clip.mp4", 8, 8);
                IDMR tv = phone.Library.CurrentDMR;
                // Lowered from the default of 5 so the position and supported-actions events
                // arrive within the waits below.
                phone.Library.PollingInterval = 1;
                tv.StartSharingMedia(Phone.Item("9", MediaType.Video, FormatCode.MTP_FORMATCODE_VIDEO_MP4, video));
                Phone.WaitFor(() => phone.Saw("DMRState", DMRState.Playing));
                Phone.WaitFor(() => phone.Saw("MediaPositionInSecs") && phone.Saw("SupportedActions", "Pause,Stop,Seek"));
                UPnpClientRT renderer = Phone.Observe(Phone.Tv);

                Assert.Equal(DMROperationResult.Success, tv.Pause());
                // A return of 0 means the query succeeded; the state is polled because it may
                // change after Pause returns.
                Phone.WaitFor(() => renderer.GetTransportInfo(out DMRState s, out _) == 0 && s == DMRState.Paused);
                Assert.Equal(DMROperationResult.Success, tv.Continue());
                Phone.WaitFor(() => renderer.GetTransportInfo(out DMRState s, out _) == 0 && s == DMRState.Playing);

                Assert.Equal(DMROperationResult.Success, tv.SetVolume(23));
                Phone.WaitFor(() => renderer.GetVolume(out int v) == 0 && v == 23);
                Assert.Equal(DMROperationResult.Success, tv.SetMediaPosition(40));
                // The check is at least 40 rather than exactly 40 because playback keeps advancing
                // after the seek.
                Phone.WaitFor(() => renderer.GetMediaCurrentTimePosition(out int p) == 0 && p >= 40);

                Assert.Equal(DMROperationResult.Success, tv.StopSharing());
                Phone.WaitFor(() => renderer.GetTransportInfo(out DMRState s, out _) == 0 && s == DMRState.NoMediaPresent);
            }
        }

        [Fact]
        public void ALargePictureReachesTheRendererScaledToFitFullHd()
        {
            using (var phone = new Phone())
            {
                phone.Connect(Phone.Tv);
                // For a 3000x4000 portrait picture, fitting 1920x1080 is bound by the height:
                // 1080/4000 = 0.27, and 3000 × 0.27 gives 810 wide.
                string picture = phone.Jpeg("large.jpg", 3000, 4000);
                var item = Phone.Item("big", MediaType.Picture, FormatCode.PTP_FORMATCODE_IMAGE_EXIF, picture, 3000, 4000);

                phone.Library.CurrentDMR.StartSharingMedia(item);
                Phone.WaitFor(() => item.ContainsKey("MediaUri"));

                // The scaled file is named after the item's Id, not its file name, and placed in
                // the native client's service folder; FilePath, Width, Height and FileSize in the
                // item are all replaced.
                Assert.Equal(Path.Combine(new UPnpClientRT().GetSvcPath(), "big_HD.jpg"), item["FilePath"]);
                Assert.Equal(810u, item["Width"]);
                Assert.Equal(1080u, item["Height"]);
                Assert.Equal((int)new FileInfo((string)item["FilePath"]).Length, item["FileSize"]);
            }
        }

        [Fact]
        public void AnItemTheRendererCannotPlayIsReportedAndNotSent()
        {
            using (var phone = new Phone())
            {
                phone.Connect(Phone.Tv);
                // The bytes are a JPEG under an .mp3 name; the TV's protocol list has no
                // audio/mpeg entry, so the song is refused whatever it contains.
                string song = phone.Jpeg("song.mp3", 8, 8);

                Assert.Equal(DMROperationResult.Fail, phone.Library.CurrentDMR.StartSharingMedia(Phone.Item("s1", MediaType.Song, FormatCode.PTP_FORMATCODE_MP3, song)));

                // The event's data is the Id of the refused item.
                Assert.True(phone.Saw("DMRMediaNotSupported", "s1"));
                Phone.Observe(Phone.Tv).GetMediaInfo(out string shown);
                // The GetMediaInfo return code is not checked here, only that the item's Id is
                // absent from what the renderer shows.
                Assert.DoesNotContain("s1", shown);
            }
        }
    }
}
