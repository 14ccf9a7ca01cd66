/*
 * Builds, in a fresh temp directory, a phone media tree of small files whose headers carry real
 * sizes and lengths, and deletes it on Dispose. Each format writer fills a BinaryWriter through
 * Build and returns the bytes; Write makes parent folders and saves them. Beside the ordinary
 * items sit dot-prefixed names, a blank-named file, empty folders, other file types, and list
 * files whose lines name missing, hidden or backslash paths.
 */
using System;
using System.IO;
using System.Text;

namespace PriviDor.Tests
{
    /// <summary>
    /// A phone media folder (the PHONE_MEDIA layout) written in a temp dir, with tiny real image
    /// headers, WAV files and an MP4 movie header.
    /// </summary>
    public sealed class MediaFolder : IDisposable
    {
        public MediaFolder()
        {
            // A new GUID per instance keeps the folders of separate runs apart.
            Root = Path.Combine(Path.GetTempPath(), "privi-media-" + Guid.NewGuid().ToString("N"));
            Write("Pictures/Camera Roll/a.jpg", Jpeg(640, 480));
            Write("Pictures/Camera Roll/b.png", Png(3, 2));
            Write("Pictures/Camera Roll/Trip/c.gif", Gif(5, 7));
            Directory.CreateDirectory(Path.Combine(Root, "Pictures/Empty/Deeper"));
            Write("Pictures/Screens/s.bmp", Bmp(9, 4));
            Write("Pictures/Screens/ .png", Png(1, 1));
            Write("Pictures/Screens/.secret.png", Png(1, 1));
            Write("Pictures/loose.png", Png(2, 2));
            // favorites.txt lines are relative to Pictures; one names a file that does not exist.
            Write("Pictures/favorites.txt", Text("Camera Roll/b.png", "Screens/.secret.png", "missing.png"));
            // 800 bytes at 8000 bytes a second: a tenth of a second of sound.
            Write("Music/Alpha/First/01.wav", Wav(8000, 800));
            Write("Music/Alpha/First/02.mp3", new byte[10]);
            Write("Music/Alpha/First/cover.jpg", Jpeg(1, 1));
            Write("Music/Alpha/.Hidden Album/x.mp3", new byte[10]);
            Write("Music/Beta/Second/03.wma", new byte[10]);
            Write("Music/.Ghost/Any/y.mp3", new byte[10]);
            Directory.CreateDirectory(Path.Combine(Root, "Music/Gamma"));
            // The playlist lines are relative to Music: a comment line, a backslash path, a
            // hidden-album entry and a missing file.
            Write("Playlists/Mix.m3u", Text("# comment", "Beta/Second/03.wma", "Alpha\\First\\01.wav", "Alpha/.Hidden Album/x.mp3", "none.mp3"));
            // Timescale 1000 and duration 20000 give 20 s, the seek maximum the video test checks.
            Write("Videos/clip.mp4", Mp4(1000, 20000));
            Write("Videos/.private.mp4", new byte[20]);
            Write("Videos/Holiday/trip.avi", new byte[20]);
            Write("Videos/.old/x.wmv", new byte[20]);
            Write("Videos/readme.txt", new byte[20]);
        }

        public string Root { get; private set; }

        public string PathOf(string relative)
        {
            return Path.Combine(Root, relative);
        }

        public void Dispose()
        {
            // Recursive, so the whole tree goes.
            Directory.Delete(Root, true);
        }

        void Write(string relative, byte[] bytes)
        {
            string path = PathOf(relative);
            // Parent folders first; CreateDirectory does nothing for folders that exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        static byte[] Text(params string[] lines)
        {
            // Lines joined by \n with a trailing newline; GetBytes adds no byte-order mark.
            return Encoding.UTF8.GetBytes(string.Join("\n", lines) + "\n");
        }

        static byte[] Build(Action<BinaryWriter> write)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                write(writer);
                // Flushed so every byte is in the stream before ToArray, which runs before the
                // using blocks dispose writer and stream.
                writer.Flush();
                return stream.ToArray();
            }
        }

