// Stand-in for Microsoft.Xna.Framework.Media (phone platform): the phone's media library, here
// only its pictures, which are the image files under PHONE_MEDIA/Pictures (sub-folders included,
// names starting with "." hidden, sorted by path); none while PHONE_MEDIA is unset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class MediaLibrary : IDisposable
    {
        static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif", ".tiff", ".jp2", ".jpx" };

        public MediaLibrary()
        {
            string media = Environment.GetEnvironmentVariable("PHONE_MEDIA");
            string folder = string.IsNullOrEmpty(media) ? null : Path.Combine(media, "Pictures");
            var files = new List<string>();
            if (folder != null && Directory.Exists(folder))
            {
                files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                    .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                    .Where(f => !Path.GetRelativePath(folder, f).Split(Path.DirectorySeparatorChar).Any(p => p.StartsWith(".")))
                    .OrderBy(f => f, StringComparer.Ordinal)
                    .ToList();
            }
            Pictures = new PictureCollection(files.Select(f => new Picture(f)).ToList());
        }

        public PictureCollection Pictures { get; private set; }

        public void Dispose()
        {
        }
    }

    public sealed class PictureCollection
    {
        readonly IList<Picture> _pictures;

        internal PictureCollection(IList<Picture> pictures)
        {
            _pictures = pictures;
        }

        public int Count
        {
            get { return _pictures.Count; }
        }

        public Picture this[int index]
        {
            get { return _pictures[index]; }
        }
    }

    /// <summary>
    /// Picture here holds only a file path and offers only GetThumbnail, while the XNA Picture also
    /// exposes its name, date, size, album and the full image through GetImage.
    /// </summary>
    public sealed class Picture
    {
        readonly string _path;

        internal Picture(string path)
        {
            _path = path;
        }

        /// <summary>The thumbnail is the picture file itself.</summary>
        public Stream GetThumbnail()
        {
            return new MemoryStream(File.ReadAllBytes(_path));
        }
    }
}
