// Stand-in for the index of the phone's native media library: the folder named by PHONE_MEDIA,
// scanned in sorted order so the same tree always gets the same ids (1 up; 0 is never an item).
//   Pictures/                the Pictures special folder: sub-folders are albums, image files pictures
//   Pictures/favorites.txt   favourite pictures, one path relative to Pictures/ a line
//   Music/<artist>/<album>/  songs (audio files); the album's first image file is its art
//   Playlists/*.m3u          songs by path relative to Music/ ('#' lines are comments)
//   Videos/                  video files, sub-folders included
// A name starting with '.' is hidden, and so is everything inside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PlayToRT
{
    internal enum ZMediaLibItemKind
    {
        PictureFolder,
        Picture,
        Artist,
        Album,
        Song,
        Playlist,
        Video
    }

    internal sealed class ZMediaLibItem
    {
        public ZMediaLibItem(uint id, ZMediaLibItemKind kind, string path, ZMediaLibItem parent)
        {
            Id = id;
            Kind = kind;
            Path = path;
            Parent = parent;
            Hidden = System.IO.Path.GetFileName(path).StartsWith(".") || (parent != null && parent.Hidden);
            Folders = new List<ZMediaLibItem>();
            Items = new List<ZMediaLibItem>();
        }

        public uint Id { get; private set; }
        public ZMediaLibItemKind Kind { get; private set; }
        public string Path { get; private set; }
        public ZMediaLibItem Parent { get; private set; }
        public bool Hidden { get; set; }

        /// <summary>Sub-folders of a picture folder, albums of an artist.</summary>
        public List<ZMediaLibItem> Folders { get; private set; }

        /// <summary>Pictures of a folder, songs of an album or of a playlist.</summary>
        public List<ZMediaLibItem> Items { get; private set; }

        /// <summary>A music album's art: its first image file, or null.</summary>
        public string ArtPath { get; set; }

        /// <summary>The PTP/MTP format code of a file, by its extension; null for a folder or a playlist.</summary>
        public int? FormatCode { get; set; }

        public bool IsFolder
        {
            get { return Kind == ZMediaLibItemKind.PictureFolder || Kind == ZMediaLibItemKind.Artist || Kind == ZMediaLibItemKind.Album; }
        }

        /// <summary>The picture of a picture folder that stands for it.</summary>
        public ZMediaLibItem Cover
        {
            get
            {
                if (Items.Count > 0)
                {
                    return Items[0];
                }
                return Folders.Select(f => f.Cover).FirstOrDefault(c => c != null);
            }
        }

        /// <summary>
        /// The file shown for the item: a picture itself, a folder's cover, a song's or album's
        /// art; null for the others.
        /// </summary>
        public string ThumbnailPath
        {
            get
            {
                switch (Kind)
                {
                    case ZMediaLibItemKind.Picture:
                        return Path;
                    case ZMediaLibItemKind.PictureFolder:
                        ZMediaLibItem cover = Cover;
                        return cover == null ? null : cover.Path;
                    case ZMediaLibItemKind.Album:
                        return ArtPath;
                    case ZMediaLibItemKind.Song:
                        return Parent.ArtPath;
                    default:
                        return null;
                }
            }
        }
    }

    internal sealed class ZMediaLibCatalog
    {
        static readonly Dictionary<string, int> _pictureFormats = new Dictionary<string, int>
        {
            { ".jpg", 0x3801 }, { ".jpeg", 0x3801 }, { ".bmp", 0x3804 }, { ".gif", 0x3807 }, { ".png", 0x380B },
            { ".tif", 0x380D }, { ".tiff", 0x380D }, { ".jp2", 0x380F }, { ".jpx", 0x3810 }
        };
        static readonly Dictionary<string, int> _audioFormats = new Dictionary<string, int>
        {
            { ".aif", 0x3007 }, { ".aiff", 0x3007 }, { ".wav", 0x3008 }, { ".mp3", 0x3009 }, { ".m4a", 0xB215 },
            { ".wma", 0xB901 }, { ".ogg", 0xB902 }, { ".aac", 0xB903 }, { ".aa", 0xB904 }, { ".aax", 0xB301 },
            { ".flac", 0xB906 }, { ".3gp", 0xB907 }
        };
        static readonly Dictionary<string, int> _videoFormats = new Dictionary<string, int>
        {
            { ".avi", 0x300A }, { ".mpg", 0x300B }, { ".mpeg", 0x300B }, { ".asf", 0x300C }, { ".m4v", 0xB216 },
            { ".wmv", 0xB981 }, { ".mp4", 0xB982 }, { ".3gp", 0xB984 }
        };

        readonly List<ZMediaLibItem> _items = new List<ZMediaLibItem>();

        public ZMediaLibCatalog()
        {
            Videos = new List<ZMediaLibItem>();
            Favorites = new List<ZMediaLibItem>();
            Artists = new List<ZMediaLibItem>();
            Playlists = new List<ZMediaLibItem>();
        }

        /// <summary>The Pictures special folder, null when there is none.</summary>
        public ZMediaLibItem Pictures { get; private set; }
        public List<ZMediaLibItem> Videos { get; private set; }
        public List<ZMediaLibItem> Favorites { get; private set; }
        public List<ZMediaLibItem> Artists { get; private set; }
        public List<ZMediaLibItem> Playlists { get; private set; }

        public ZMediaLibItem Find(uint id)
        {
            return id >= 1 && id <= _items.Count ? _items[(int)id - 1] : null;
        }

        /// <summary>An empty library when root is not set or not a folder.</summary>
        public static ZMediaLibCatalog Scan(string root)
        {
            var catalog = new ZMediaLibCatalog();
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                return catalog;
            }
            root = Path.GetFullPath(root);
            string pictures = Path.Combine(root, "Pictures");
            if (Directory.Exists(pictures))
            {
                catalog.Pictures = catalog.ScanPictureFolder(pictures, null);
                catalog.ReadFavorites(Path.Combine(pictures, "favorites.txt"));
            }
            string music = Path.Combine(root, "Music");
            if (Directory.Exists(music))
            {
                foreach (string artistPath in Sorted(Directory.GetDirectories(music)))
                {
                    ZMediaLibItem artist = catalog.Add(ZMediaLibItemKind.Artist, artistPath, null);
                    catalog.Artists.Add(artist);
                    foreach (string albumPath in Sorted(Directory.GetDirectories(artistPath)))
                    {
                        ZMediaLibItem album = catalog.Add(ZMediaLibItemKind.Album, albumPath, artist);
                        artist.Folders.Add(album);
                        string[] files = Sorted(Directory.GetFiles(albumPath));
                        album.ArtPath = files.FirstOrDefault(f => _pictureFormats.ContainsKey(Extension(f)));
                        album.Items.AddRange(catalog.AddFiles(ZMediaLibItemKind.Song, files, _audioFormats, album));
                    }
                }
            }
            string playlists = Path.Combine(root, "Playlists");
            if (Directory.Exists(playlists))
            {
                foreach (string file in Sorted(Directory.GetFiles(playlists, "*.m3u")))
                {
                    ZMediaLibItem playlist = catalog.Add(ZMediaLibItemKind.Playlist, file, null);
                    catalog.Playlists.Add(playlist);
                    playlist.Items.AddRange(catalog.Resolve(music, file, ZMediaLibItemKind.Song));
                }
            }
            string videos = Path.Combine(root, "Videos");
            if (Directory.Exists(videos))
            {
                catalog.ScanVideos(videos, false);
            }
            return catalog;
        }

        ZMediaLibItem ScanPictureFolder(string path, ZMediaLibItem parent)
        {
            ZMediaLibItem folder = Add(ZMediaLibItemKind.PictureFolder, path, parent);
            foreach (string sub in Sorted(Directory.GetDirectories(path)))
            {
                folder.Folders.Add(ScanPictureFolder(sub, folder));
            }
            folder.Items.AddRange(AddFiles(ZMediaLibItemKind.Picture, Sorted(Directory.GetFiles(path)), _pictureFormats, folder));
            return folder;
        }

        /// <summary>Videos of the folder itself first, then those of its sub-folders.</summary>
        void ScanVideos(string path, bool hidden)
        {
            foreach (ZMediaLibItem video in AddFiles(ZMediaLibItemKind.Video, Sorted(Directory.GetFiles(path)), _videoFormats, null))
            {
                video.Hidden |= hidden;
                Videos.Add(video);
            }
            foreach (string sub in Sorted(Directory.GetDirectories(path)))
            {
                ScanVideos(sub, hidden || Path.GetFileName(sub).StartsWith("."));
            }
        }

        List<ZMediaLibItem> AddFiles(ZMediaLibItemKind kind, string[] files, Dictionary<string, int> formats, ZMediaLibItem parent)
        {
            var added = new List<ZMediaLibItem>();
            foreach (string file in files)
            {
                int format;
                if (formats.TryGetValue(Extension(file), out format))
                {
                    ZMediaLibItem item = Add(kind, file, parent);
                    item.FormatCode = format;
                    added.Add(item);
                }
            }
            return added;
        }

        ZMediaLibItem Add(ZMediaLibItemKind kind, string path, ZMediaLibItem parent)
        {
            var item = new ZMediaLibItem((uint)_items.Count + 1, kind, path, parent);
            _items.Add(item);
            return item;
        }

        void ReadFavorites(string file)
        {
            if (File.Exists(file))
            {
                Favorites.AddRange(Resolve(Pictures.Path, file, ZMediaLibItemKind.Picture));
            }
        }

        /// <summary>The items of the given kind that the lines of a list file name, in its order.</summary>
        List<ZMediaLibItem> Resolve(string baseFolder, string listFile, ZMediaLibItemKind kind)
        {
            var found = new List<ZMediaLibItem>();
            foreach (string raw in File.ReadAllLines(listFile))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string path = Path.GetFullPath(Path.Combine(baseFolder, line.Replace('\\', '/')));
                ZMediaLibItem item = _items.Find(i => i.Kind == kind && i.Path == path);
                if (item != null)
                {
                    found.Add(item);
                }
            }
            return found;
        }

        static string Extension(string path)
        {
            return Path.GetExtension(path).ToLowerInvariant();
        }

        static string[] Sorted(string[] paths)
        {
            Array.Sort(paths, StringComparer.Ordinal);
            return paths;
        }
    }
}
