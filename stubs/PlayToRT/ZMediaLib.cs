// Stand-in for the phone's native media library (PlayToRT.ZMediaLibRT and its enums), which
// ZMediaLibAdapter wraps: the pictures, music, playlists and videos of the folder named by
// PHONE_MEDIA (laid out as ZMediaLibCatalog.cs says), with ids from a sorted scan, lists handed
// out by handle, attributes read from the files (a WAV or MP3 song's or an MP4 video's duration
// from its header), and the native 2-call protocol for strings and thumbnails (a zero-length
// buffer returns the needed length).
using System;
using System.Collections.Generic;
using System.IO;

namespace PlayToRT
{
    public enum ZMediaLibFolderType
    {
        Folder_Picture
    }

    public enum ZMediaLibListType
    {
        MyList_FoldersInFolder,
        MyList_PicsInFolder,
        MyList_AllVideo,
        PredefinedList_FavoritePics,
        MyList_ArtistsInFolder,
        MyList_AlbumsByArtist,
        MyList_SongsInAlbum,
        MyList_AllPlaylists,
        MyList_MediaItemsInPlaylist
    }

    public enum ZMediaLibItemIntAttribute
    {
        AppMetaData_isHidden,
        Person_DisplayWidth,
        Person_DisplayHeight,
        Audio_Duration,
        File_Size,
        Common_FormatCode,
        Person_AudioBitrate,
        Media_Bitrate,
        Audio_AudioType
    }

    public enum ZMediaLibItemStringAttribute
    {
        File_Name,
        Common_Name,
        Audio_ArtPath,
        Gallery_ThumbnailPath,
        File_AbsolutePath,
        Audio_Genre,
        Audio_Artist
    }

    public enum ZMediaLibItemDateTimeAttribute
    {
        File_DateCreated,
        File_DateModified
    }

    public enum ZMediaLibItemThumbType
    {
        Thumb_Normal
    }

    /// <summary>Bits of the AppMetaData_isHidden attribute.</summary>
    [Flags]
    public enum Hidden_flags
    {
        FLAG_ITEM_HIDDEN = 0x1
    }

    public sealed class ZMediaLibRT
    {
        const int NotFound = unchecked((int)0x80070490);
        const int InvalidArg = unchecked((int)0x80070057);
        const int InsufficientBuffer = unchecked((int)0x8007007A);

        readonly object _lock = new object();
        readonly Dictionary<uint, uint[]> _lists = new Dictionary<uint, uint[]>();
        uint _nextList = 1;
        ZMediaLibCatalog _catalog;

        /// <summary>The library is the PHONE_MEDIA folder as it is at this instance's first call.</summary>
        ZMediaLibCatalog Catalog
        {
            get
            {
                lock (_lock)
                {
                    if (_catalog == null)
                    {
                        _catalog = ZMediaLibCatalog.Scan(Environment.GetEnvironmentVariable("PHONE_MEDIA"));
                    }
                    return _catalog;
                }
            }
        }

        public int ZMediaLibGetSpecialFolder(ZMediaLibFolderType folder, out uint folderId)
        {
            ZMediaLibItem pictures = Catalog.Pictures;
            folderId = pictures == null ? 0 : pictures.Id;
            return pictures == null ? NotFound : 0;
        }

        public int ZMediaLibCreateList(ZMediaLibListType type, uint parentId, out uint listId)
        {
            listId = 0;
            ZMediaLibCatalog catalog = Catalog;
            ZMediaLibItem parent = catalog.Find(parentId);
            List<ZMediaLibItem> members;
            switch (type)
            {
                case ZMediaLibListType.MyList_AllVideo:
                    members = catalog.Videos;
                    break;
                case ZMediaLibListType.PredefinedList_FavoritePics:
                    members = catalog.Favorites;
                    break;
                case ZMediaLibListType.MyList_ArtistsInFolder:
                    members = catalog.Artists;
                    break;
                case ZMediaLibListType.MyList_AllPlaylists:
                    members = catalog.Playlists;
                    break;
                case ZMediaLibListType.MyList_FoldersInFolder:
                    members = Of(parent, ZMediaLibItemKind.PictureFolder, true);
                    break;
                case ZMediaLibListType.MyList_PicsInFolder:
                    members = Of(parent, ZMediaLibItemKind.PictureFolder, false);
                    break;
                case ZMediaLibListType.MyList_AlbumsByArtist:
                    members = Of(parent, ZMediaLibItemKind.Artist, true);
                    break;
                case ZMediaLibListType.MyList_SongsInAlbum:
                    members = Of(parent, ZMediaLibItemKind.Album, false);
                    break;
                case ZMediaLibListType.MyList_MediaItemsInPlaylist:
                    members = Of(parent, ZMediaLibItemKind.Playlist, false);
                    break;
                default:
                    members = null;
                    break;
            }
            if (members == null)
            {
                return InvalidArg;
            }
            uint[] ids = members.ConvertAll(m => m.Id).ToArray();
            lock (_lock)
            {
                listId = _nextList++;
                _lists[listId] = ids;
            }
            return 0;
        }

