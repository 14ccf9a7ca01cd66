/*
 * Unit tests of the library's rules, run without a network. The first test checks the EventLoop
 * command queue: control commands clear or reorder what is waiting, and the queue has a fixed
 * limit. The second covers a command enqueued just as the loop's wait handle is reset. The other
 * tests check DIDL metadata escaping and the error recorded for a picture that cannot be sent,
 * then protocol-list parsing and DLNA profile choice. The last checks settings parsing, where a
 * bad value ends reading and comment lines survive a rewrite.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using PlayToLibrary.Adapters;
using PlayToLibrary.DataModel;
using PlayToLibrary.Interface;
using PlayToLibrary.Utils;
using Xunit;

namespace PlayToLibrary.Tests
{
    public class RuleTests
    {
        static DMRCommand[] Queue(EventLoop loop)
        {
            // Lists the queued commands' types in queue order.
            return loop.ActionQueue.Select(c => c.GetCommandType()).ToArray();
        }

        static bool Enqueue(EventLoop loop, DMRCommand command)
        {
            // Commands are created with no renderer and empty parameters; the result is whether
            // the loop accepted the command.
            return loop.Enqueue(CommandFactory.CreateCommand(command, null, new Dictionary<string, object>()));
        }

        [Fact]
        public void TheCommandQueueOrdersStopSetUriAndPlayAndHoldsFiveAtMost()
        {
            var loop = new EventLoop(new TaskFactoryAdapter(), new WaitHandleAdapter());
            Enqueue(loop, DMRCommand.GetTransportInfo);
            Enqueue(loop, DMRCommand.GetMediaInfo);
            Enqueue(loop, DMRCommand.Stop);
            // Stop clears the two queued queries, leaving only itself.
            Assert.Equal(new[] { DMRCommand.Stop }, Queue(loop));

            Enqueue(loop, DMRCommand.GetMediaPosition);
            Enqueue(loop, DMRCommand.SetTransportUri);
            Enqueue(loop, DMRCommand.Play);
            Assert.True(Enqueue(loop, DMRCommand.Play));
            // The control commands go ahead of the position query in the order Stop,
            // SetTransportUri, Play; the second Play is accepted (true) but not queued twice.
            Assert.Equal(new[] { DMRCommand.Stop, DMRCommand.SetTransportUri, DMRCommand.Play, DMRCommand.GetMediaPosition }, Queue(loop));

            Assert.True(Enqueue(loop, DMRCommand.GetTransportInfo));
            Assert.False(Enqueue(loop, DMRCommand.GetMediaInfo));
            // With five commands queued, GetMediaInfo is refused, so five is the limit.
            Assert.Equal(5, loop.ActionQueue.Count);

            Enqueue(loop, DMRCommand.Pause);
            // Pause replaces everything that was queued.
            Assert.Equal(new[] { DMRCommand.Pause }, Queue(loop));
        }

        /// <summary>A wait handle whose first Reset gives another thread half a second to enqueue first.</summary>
        sealed class LateEnqueue : IWaitHandle
        {
            readonly ManualResetEventSlim _event = new ManualResetEventSlim(false);
            public System.Action BeforeFirstReset;
            public bool IsSet() { return _event.IsSet; }
            public void Set() { _event.Set(); }
            public void Wait() { _event.Wait(); }
            public void Reset()
            {
                // The exchange ensures only the first Reset runs the action, even if Reset is
                // called concurrently.
                var enqueue = Interlocked.Exchange(ref BeforeFirstReset, null);
                if (enqueue != null)
                {
                    // The action runs on another thread, which is given at most 500 ms, before the
                    // event is reset; a Set made by that enqueue is therefore cleared again by the
                    // Reset below.
                    Task.Run(enqueue).Wait(500);
                }
                _event.Reset();
            }
        }

        [Fact]
        public void ACommandQueuedAsTheLoopGoesIdleIsStillRun()
        {
            var signal = new LateEnqueue();
            var loop = new EventLoop(new TaskFactoryAdapter(), signal);
            var queued = new ManualResetEventSlim();
            signal.BeforeFirstReset = () => { Enqueue(loop, DMRCommand.GetTransportInfo); queued.Set(); };
            loop.Start();
            try
            {
                Assert.True(queued.Wait(5000));
                // The queue must still drain even though the signal from the enqueue was reset, or
                // the wait fails after 5 seconds.
                Phone.WaitFor(() => loop.ActionQueue.Count == 0, 5);
            }
            finally
            {
                loop.Stop();
            }
        }

        [Fact]
        public void AnItemsTextIsEscapedInItsDidlAndAnItemThatCannotBeSentIsReported()
        {
            // GetTempFileName creates an empty file, so both items have a FileSize of 0.
            string song = Path.GetTempFileName();
            try
            {
                var item = Phone.Item("s1", MediaType.Song, FormatCode.PTP_FORMATCODE_MP3, song);
                item["Name"] = "Tom & Jerry <Live>";
                item["Artist"] = "\"The\" Band";
                item["multiRes"] = false;
                Metadata.GetMetadata(null, item, "127.0.0.1", "80", out _, out string didl, out _, false);
                XNamespace dc = "http://purl.org/dc/elements/1.1/";
                // Parsing succeeds only if the ampersand and angle brackets were escaped in the
                // DIDL, and Value gives the unescaped text back.
                XDocument document = XDocument.Parse(didl);
                Assert.Equal("Tom & Jerry <Live>", document.Descendants(dc + "title").Single().Value);
                Assert.Equal("\"The\" Band", document.Descendants(dc + "creator").Single().Value);

                var picture = Phone.Item("p1", MediaType.Picture, FormatCode.PTP_FORMATCODE_IMAGE_EXIF, song);
                picture["Width"] = 4000;
                picture["imageScaling"] = true;
                picture["Cloud"] = false;
                var command = CommandFactory.CreateCommand(DMRCommand.SetTransportUri, null, picture);
                command.Execute();
                // An empty file presented as a 4000-pixel-wide picture with scaling on must leave
                // a non-zero last error after Execute.
                Assert.NotEqual(0, command.GetLastError());
            }
            finally
            {
                File.Delete(song);
            }
        }

        [Fact]
        public void ProtocolListsAndProfilesDecideWhatARendererTakes()
        {
            var list = Metadata.ParseProtocolList("http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_SM;DLNA.ORG_OP=01,,http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_LRG,http-get:*:audio/mpeg:*");
            // The empty entry between the double comma is skipped, the profiles of both image/jpeg
            // entries are collected under one key, and DLNA.ORG_OP is ignored.
            Assert.Equal(new[] { "JPEG_SM", "JPEG_LRG" }, list["image/jpeg"]);
            // A wildcard in the fourth field gives an empty profile list.
            Assert.Empty(list["audio/mpeg"]);

            Assert.True(Metadata.GetMediaDLNAProfileName(MediaType.Picture, FormatCode.PTP_FORMATCODE_IMAGE_EXIF, 800, 600, out string profile, out string mime));
            Assert.Equal(("JPEG_MED", "image/jpeg"), (profile, mime));
            Assert.True(Metadata.GetMediaDLNAProfileName(MediaType.Picture, FormatCode.PTP_FORMATCODE_IMAGE_EXIF, 4000, 3000, out profile, out mime));
            // The size chooses the class: 800x600 gives JPEG_MED and 4000x3000 gives JPEG_LRG.
            Assert.Equal("JPEG_LRG", profile);
            Assert.True(Metadata.GetMediaDLNAProfileName(MediaType.Song, FormatCode.PTP_FORMATCODE_MP3, 0, 0, out profile, out mime));
            Assert.Equal(("MP3", "audio/mpeg"), (profile, mime));
            // A playlist and an undefined format both get no profile.
            Assert.False(Metadata.GetMediaDLNAProfileName(MediaType.Playlist, FormatCode.PTP_FORMATCODE_MP3, 0, 0, out profile, out mime));
            Assert.False(Metadata.GetMediaDLNAProfileName(MediaType.Song, FormatCode.PTP_FORMATCODE_UNDEFINED, 0, 0, out profile, out mime));
        }

        [Fact]
        public void SettingsKeepCommentLinesAndStopReadingAtABadValue()
        {
            using (var phone = new Phone(false))
            {
                string file = Path.Combine(phone.Local, "Settings.txt");
                File.WriteAllText(file, "# my settings\r\npollingInterval=9\r\nlowSpace=lots\r\ntimeDelta=4\r\n");
                var settings = new PlayToConnection(phone.Local);
                Assert.Equal(9, settings.PollingInterval);
                // lowSpace=lots is not a valid value, so LowSpace keeps its default of 32.
                Assert.Equal(32, settings.LowSpace);
                // timeDelta=4 comes after the bad line and is not read, so the default of 21
                // remains; reading stops at the bad value.
                Assert.Equal(21, settings.TimeDelta);

                settings.TimeDelta = 3;
                string[] lines = File.ReadAllLines(file);
                Assert.Contains("timeDelta=3", lines);
                // After the rewrite the comment line is kept but moved to the end of the file.
                Assert.Equal("# my settings", lines.Last());
            }
        }
    }
}
