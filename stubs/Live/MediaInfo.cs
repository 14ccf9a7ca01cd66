// Part of the stand-in for the user's OneDrive (Live SDK): what OneDrive reads from a file to list
// it, here a picture's width and height from its header and a WAV file's duration.
using System;
using System.IO;
using System.Text;

namespace Microsoft.Live
{
    internal static class MediaInfo
    {
        /// <summary>Width and height of a JPEG, PNG, GIF or BMP picture; 0 when unreadable.</summary>
        internal static void ImageSize(string file, out int width, out int height)
        {
            width = 0;
            height = 0;
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(file)))
                {
                    byte[] head = reader.ReadBytes(26);
                    if (head.Length >= 24 && head[0] == 0x89 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G')
                    {
                        width = BigEndian(head, 16, 4);
                        height = BigEndian(head, 20, 4);
                    }
                    else if (head.Length >= 10 && head[0] == 'G' && head[1] == 'I' && head[2] == 'F')
                    {
                        width = head[6] | head[7] << 8;
                        height = head[8] | head[9] << 8;
                    }
                    else if (head.Length >= 26 && head[0] == 'B' && head[1] == 'M')
                    {
                        width = BitConverter.ToInt32(head, 18);
                        height = Math.Abs(BitConverter.ToInt32(head, 22));
                    }
                    else if (head.Length >= 2 && head[0] == 0xFF && head[1] == 0xD8)
                    {
                        JpegSize(reader.BaseStream, out width, out height);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Walks the JPEG segments to the first start-of-frame (SOF0..SOF15 but DHT, JPG, DAC).</summary>
        static void JpegSize(Stream stream, out int width, out int height)
        {
            width = 0;
            height = 0;
            stream.Position = 2;
            var segment = new byte[7];
            while (stream.Read(segment, 0, 4) == 4 && segment[0] == 0xFF)
            {
                int marker = segment[1];
                int length = BigEndian(segment, 2, 2);
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    if (stream.Read(segment, 0, 5) == 5)
                    {
                        height = BigEndian(segment, 1, 2);
                        width = BigEndian(segment, 3, 2);
                    }
                    return;
                }
                stream.Position += length - 2;
            }
        }

        /// <summary>Duration in milliseconds of a PCM WAV file (data size / byte rate); 0 otherwise.</summary>
        internal static int WavDurationMs(string file)
        {
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(file)))
                {
                    if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                    {
                        return 0;
                    }
                    reader.ReadInt32();
                    if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
                    {
                        return 0;
                    }
                    int byteRate = 0;
                    while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                    {
                        string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                        uint size = reader.ReadUInt32();
                        if (id == "fmt ")
                        {
                            reader.ReadBytes(8);
                            byteRate = reader.ReadInt32();
                            reader.BaseStream.Position += size - 12 + (size & 1);
                        }
                        else if (id == "data")
                        {
                            return byteRate == 0 ? 0 : (int)(size * 1000L / byteRate);
                        }
                        else
                        {
                            reader.BaseStream.Position += size + (size & 1);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return 0;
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
    }
}
