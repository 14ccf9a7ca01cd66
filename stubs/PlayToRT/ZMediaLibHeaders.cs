// Stand-in for the phone media library's metadata reader: picture width and height from the image
// header (JPEG frame header, PNG IHDR, GIF screen descriptor, BMP info header), the length and
// bitrate of a WAV file from its fmt and data chunks, of an MP3 file from its first MPEG audio
// frame header (with the frame count of a Xing/Info header when there is one), and of an ISO media
// file (MP4, M4V, MOV...) from the movie header (mvhd) inside its moov box.
using System;
using System.IO;

namespace PlayToRT
{
    internal static class ZMediaLibHeaders
    {
        /// <summary>False when the file is not one of the four formats or its header is cut short.</summary>
        public static bool ReadImageSize(string path, out int width, out int height)
        {
            width = 0;
            height = 0;
            using (FileStream stream = File.OpenRead(path))
            {
                byte[] head = new byte[26];
                int read = ReadFully(stream, head, head.Length);
                if (read >= 24 && head[0] == 0x89 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G'
                    && head[12] == 'I' && head[13] == 'H' && head[14] == 'D' && head[15] == 'R')
                {
                    width = BigEndian(head, 16, 4);
                    height = BigEndian(head, 20, 4);
                    return true;
                }
                if (read >= 10 && head[0] == 'G' && head[1] == 'I' && head[2] == 'F')
                {
                    width = LittleEndian(head, 6, 2);
                    height = LittleEndian(head, 8, 2);
                    return true;
                }
                if (read >= 22 && head[0] == 'B' && head[1] == 'M')
                {
                    // A 12-byte core header has 16-bit sizes; the later ones 32-bit, the height
                    // negative for a top-down bitmap.
                    bool core = LittleEndian(head, 14, 4) == 12;
                    if (!core && read < 26)
                    {
                        return false;
                    }
                    width = core ? LittleEndian(head, 18, 2) : LittleEndian(head, 18, 4);
                    height = core ? LittleEndian(head, 20, 2) : Math.Abs(LittleEndian(head, 22, 4));
                    return true;
                }
                if (read >= 2 && head[0] == 0xFF && head[1] == 0xD8)
                {
                    stream.Position = 2;
                    return ReadJpegSize(stream, out width, out height);
                }
            }
            return false;
        }