        /// <summary>The folders or the items of a parent of the given kind; null for any other parent.</summary>
        static List<ZMediaLibItem> Of(ZMediaLibItem parent, ZMediaLibItemKind kind, bool folders)
        {
            if (parent == null || parent.Kind != kind)
            {
                return null;
            }
            return folders ? parent.Folders : parent.Items;
        }

        public int ZMediaListGetItemCount(uint listId, out uint count)
        {
            uint[] ids = List(listId);
            count = ids == null ? 0 : (uint)ids.Length;
            return ids == null ? NotFound : 0;
        }

        /// <summary>Copies at most count ids, from startIndex on, into ids.</summary>
        public int ZMediaListGetItems(uint listId, uint startIndex, uint[] ids, uint count, out uint resultCount)
        {
            resultCount = 0;
            uint[] list = List(listId);
            if (list == null)
            {
                return NotFound;
            }
            while (resultCount < count && resultCount < ids.Length && startIndex + resultCount < list.Length)
            {
                ids[resultCount] = list[startIndex + resultCount];
                resultCount++;
            }
            return 0;
        }

        public int ZMediaListRelease(uint listId)
        {
            lock (_lock)
            {
                return _lists.Remove(listId) ? 0 : NotFound;
            }
        }

        uint[] List(uint listId)
        {
            lock (_lock)
            {
                uint[] ids;
                _lists.TryGetValue(listId, out ids);
                return ids;
            }
        }

        public int ZMediaLibGetItemIntAttribute(uint mediaId, ZMediaLibItemIntAttribute attr, out int value)
        {
            value = 0;
            ZMediaLibItem item = Catalog.Find(mediaId);
            if (item == null)
            {
                return NotFound;
            }
            int? found = null;
            switch (attr)
            {
                case ZMediaLibItemIntAttribute.AppMetaData_isHidden:
                    found = item.Hidden ? (int)Hidden_flags.FLAG_ITEM_HIDDEN : 0;
                    break;
                case ZMediaLibItemIntAttribute.Person_DisplayWidth:
                case ZMediaLibItemIntAttribute.Person_DisplayHeight:
                    int width, height;
                    if (item.Kind == ZMediaLibItemKind.Picture && ZMediaLibHeaders.ReadImageSize(item.Path, out width, out height))
                    {
                        found = attr == ZMediaLibItemIntAttribute.Person_DisplayWidth ? width : height;
                    }
                    break;
                case ZMediaLibItemIntAttribute.Audio_Duration:
                case ZMediaLibItemIntAttribute.Person_AudioBitrate:
                case ZMediaLibItemIntAttribute.Media_Bitrate:
                    int duration, bitrate;
                    if ((item.Kind == ZMediaLibItemKind.Song || item.Kind == ZMediaLibItemKind.Video)
                        && (ZMediaLibHeaders.ReadWave(item.Path, out duration, out bitrate)
                            || (item.FormatCode == 0x3009 && ZMediaLibHeaders.ReadMpegAudio(item.Path, out duration, out bitrate))
                            || ZMediaLibHeaders.ReadIsoMedia(item.Path, out duration, out bitrate)))
                    {
                        found = attr == ZMediaLibItemIntAttribute.Audio_Duration ? duration : bitrate;
                    }
                    break;
                case ZMediaLibItemIntAttribute.File_Size:
                    if (!item.IsFolder)
                    {
                        found = (int)new FileInfo(item.Path).Length;
                    }
                    break;
                case ZMediaLibItemIntAttribute.Common_FormatCode:
                    found = item.FormatCode;
                    break;
            }
            if (found == null)
            {
                return NotFound;
            }
            value = found.Value;
            return 0;
        }

