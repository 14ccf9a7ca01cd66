// Stand-in for the Nokia Imaging SDK (Nokia.Graphics.Imaging): reads a picture's size and resizes a
// JPEG to fit a box, with SkiaSharp.
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Nokia.Graphics.Imaging
{
    /// <summary>
    /// Reads a picture's size and scales a picture into a box with SkiaSharp;
    /// AutoResizeConfiguration keeps all six SDK settings, but only MaxImageSize is read.
    /// </summary>
    public enum AutoResizeMode { Automatic, UseDimensionThatFits }

    public enum ColorSpace { Undefined, Yuv420, Yuv422, Yuv444 }

    public class ImageProviderInfo
    {
        public ImageProviderInfo(Size imageSize)
        {
            ImageSize = imageSize;
        }

        public Size ImageSize { get; private set; }
    }

    public sealed class BufferImageSource : IDisposable
    {
        readonly IBuffer _buffer;

        public BufferImageSource(IBuffer buffer)
        {
            _buffer = buffer;
        }

        public Task<ImageProviderInfo> GetInfoAsync()
        {
            return Task.Run(() =>
            {
                using (SKCodec codec = SKCodec.Create(new SKMemoryStream(_buffer.ToArray())))
                {
                    if (codec == null)
                    {
                        throw new ArgumentException("The buffer holds no picture");
                    }
                    return new ImageProviderInfo(new Size(codec.Info.Width, codec.Info.Height));
                }
            });
        }

        /// <summary>
        /// This stub's Dispose is empty, unlike the SDK's image source, which releases its
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AutoResizeConfiguration
    {
        public AutoResizeConfiguration(uint maxFileSize, Size maxDimensions, Size minDimensions, AutoResizeMode resizeMode, double minJpegQuality, ColorSpace colorSpace)
        {
            MaxFileSize = maxFileSize;
            MaxImageSize = maxDimensions;
            MinImageSize = minDimensions;
            ResizeMode = resizeMode;
            MinJpegQuality = minJpegQuality;
            ColorSpace = colorSpace;
        }

        public uint MaxFileSize { get; private set; }
        public Size MaxImageSize { get; private set; }
        public Size MinImageSize { get; private set; }
        public AutoResizeMode ResizeMode { get; private set; }
        public double MinJpegQuality { get; private set; }
        public ColorSpace ColorSpace { get; private set; }
    }

    public static class JpegTools
    {
        /// <summary>
        /// Scales the picture down, keeping its aspect ratio, so that it fits the maximum size,
        /// and encodes it as JPEG.
        /// </summary>
        public static Task<IBuffer> AutoResizeAsync(IBuffer source, AutoResizeConfiguration configuration)
        {
            return Task.Run(() =>
            {
                using (SKBitmap bitmap = SKBitmap.Decode(source.ToArray()))
                {
                    if (bitmap == null)
                    {
                        throw new ArgumentException("The buffer holds no picture");
                    }
                    double scale = Math.Min(1.0, Math.Min(configuration.MaxImageSize.Width / bitmap.Width, configuration.MaxImageSize.Height / bitmap.Height));
                    int width = Math.Max(1, (int)Math.Floor(bitmap.Width * scale));
                    int height = Math.Max(1, (int)Math.Floor(bitmap.Height * scale));
                    // This stub always encodes at quality 90 and ignores MaxFileSize,
                    // MinJpegQuality and MinImageSize, unlike the SDK, whose auto-resize works to
                    // meet the maximum file size.
                    using (SKBitmap scaled = bitmap.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear)))
                    using (SKData data = scaled.Encode(SKEncodedImageFormat.Jpeg, 90))
                    {
                        return data.ToArray().AsBuffer();
                    }
                }
            });
        }
    }
}

namespace Nokia.InteropServices.WindowsRuntime
{
    /// <summary>The SDK's buffer helpers; nothing here is called, the namespace is only imported.</summary>
    public static class BufferFactory
    {
    }
}