        static void BigEndian(BinaryWriter w, int value, int count)
        {
            // Writes the low count bytes of value, most significant first. Example: 480 with count
            // 2 gives 0x01, then 0xE0.
            for (int i = count - 1; i >= 0; i--)
            {
                w.Write((byte)(value >> (8 * i)));
            }
        }

        /// <summary>SOI, a JFIF APP0 segment to skip, the SOF0 frame header, EOI.</summary>
        static byte[] Jpeg(int width, int height)
        {
            return Build(w =>
            {
                w.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16 });
                w.Write(Encoding.ASCII.GetBytes("JFIF\0"));
                w.Write(new byte[] { 1, 1, 0, 0, 1, 0, 1, 0, 0 });
                w.Write(new byte[] { 0xFF, 0xC0, 0, 11, 8 });
                // The frame header gives height before width, each as two big-endian bytes.
                BigEndian(w, height, 2);
                BigEndian(w, width, 2);
                w.Write(new byte[] { 1, 1, 0x11, 0, 0xFF, 0xD9 });
            });
        }

        static byte[] Png(int width, int height)
        {
            return Build(w =>
            {
                w.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13 });
                w.Write(Encoding.ASCII.GetBytes("IHDR"));
                // Width and height follow IHDR as four big-endian bytes each.
                BigEndian(w, width, 4);
                BigEndian(w, height, 4);
                w.Write(new byte[] { 8, 2, 0, 0, 0, 0, 0, 0, 0 });
            });
        }

        static byte[] Gif(int width, int height)
        {
            return Build(w =>
            {
                w.Write(Encoding.ASCII.GetBytes("GIF89a"));
                // BinaryWriter writes the ushorts little-endian, width first.
                w.Write((ushort)width);
                w.Write((ushort)height);
                w.Write(new byte[] { 0, 0, 0, (byte)';' });
            });
        }

        static byte[] Bmp(int width, int height)
        {
            return Build(w =>
            {
                w.Write(Encoding.ASCII.GetBytes("BM"));
                w.Write(54);
                w.Write(0);
                w.Write(54);
                w.Write(40);
                // Width and height as 32-bit little-endian ints.
                w.Write(width);
                w.Write(height);
                w.Write((short)1);
                w.Write((short)24);
                w.Write(new byte[24]);
            });
        }

        /// <summary>An ftyp box, then a moov box holding a version 0 mvhd: timescale and duration.</summary>
        static byte[] Mp4(int timescale, int duration)
        {
            return Build(w =>
            {
                // Box sizes add up: ftyp is 16 bytes (size, "ftypisom", a 4-byte value); moov is
                // 116, its 8-byte header plus mvhd; mvhd is 108: 8-byte header, 12 zero bytes,
                // timescale, duration and 80 zero bytes.
                BigEndian(w, 16, 4);
                w.Write(Encoding.ASCII.GetBytes("ftypisom"));
                BigEndian(w, 512, 4);
                BigEndian(w, 8 + 8 + 100, 4);
                w.Write(Encoding.ASCII.GetBytes("moov"));
                BigEndian(w, 8 + 100, 4);
                w.Write(Encoding.ASCII.GetBytes("mvhd"));
                w.Write(new byte[12]);
                BigEndian(w, timescale, 4);
                BigEndian(w, duration, 4);
                w.Write(new byte[80]);
            });
        }

        /// <summary>PCM mono 8-bit: byteRate bytes a second, dataBytes of silence.</summary>
        static byte[] Wav(int byteRate, int dataBytes)
        {
            return Build(w =>
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts all bytes after the first 8: 36 header bytes plus the data.
                w.Write(36 + dataBytes);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                // With one channel of 8-bit samples, the same number serves as sample rate and
                // byte rate.
                w.Write(byteRate);
                w.Write(byteRate);
                w.Write((short)1);
                w.Write((short)8);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(dataBytes);
                w.Write(new byte[dataBytes]);
            });
        }
    }
}
