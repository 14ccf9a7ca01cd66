// Stand-in for WinRT Windows.Storage and Windows.Storage.Streams (phone platform), over real files.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public enum FileAccessMode { Read, ReadWrite }

    public sealed class StorageFile
    {
        StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        /// <summary>
        /// A missing file throws here at the call, not when the task is awaited as with the WinRT
        /// operation.
        /// </summary>
        public static Task<StorageFile> GetFileFromPathAsync(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found", path);
            }
            return Task.FromResult(new StorageFile(path));
        }

        public Task<IRandomAccessStreamWithContentType> OpenReadAsync()
        {
            return Task.FromResult<IRandomAccessStreamWithContentType>(new RandomAccessStream(new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)));
        }

        public Task<IRandomAccessStream> OpenAsync(FileAccessMode mode)
        {
            FileStream stream = mode == FileAccessMode.Read
                ? new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
                : new FileStream(Path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            return Task.FromResult<IRandomAccessStream>(new RandomAccessStream(stream));
        }
    }

    /// <summary>The app's data folders; the local folder is PHONE_LOCAL.</summary>
    public sealed class ApplicationData
    {
        static readonly ApplicationData _current = new ApplicationData();

        public static ApplicationData Current
        {
            get { return _current; }
        }

        public StorageFolder LocalFolder
        {
            get { return new StorageFolder(global::System.IO.IsolatedStorage.IsolatedStorageFile.LocalFolder); }
        }
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public static Task<StorageFolder> GetFolderFromPathAsync(string path)
        {
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException(path);
            }
            return Task.FromResult(new StorageFolder(path));
        }

        public async Task<StorageFile> CreateFileAsync(string name, CreationCollisionOption option)
        {
            string path = global::System.IO.Path.Combine(Path, name);
            if (File.Exists(path) && option == CreationCollisionOption.FailIfExists)
            {
                throw new IOException(path + " exists");
            }
            // GenerateUniqueName falls through to the existing file here, where WinRT creates a
            // new file under a changed name.
            if (!File.Exists(path) || option == CreationCollisionOption.ReplaceExisting)
            {
                File.WriteAllBytes(path, new byte[0]);
            }
            return await StorageFile.GetFileFromPathAsync(path);
        }
    }
}

namespace Windows.Storage.Streams
{
    public enum InputStreamOptions { None, Partial, ReadAhead }

    public interface IBuffer
    {
        uint Capacity { get; }
        uint Length { get; set; }
    }

    public sealed class Buffer : IBuffer
    {
        public Buffer(uint capacity)
        {
            Data = new byte[capacity];
        }

        internal Buffer(byte[] data)
        {
            Data = data;
            Length = (uint)data.Length;
        }

        internal byte[] Data { get; private set; }

        public uint Capacity { get { return (uint)Data.Length; } }
        public uint Length { get; set; }
    }

    public interface IOutputStream : IDisposable
    {
    }

    public interface IRandomAccessStream : IDisposable
    {
        ulong Size { get; }
        Task<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options);
        IOutputStream GetOutputStreamAt(ulong position);
    }

    public interface IRandomAccessStreamWithContentType : IRandomAccessStream
    {
    }

    internal sealed class RandomAccessStream : IRandomAccessStreamWithContentType, IOutputStream
    {
        public RandomAccessStream(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }

        public ulong Size { get { return (ulong)Stream.Length; } }

        /// <summary>
        /// The options argument is ignored and the loop reads until count bytes or the end, where
        /// WinRT with Partial may return early.
        /// </summary>
        public async Task<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options)
        {
            byte[] data = ((Buffer)buffer).Data;
            int total = 0;
            int read;
            while (total < count && (read = await Stream.ReadAsync(data, total, (int)count - total)) > 0)
            {
                total += read;
            }
            buffer.Length = (uint)total;
            return buffer;
        }

        public IOutputStream GetOutputStreamAt(ulong position)
        {
            // Sets the position of the one shared stream and returns this same object, where WinRT
            // gives a separate output stream.
            Stream.Position = (long)position;
            return this;
        }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }

    public sealed class DataWriter : IDisposable
    {
        readonly RandomAccessStream _stream;
        readonly MemoryStream _pending = new MemoryStream();

        public DataWriter(IOutputStream stream)
        {
            _stream = (RandomAccessStream)stream;
        }

        public void WriteBuffer(IBuffer buffer)
        {
            _pending.Write(((Buffer)buffer).Data, 0, (int)buffer.Length);
        }

        public async Task<uint> StoreAsync()
        {
            uint length = (uint)_pending.Length;
            _pending.Position = 0;
            await _pending.CopyToAsync(_stream.Stream);
            _pending.SetLength(0);
            return length;
        }

        public async Task<bool> FlushAsync()
        {
            await _stream.Stream.FlushAsync();
            return true;
        }

        /// <summary>
        /// Only the pending bytes are dropped; WinRT's DataWriter also closes the stream it writes
        /// to.
        /// </summary>
        public void Dispose()
        {
            _pending.Dispose();
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    using global::Windows.Storage.Streams;

    public static class WindowsRuntimeBufferExtensions
    {
        public static byte[] ToArray(this IBuffer source)
        {
            byte[] result = new byte[source.Length];
            Array.Copy(((global::Windows.Storage.Streams.Buffer)source).Data, result, result.Length);
            return result;
        }

        public static IBuffer AsBuffer(this byte[] source)
        {
            return new global::Windows.Storage.Streams.Buffer(source);
        }
    }
}