        /// <summary>
        /// 2-call protocol: with a zero-length buffer, returns 0 and the needed length (the text
        /// and its terminating NUL); then fills a buffer at least that long.
        /// </summary>
        public int ZMediaLibGetItemStringAttribute(uint mediaId, ZMediaLibItemStringAttribute attr, char[] buffer, uint bufferLength, out uint requiredLength)
        {
            requiredLength = 0;
            ZMediaLibItem item = Catalog.Find(mediaId);
            string text = item == null ? null : StringOf(item, attr);
            if (text == null)
            {
                return NotFound;
            }
            requiredLength = (uint)text.Length + 1;
            if (bufferLength == 0)
            {
                return 0;
            }
            if (bufferLength < requiredLength || buffer.Length < requiredLength)
            {
                return InsufficientBuffer;
            }
            text.CopyTo(0, buffer, 0, text.Length);
            buffer[text.Length] = '\0';
            return 0;
        }

        static string StringOf(ZMediaLibItem item, ZMediaLibItemStringAttribute attr)
        {
            switch (attr)
            {
                case ZMediaLibItemStringAttribute.File_Name:
                    return Path.GetFileName(item.Path);
                case ZMediaLibItemStringAttribute.Common_Name:
                    return item.IsFolder ? Path.GetFileName(item.Path) : Path.GetFileNameWithoutExtension(item.Path);
                case ZMediaLibItemStringAttribute.File_AbsolutePath:
                    return item.Path;
                case ZMediaLibItemStringAttribute.Gallery_ThumbnailPath:
                    return item.ThumbnailPath;
                case ZMediaLibItemStringAttribute.Audio_ArtPath:
                    return item.Kind == ZMediaLibItemKind.Album || item.Kind == ZMediaLibItemKind.Song ? item.ThumbnailPath : null;
                case ZMediaLibItemStringAttribute.Audio_Artist:
                    ZMediaLibItem artist = item;
                    while (artist != null && artist.Kind != ZMediaLibItemKind.Artist)
                    {
                        artist = artist.Parent;
                    }
                    return artist == null ? null : Path.GetFileName(artist.Path);
                default:
                    // The folder holds no genre.
                    return null;
            }
        }

        /// <summary>A Windows FILETIME (UTC) of the file or folder.</summary>
        public int ZMediaLibGetItemDateTimeAttribute(uint mediaId, ZMediaLibItemDateTimeAttribute attr, out ulong value)
        {
            value = 0;
            ZMediaLibItem item = Catalog.Find(mediaId);
            if (item == null)
            {
                return NotFound;
            }
            FileSystemInfo info = item.IsFolder ? new DirectoryInfo(item.Path) : new FileInfo(item.Path);
            DateTime time = attr == ZMediaLibItemDateTimeAttribute.File_DateCreated ? info.CreationTimeUtc : info.LastWriteTimeUtc;
            value = (ulong)time.ToFileTimeUtc();
            return 0;
        }

        /// <summary>The first picture of the folder, or else of its sub-folders in order.</summary>
        public int ZMediaLibGetCoverImage(uint folderId, out uint coverMediaId)
        {
            ZMediaLibItem folder = Catalog.Find(folderId);
            ZMediaLibItem cover = folder == null || folder.Kind != ZMediaLibItemKind.PictureFolder ? null : folder.Cover;
            coverMediaId = cover == null ? 0 : cover.Id;
            return cover == null ? NotFound : 0;
        }

        /// <summary>
        /// The bytes of the picture (or of a music album's art), by the same 2-call protocol as
        /// the strings.
        /// </summary>
        public int ZMediaLibGetItemThumbnail(uint mediaId, ZMediaLibItemThumbType type, byte[] buffer, uint bufferLength, out uint requiredSize)
        {
            requiredSize = 0;
            ZMediaLibItem item = Catalog.Find(mediaId);
            string path = item == null ? null : item.ThumbnailPath;
            if (path == null)
            {
                return NotFound;
            }
            byte[] bytes = File.ReadAllBytes(path);
            requiredSize = (uint)bytes.Length;
            if (bufferLength == 0)
            {
                return 0;
            }
            if (bufferLength < requiredSize || buffer.Length < requiredSize)
            {
                return InsufficientBuffer;
            }
            Array.Copy(bytes, buffer, bytes.Length);
            return 0;
        }
    }
}
