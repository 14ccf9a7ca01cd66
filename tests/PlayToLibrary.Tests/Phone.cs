/*
 * A test fixture that drives one PlayToConnection against the simulated phone. The static
 * constructor runs once per process: it writes a two-renderer file and points PHONE_RENDERERS and
 * PHONE_WIFI at it. Each instance then gets a new local folder, sets PHONE_LOCAL, builds the
 * library and subscribes recorders for its events. It can also initialise the library and wait for
 * discovery. Tests poll with WaitFor, look up recorded events with Saw, and build media items with
 * Jpeg and Item. Environment variables are process-wide and each instance overwrites PHONE_LOCAL,
 * which is why test parallelization is disabled for the assembly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using PlayToLibrary;
using PlayToLibrary.Interface;
using PlayToLibrary.Utils;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlayToLibrary.Tests
{
    /// <summary>
    /// A phone with a local folder, a Wi-Fi and two renderers on it, and a library connected to it
    /// that records every event it raises.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        public const string Tv = "uuid:11111111-1111-1111-1111-111111111111";
        public const string Box = "uuid:22222222-2222-2222-2222-222222222222";
        /// <summary>
        /// The process id keeps two test runs from sharing one folder.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "playto-tests-" + Environment.ProcessId);

        public readonly string Local;
        public readonly PlayToConnection Library;
        /// <summary>
        /// Handlers may enqueue while a test thread enumerates, hence a concurrent queue; Data is
        /// null when the sender is not a DMREvent.
        /// </summary>
        public readonly ConcurrentQueue<(string Name, DMREvent Data)> Events = new ConcurrentQueue<(string, DMREvent)>();
        /// <summary>
        /// This is a field rather than a property so that Interlocked.Increment can take it by ref.
        /// </summary>
        public int CollectionChanges;

        static Phone()
        {
            Directory.CreateDirectory(Root);
            string renderers = Path.Combine(Root, "renderers.txt");
            // Each line is UDN|name|protocol list: the TV takes JPEG and MP4, the box only MP3,
            // which the sharing tests rely on.
            File.WriteAllLines(renderers, new[]
            {
                Tv + "|Living Room TV|http-get:*:image/jpeg:*,http-get:*:video/mp4:*",
                Box + "|Media Box|http-get:*:audio/mpeg:DLNA.ORG_PN=MP3",
            });
            Environment.SetEnvironmentVariable("PHONE_RENDERERS", renderers);
            Environment.SetEnvironmentVariable("PHONE_WIFI", "HomeNet");
        }

        public Phone(bool initialise = true)
        {
            Local = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Local);
            // This is set before the library is built, so that library sees this instance's
            // folder.
            Environment.SetEnvironmentVariable("PHONE_LOCAL", Local);
            Library = new PlayToConnection(Local);
            // Handlers are attached before Initialise so discovery and connection events are
            // recorded from the start.
            Library.ConnectionEventHandler += (sender, e) => Events.Enqueue((e.PropertyName, sender as DMREvent));
            Library.CollectionChanged += (sender, e) => Interlocked.Increment(ref CollectionChanges);
            if (initialise)
            {
                Assert.True(Library.Initialise());
                // Two is the number of renderers in the renderers file.
                WaitFor(() => Library.DMRList.Count == 2);
            }
        }

        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            // The condition is checked before the deadline, so a condition that is already true
            // returns at once; otherwise it is polled every 50 ms until the Assert fails the test.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        public bool Saw(string name, object data = null)
        {
            foreach (var e in Events)
            {
                // A null data matches any event of that name; otherwise boxed values are compared
                // with Equals, so ConnectionStateType.connected matches only that enum value, and
                // events without a DMREvent never match.
                if (e.Name == name && (data == null || Equals(e.Data?.Data, data)))
                {
                    return true;
                }
            }
            return false;
        }

        public void Connect(string udn)
        {
            Assert.True(Library.ConnectToDMR(udn));
            // Saw searches every event recorded so far, so a connected event left over from an
            // earlier connect on the same Phone would satisfy this at once.
            WaitFor(() => Saw("DMRConnection", ConnectionStateType.connected));
            Assert.Equal(udn, Library.CurrentDMR.DeviceUDN);
        }

        /// <summary>A JPEG of the given size in the local folder.</summary>
        public string Jpeg(string name, int width, int height)
        {
            string path = Path.Combine(Local, name);
            using (var bitmap = new SKBitmap(width, height))
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.SteelBlue);
                using (SKData data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 80))
                {
                    // The bytes are JPEG whatever extension the name has; tests use this to make
                    // files named .mp4 and .mp3.
                    File.WriteAllBytes(path, data.ToArray());
                }
            }
            return path;
        }

        /// <summary>
        /// FileSize is cast to int, Width and Height stay uint (tests compare them with 810u), and
        /// Duration is fixed at 60000.
        /// </summary>
        public static Dictionary<string, object> Item(string id, MediaType type, FormatCode format, string path, uint width = 0, uint height = 0)
        {
            return new Dictionary<string, object>
            {
                { "Id", id }, { "Type", type }, { "Name", Path.GetFileNameWithoutExtension(path) },
                { "FileType", (int)format }, { "FileSize", (int)new FileInfo(path).Length },
                { "Width", width }, { "Height", height }, { "FilePath", path }, { "Duration", 60000 },
                { "Artist", "Artist" }, { "Album", "Album" }, { "Genre", "Genre" },
            };
        }

        /// <summary>The renderer as another controller on the network would see it.</summary>
        public static PlayToRT.UPnpClientRT Observe(string udn)
        {
            var observer = new PlayToRT.UPnpClientRT();
            // A separate client that selects the renderer reads its state independently of the
            // library under test.
            observer.SetSelectedRenderer(udn);
            return observer;
        }

        public void Dispose()
        {
            // IOException on deletion is ignored, leaving the folder under Root.
            Library.Close();
            try
            {
                Directory.Delete(Local, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
