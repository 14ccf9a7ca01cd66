// Stand-in for the phone's System.IO.IsolatedStorage.IsolatedStorageFile, rooted at the app's
// local folder PHONE_LOCAL. Paths are relative to it; an absolute path inside it is taken as it is.
using System.Collections.Generic;
using System.Linq;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// Maps each store path onto a file under the local folder and opens it as an ordinary
    /// FileStream; Full resolves every path argument against Root and throws
    /// IsolatedStorageException when the result falls outside it.
    /// </summary>
    public class IsolatedStorageException : Exception
    {
        public IsolatedStorageException(string message) : base(message)
        {
        }
    }

    public class IsolatedStorageFileStream : FileStream
    {
        public IsolatedStorageFileStream(string path, FileMode mode, FileAccess access, FileShare share)
            : base(path, mode, access, share)
        {
        }
    }

    public sealed class IsolatedStorageFile : IDisposable
    {
        IsolatedStorageFile(string root)
        {
            Root = root;
        }

        internal string Root { get; private set; }

        /// <summary>The app's local folder: PHONE_LOCAL, else "local" in the current folder.</summary>
        internal static string LocalFolder
        {
            get
            {
                string local = Environment.GetEnvironmentVariable("PHONE_LOCAL");
                string root = Path.GetFullPath(string.IsNullOrEmpty(local) ? "local" : local);
                Directory.CreateDirectory(root);
                return root;
            }
        }

        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile(LocalFolder);
        }

        internal string Full(string path)
        {
            string full = Path.GetFullPath(path.Replace('\\', '/').StartsWith(Root) ? path : Path.Combine(Root, path.Replace('\\', '/').TrimStart('/')));
            if (!full.StartsWith(Root))
            {
                throw new IsolatedStorageException("Operation not permitted: " + path);
            }
            return full;
        }

        public long AvailableFreeSpace
        {
            get { return new DriveInfo(Root).AvailableFreeSpace; }
        }

        public bool FileExists(string path)
        {
            return File.Exists(Full(path));
        }

        public string[] GetFileNames()
        {
            return Directory.GetFiles(Root).Select(Path.GetFileName).ToArray();
        }

        public void DeleteFile(string path)
        {
            File.Delete(Full(path));
        }

        public void MoveFile(string sourceFileName, string destinationFileName)
        {
            File.Move(Full(sourceFileName), Full(destinationFileName));
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode)
        {
            return OpenFile(path, mode, mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite);
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access)
        {
            return new IsolatedStorageFileStream(Full(path), mode, access, FileShare.ReadWrite);
        }

        public void Dispose()
        {
        }
    }
}