        /// <summary>Walks the marker segments up to the first frame header (SOF0-SOF15).</summary>
        static bool ReadJpegSize(Stream stream, out int width, out int height)
        {
            width = 0;
            height = 0;
            byte[] segment = new byte[5];
            while (stream.ReadByte() == 0xFF)
            {
                int marker = stream.ReadByte();
                while (marker == 0xFF)
                {
                    marker = stream.ReadByte();
                }
                if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8))
                {
                    continue;
                }
                if (marker < 0 || marker == 0xD9 || marker == 0xDA || ReadFully(stream, segment, 2) < 2)
                {
                    return false;
                }
                int length = BigEndian(segment, 0, 2);
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    if (ReadFully(stream, segment, 5) < 5)
                    {
                        return false;
                    }
                    height = BigEndian(segment, 1, 2);
                    width = BigEndian(segment, 3, 2);
                    return true;
                }
                stream.Seek(length - 2, SeekOrigin.Current);
            }
            return false;
        }

        /// <summary>Duration in ms and bitrate in bits/s of a RIFF WAVE file; false for anything else.</summary>
        public static bool ReadWave(string path, out int duration, out int bitrate)
        {
            duration = 0;
            bitrate = 0;
            using (FileStream stream = File.OpenRead(path))
            {
                byte[] chunk = new byte[16];
                if (ReadFully(stream, chunk, 12) < 12 || Tag(chunk, 0) != "RIFF" || Tag(chunk, 8) != "WAVE")
                {
                    return false;
                }
                int byteRate = 0;
                while (ReadFully(stream, chunk, 8) == 8)
                {
                    string id = Tag(chunk, 0);
                    long size = (uint)LittleEndian(chunk, 4, 4);
                    long next = stream.Position + size + (size & 1);
                    if (id == "fmt " && ReadFully(stream, chunk, 16) == 16)
                    {
                        byteRate = LittleEndian(chunk, 8, 4);
                    }
                    else if (id == "data" && byteRate > 0)
                    {
                        duration = (int)(size * 1000 / byteRate);
                        bitrate = byteRate * 8;
                        return true;
                    }
                    stream.Position = next;
                }
            }
            return false;
        }

        static readonly int[,] _mpegBitrates =
        {
            { 0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448 },
            { 0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384 },
            { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 },
            { 0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256 },
            { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 }
        };
        static readonly int[] _mpegSampleRates = { 44100, 48000, 32000 };

        /// <summary>
        /// Duration in ms and bitrate in bits/s of an MPEG audio file: past an ID3v2 tag, the first
        /// frame header; the frame count of its Xing/Info header, else the file's audio bytes at
        /// the header's bitrate. False when no frame header starts the audio.
        /// </summary>
        public static bool ReadMpegAudio(string path, out int duration, out int bitrate)
        {
            duration = 0;
            bitrate = 0;
            using (FileStream stream = File.OpenRead(path))
            {
                byte[] head = new byte[10];
                long start = 0;
                if (ReadFully(stream, head, 10) == 10 && Tag(head, 0).StartsWith("ID3"))
                {
                    start = 10 + ((head[6] & 0x7F) << 21 | (head[7] & 0x7F) << 14 | (head[8] & 0x7F) << 7 | (head[9] & 0x7F)) + ((head[5] & 0x10) != 0 ? 10 : 0);
                }
                byte[] frame = new byte[44];
                stream.Position = start;
                if (ReadFully(stream, frame, 4) < 4 || frame[0] != 0xFF || (frame[1] & 0xE0) != 0xE0)
                {
                    return false;
                }
                int version = (frame[1] >> 3) & 3;      // 3 MPEG-1, 2 MPEG-2, 0 MPEG-2.5
                int layer = 4 - ((frame[1] >> 1) & 3);  // 1, 2 or 3
                int bitrateIndex = frame[2] >> 4;
                int rateIndex = (frame[2] >> 2) & 3;
                if (version == 1 || layer == 4 || bitrateIndex == 0 || bitrateIndex == 15 || rateIndex == 3)
                {
                    return false;
                }
                bitrate = 1000 * _mpegBitrates[version == 3 ? layer - 1 : (layer == 1 ? 3 : 4), bitrateIndex];
                int sampleRate = _mpegSampleRates[rateIndex] >> (version == 3 ? 0 : (version == 2 ? 1 : 2));
                int samples = layer == 1 ? 384 : (layer == 3 && version != 3 ? 576 : 1152);
                // A Layer III Xing/Info header follows the side information: its flags, then the
                // frame count when flag bit 0 is set.
                bool mono = (frame[3] >> 6) == 3;
                int side = version == 3 ? (mono ? 17 : 32) : (mono ? 9 : 17);
                string tag = ReadFully(stream, frame, 44) == 44 ? Tag(frame, side) : "";
                if (layer == 3 && (tag == "Xing" || tag == "Info") && (frame[side + 7] & 1) != 0)
                {
                    long frames = (uint)BigEndian(frame, side + 8, 4);
                    duration = (int)(frames * samples * 1000 / sampleRate);
                }
                else
                {
                    duration = (int)((stream.Length - start) * 8000 / bitrate);
                }
                return true;
            }
        }

        /// <summary>
        /// Duration in ms and average bitrate in bits/s of an ISO media file: the timescale and
        /// duration of the mvhd box inside the top-level moov box. False when no such box is found.
        /// </summary>
        public static bool ReadIsoMedia(string path, out int duration, out int bitrate)
        {
            duration = 0;
            bitrate = 0;
            using (FileStream stream = File.OpenRead(path))
            {
                byte[] box = new byte[32];
                long end = stream.Length;
                while (stream.Position + 8 <= end && ReadFully(stream, box, 8) == 8)
                {
                    long start = stream.Position - 8;
                    long size = (uint)BigEndian(box, 0, 4);
                    string type = Tag(box, 4);
                    if (size == 1 && ReadFully(stream, box, 8) == 8)
                    {
                        size = (long)BigEndian(box, 0, 4) << 32 | (uint)BigEndian(box, 4, 4);
                    }
                    else if (size == 0)
                    {
                        size = end - start;
                    }
                    if (size < stream.Position - start || start + size > end)
                    {
                        return false;
                    }
                    if (type == "moov")
                    {
                        // Inside moov the boxes are walked the same way, up to its end.
                        end = start + size;
                        continue;
                    }
                    if (type == "mvhd" && ReadFully(stream, box, 32) == 32)
                    {
                        // Version 1 has 64-bit creation, modification and duration fields.
                        bool wide = box[0] == 1;
                        long timescale = (uint)BigEndian(box, wide ? 20 : 12, 4);
                        long units = wide ? (long)BigEndian(box, 24, 4) << 32 | (uint)BigEndian(box, 28, 4) : (uint)BigEndian(box, 16, 4);
                        if (timescale == 0)
                        {
                            return false;
                        }
                        duration = (int)(units * 1000 / timescale);
                        bitrate = duration > 0 ? (int)(stream.Length * 8000 / duration) : 0;
                        return true;
                    }
                    stream.Position = start + size;
                }
            }
            return false;
        }

        static int ReadFully(Stream stream, byte[] buffer, int count)
        {
            int total = 0;
            int read;
            while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
            {
                total += read;
            }
            return total;
        }

        static string Tag(byte[] bytes, int offset)
        {
            return System.Text.Encoding.ASCII.GetString(bytes, offset, 4);
        }

        static int BigEndian(byte[] bytes, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = value << 8 | bytes[offset + i];
            }
            return value;
        }

        static int LittleEndian(byte[] bytes, int offset, int count)
        {
            int value = 0;
            for (int i = count - 1; i >= 0; i--)
            {
                value = value << 8 | bytes[offset + i];
            }
            return value;
        }
    }
}
