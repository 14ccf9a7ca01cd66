/*
 * Builds in-memory indexes of a media library through an adapter and answers id-based queries from
 * them. After construction, each Generate*Cache method walks adapter lists once, guarded by a
 * flag, and fills flat per-type lists plus parent/child links. GetAllItems and GetItems then
 * return id arrays, and the per-item getters find the object with FetchMediaItem and fetch a
 * missing attribute from the adapter, storing it on the object for later calls. Close empties the
 * lists but leaves the flags and rootFolder as they are, so a later Generate call returns without
 * rebuilding.
 */
using System;
using System.Collections.Generic;
using PlayToLibrary;
using PlayToLibrary.Utils;
using PlayToRT;

namespace PriviDor.DataModel
{
    public partial class ZMediaManager : IZmediaInterface
    {
        /// <summary>
        /// All library access goes through this adapter, which the constructor lets a caller
        /// replace.
        /// </summary>
        private IZMediaLibAdapter adapter;
        /// <summary>
        /// Flat index of every photo found in any album, including the loose-photo album;
        /// FetchMediaItem searches these flat lists, not the trees.
        /// </summary>
        private List<PictureItem> picturesList;
        /// <summary>
        /// Favorites get their own PictureItem objects, so an id present here and in picturesList
        /// has two separate attribute caches.
        /// </summary>
        private List<PictureItem> favoriteList;
        private List<PictureAlbumItem> pictureAlbumList;
        private List<VideoItem> videoList;
        private List<SongItem> songList;
        private List<AlbumItem> albumList;
        private List<ArtistItem> artistList;
        private List<PlaylistItem> playlistList;
        /// <summary>
        /// Synthetic album with Id 0 whose AlbumItems are the top-level albums; it stays null until
        /// the picture folder is found, and it is not itself in pictureAlbumList.
        /// </summary>
        private PictureAlbumItem rootFolder;
        /// <summary>
        /// Each flag is set before its discovery runs, so each Generate method does its work at
        /// most once per instance, even if that run finds nothing.
        /// </summary>
        private bool imageCacheGenerated = false;
        private bool audioCacheGenerated = false;
        private bool videoCacheGenerated = false;

        /// <summary>
        /// A null adapter is replaced with a new ZMediaLibAdapter, so adapter is never null
        /// afterwards.
        /// </summary>
        private void initialize(IZMediaLibAdapter replacementAdapter)
        {
            adapter = replacementAdapter ?? new ZMediaLibAdapter();

            picturesList = new List<PictureItem>();
            favoriteList = new List<PictureItem>();
            pictureAlbumList = new List<PictureAlbumItem>();
            videoList = new List<VideoItem>();
            songList = new List<SongItem>();
            albumList = new List<AlbumItem>();
            artistList = new List<ArtistItem>();
            playlistList = new List<PlaylistItem>();
        }

        public ZMediaManager(IZMediaLibAdapter replacementAdapter = null)
        {
            initialize(replacementAdapter);
        }

        public void Init()
        {
        }

        /// <summary>
        /// rootFolder and the three flags are not reset here, so GetRootAlbums keeps returning ids
        /// after Close.
        /// </summary>
        public void Close()
        {
            favoriteList.Clear();
            pictureAlbumList.Clear();
            picturesList.Clear();
            videoList.Clear();
            songList.Clear();
            albumList.Clear();
            artistList.Clear();
            playlistList.Clear();
        }

        public void GenerateImageCache()
        {
            if (imageCacheGenerated)
            {
                return;
            }
            imageCacheGenerated = true;

            // Folder discovery runs before favorites, but the two fill separate lists and do not
            // depend on each other.
            DiscoverPictureFolderHierarchy();
            GenerateFavoritePictureItemsCache();
        }

        /// <summary>
        /// Playlists are built after songs because GeneratePlaylistCache looks each playlist entry
        /// up in songList; reversing the order would leave every playlist empty.
        /// </summary>
        public void GenerateAudioCache()
        {
            if (audioCacheGenerated)
            {
                return;
            }
            audioCacheGenerated = true;

            GenerateAudioItemCache();
            GeneratePlaylistCache();
        }

        public void GenerateVideoCache()
        {
            if (videoCacheGenerated)
            {
                return;
            }
            videoCacheGenerated = true;

            GenerateVideoItemsCache();
        }

        /// <summary>
        /// Copies ids in list order. A type without a case, or a cache not yet generated, yields an
        /// empty array; for example, asking for Song before GenerateAudioCache gives length 0.
        /// </summary>
        public UInt32[] GetAllItems(MediaType type)
        {
            UInt32[] items;

            switch (type)
            {
                case MediaType.Photo:
                    items = new UInt32[picturesList.Count];
                    for (int index = 0; index < items.Length; ++index)
                    {
                        items[index] = picturesList[index].Id;
                    }
                    break;
                case MediaType.PhotoAlbum:
                    items = new UInt32[pictureAlbumList.Count];
                    for (int index = 0; index < items.Length; ++index)
                    {
                        items[index] = pictureAlbumList[index].Id;
                    }
                    break;
                case MediaType.Video:
                    items = new UInt32[videoList.Count];
                    for (int index = 0; index < items.Length; ++index)
                    {
                        items[index] = videoList[index].Id;
                    }
                    break;
                case MediaType.Favorite:
                    items = new UInt32[favoriteList.Count];
                    for (int index = 0; index < items.Length; ++index)
                    {
                        items[index] = favoriteList[index].Id;
                    }
                    break;
                case MediaType.Song:
                    items = new UInt32[songList.Count];
                    for (int index = 0; index < items.Length; ++index)
                    {
                        items[index] = songList[index].Id;
                    }
                    break;
                case MediaType.Album:
                    items = new UInt32[albumList.Count];
                    for (int index = 0; index < items.Length; ++index)
                    {
                        items[index] = albumList[index].Id;
                    }
                    break;
                case MediaType.Artist:
                    items = new UInt32[artistList.Count];
                    for (int index = 0; index < items.Length; ++index)
                    {
                        items[index] = artistList[index].Id;
                    }
                    break;
                case MediaType.Playlist:
                    items = new UInt32[playlistList.Count];
                    for (int index = 0; index < items.Length; ++index)
                    {
                        items[index] = playlistList[index].Id;
                    }
                    break;
                default:
                    items = new UInt32[0];
                    break;
            }
            return items;
        }

        /// <summary>
        /// Resolves the parent through FetchMediaItem, then copies ids from one of its child lists.
        /// Supported pairs are PhotoAlbum to Photo or PhotoAlbum, Album to Song, Playlist to Song,
        /// and Artist to Song or Album; any other pair or an unknown parent id returns an empty
        /// array. Example: an artist with two visible albums asked for Album returns those two
        /// album ids.
        /// </summary>
        public UInt32[] GetItems(MediaType inType, UInt32 mediaId, MediaType outType)
        {
            UInt32[] items = new UInt32[0];
            MediaItem inItem = FetchMediaItem(inType, mediaId);

            if (inItem != null)
            {
                switch (inType)
                {
                    case MediaType.PhotoAlbum:
                        // The cast matches because FetchMediaItem looks up PhotoAlbum ids only in
                        // pictureAlbumList; the other branches rely on the same pairing.
                        PictureAlbumItem picAlbum = inItem as PictureAlbumItem;
                        switch (outType)
                        {
                            case MediaType.Photo:
                                items = new UInt32[picAlbum.PhotoItems.Count];
                                for (int index = 0; index < items.Length; ++index)
                                {
                                    items[index] = picAlbum.PhotoItems[index].Id;
                                }
                                break;

                            case MediaType.PhotoAlbum:
                                items = new UInt32[picAlbum.AlbumItems.Count];
                                for (int index = 0; index < items.Length; ++index)
                                {
                                    items[index] = picAlbum.AlbumItems[index].Id;
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                    case MediaType.Album:
                        AlbumItem album = inItem as AlbumItem;
                        switch (outType)
                        {
                            case MediaType.Song:
                                items = new UInt32[album.SongItems.Count];
                                for (int index = 0; index < items.Length; ++index)
                                {
                                    items[index] = album.SongItems[index].Id;
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                    case MediaType.Playlist:
                        PlaylistItem playlist = inItem as PlaylistItem;
                        switch (outType)
                        {
                            case MediaType.Song:
                                items = new UInt32[playlist.SongItems.Count];
                                for (int index = 0; index < items.Length; ++index)
                                {
                                    items[index] = playlist.SongItems[index].Id;
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                    case MediaType.Artist:
                        ArtistItem artist = inItem as ArtistItem;
                        switch (outType)
                        {
                            case MediaType.Song:
                                items = new UInt32[artist.SongItems.Count];
                                for (int index = 0; index < items.Length; ++index)
                                {
                                    items[index] = artist.SongItems[index].Id;
                                }
                                break;
                            case MediaType.Album:
                                items = new UInt32[artist.AlbumItems.Count];
                                for (int index = 0; index < items.Length; ++index)
                                {
                                    items[index] = artist.AlbumItems[index].Id;
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }

            return items;
        }

        public UInt32[] GetRootAlbums()
        {
            // rootFolder is null until GenerateImageCache finds the picture folder, so this
            // returns an empty array before then.
            if (rootFolder != null && rootFolder.AlbumItems != null)
            {
                UInt32[] roots = new UInt32[rootFolder.AlbumItems.Count];
                for (int index = 0; index < roots.Length; ++index)
                {
                    roots[index] = rootFolder.AlbumItems[index].Id;
                }
                return roots;
            }
            return new UInt32[0];
        }

        /// <summary>
        /// The creation time is fetched only while the cached value is 0; a library that reports 0
        /// is queried again on every call.
        /// </summary>
        public Int64 GetItemFileTime(MediaType type, UInt32 mediaId)
        {
            MediaItem item = FetchMediaItem(type, mediaId);

            if (item != null)
            {
                if (0 == item.Filetime)
                {
                    UInt64 value;
                    adapter.ZMediaLibGetItemDateTimeAttribute(mediaId, ZMediaLibItemDateTimeAttribute.File_DateCreated, out value);
                    // Unchecked cast: a library value above Int64.MaxValue would come back
                    // negative.
                    item.Filetime = (Int64)value;
                }
                return item.Filetime;
            }

            return 0;
        }

        /// <summary>
        /// Not cached and not tied to the item caches: the file name is read straight from the
        /// library each time, and an unread attribute gives an empty string.
        /// </summary>
        public String GetItemFileName(MediaType type, UInt32 mediaId)
        {
            string fileName;
            GetStringAttribute(mediaId, ZMediaLibItemStringAttribute.File_Name, out fileName);
            return fileName;
        }

        public String GetItemName(MediaType type, UInt32 mediaId)
        {
            MediaItem item = FetchMediaItem(type, mediaId);

            // This check runs before the cached name is used, so an artist whose visible songs
            // were all filtered out returns empty even after its name has been stored.
            if (MediaType.Artist == type)
            {
                UInt32[] items = GetItems(type, mediaId, MediaType.Song);

                if (0 == items.Length)
                {
                    // an artist without songs should not be displayed
                    return String.Empty;
                }
            }

            if (null != item)
            {
                // Common_Name is tried first and its result is kept on the item. If it is blank
                // after trimming, for example "   ", File_Name replaces it and is cached instead.
                if (String.IsNullOrEmpty(item.Name))
                {
                    string name;
                    GetStringAttribute(mediaId, ZMediaLibItemStringAttribute.Common_Name, out name);
                    item.Name = name;
                }

                if (String.IsNullOrEmpty(item.Name.Trim()))
                {
                    // fall back to the file name when the common name is blank
                    string name;
                    GetStringAttribute(mediaId, ZMediaLibItemStringAttribute.File_Name, out name);
                    item.Name = name;
                }

                return item.Name;
            }
            return String.Empty;
        }

        /// <summary>
        /// Cached in Thumb after the first fetch. If the library reports a size of 0, Thumb stays
        /// empty and the next call fetches again.
        /// </summary>
        public Byte[] GetItemThumbnail(MediaType type, UInt32 mediaId)
        {
            MediaItem item = FetchMediaItem(type, mediaId);

            if (item != null)
            {
                if (item.Thumb.Length == 0)
                {
                    UInt32 thumbMediaId = mediaId;
                    // A picture album has no image of its own, so its cover image id is used for
                    // the thumbnail request.
                    if ((MediaType.PhotoAlbum == type))
                    {
                        adapter.ZMediaLibGetCoverImage(mediaId, out thumbMediaId);
                    }
                    Byte[] buf = new Byte[0];
                    UInt32 size;

                    // First call with a zero-length buffer only reports the needed size; the
                    // second call fills a buffer of that size.
                    adapter.ZMediaLibGetItemThumbnail(thumbMediaId, ZMediaLibItemThumbType.Thumb_Normal, buf, (UInt32)buf.Length, out size);

                    buf = new Byte[size];

                    adapter.ZMediaLibGetItemThumbnail(thumbMediaId, ZMediaLibItemThumbType.Thumb_Normal, buf, (UInt32)buf.Length, out size);

                    item.Thumb = buf;
                }
                return item.Thumb;
            }
            return new Byte[0];
        }

        /// <summary>
        /// Reads Audio_ArtPath for any type and caches it on the item; an empty result is fetched
        /// again next time.
        /// </summary>
        public String GetItemArtPath(MediaType type, UInt32 mediaId)
        {
            MediaItem item = FetchMediaItem(type, mediaId);

            if (item != null)
            {
                if (String.IsNullOrEmpty(item.Artpath))
                {
                    string artPath;
                    GetStringAttribute(mediaId, ZMediaLibItemStringAttribute.Audio_ArtPath, out artPath);
                    item.Artpath = artPath;
                }
                return item.Artpath;
            }
            return String.Empty;
        }

        /// <summary>
        /// Same lazy pattern with the gallery thumbnail path, cached in ArtpathSmall.
        /// </summary>
        public String GetItemThumbPath(MediaType type, UInt32 mediaId)
        {
            MediaItem item = FetchMediaItem(type, mediaId);

            if (item != null)
            {
                if (String.IsNullOrEmpty(item.ArtpathSmall))
                {
                    string artpathSmall;
                    GetStringAttribute(mediaId, ZMediaLibItemStringAttribute.Gallery_ThumbnailPath, out artpathSmall);
                    item.ArtpathSmall = artpathSmall;
                }
                return item.ArtpathSmall;
            }
            return String.Empty;
        }

        /// <summary>
        /// Only Photo and Favorite items have a width; any other type returns 0 without touching
        /// the adapter.
        /// </summary>
        public UInt32 GetItemDisplayWidth(MediaType type, UInt32 mediaId)
        {
            if (MediaType.Photo == type || MediaType.Favorite == type)
            {
                PictureItem item = FetchMediaItem(type, mediaId) as PictureItem;
                if (item != null)
                {
                    if (0 == item.Width)
                    {
                        int width = 0;
                        GetIntAttribute(mediaId, ZMediaLibItemIntAttribute.Person_DisplayWidth, out width);
                        // The signed result is cast to unsigned, so a negative value from the
                        // library would become a very large width.
                        item.Width = (UInt32)width;
                    }
                    return item.Width;
                }
            }
            return 0;
        }

        public UInt32 GetItemDisplayHeight(MediaType type, UInt32 mediaId)
        {
            if (MediaType.Photo == type || MediaType.Favorite == type)
            {
                PictureItem item = FetchMediaItem(type, mediaId) as PictureItem;
                if (item != null)
                {
                    if (0 == item.Height)
                    {
                        int height = 0;
                        GetIntAttribute(mediaId, ZMediaLibItemIntAttribute.Person_DisplayHeight, out height);
                        item.Height = (UInt32)height;
                    }
                    return item.Height;
                }
            }
            return 0;
        }

        public String GetItemFilePath(MediaType type, UInt32 mediaId)
        {
            MediaItem item = FetchMediaItem(type, mediaId);

            if (item != null)
            {
                if (String.IsNullOrEmpty(item.FilePath))
                {
                    string filePath;
                    GetStringAttribute(mediaId, ZMediaLibItemStringAttribute.File_AbsolutePath, out filePath);
                    item.FilePath = filePath;
                }
                return item.FilePath;
            }
            return String.Empty;
        }

        /// <summary>
        /// Songs and videos both read the Audio_Duration attribute; any other type, or an id not in
        /// the cache, returns 0.
        /// </summary>
        public Int32 GetItemDuration(MediaType type, UInt32 mediaId)
        {
            if (MediaType.Song == type)
            {
                SongItem item = FetchMediaItem(type, mediaId) as SongItem;
                if (item != null)
                {
                    if (0 == item.Duration)
                    {
                        int duration;
                        GetIntAttribute(mediaId, ZMediaLibItemIntAttribute.Audio_Duration, out duration);
                        item.Duration = duration;
                    }
                    return item.Duration;
                }
            }
            else if (MediaType.Video == type)
            {
                VideoItem item = FetchMediaItem(type, mediaId) as VideoItem;
                if (item != null)
                {
                    if (0 == item.Duration)
                    {
                        int duration;
                        GetIntAttribute(mediaId, ZMediaLibItemIntAttribute.Audio_Duration, out duration);
                        item.Duration = duration;
                    }
                    return item.Duration;
                }
            }
            return 0;
        }

        /// <summary>
        /// Lazy file size, refetched while the cached value is 0, which also means a truly empty
        /// file is queried every time.
        /// </summary>
        public Int32 GetItemSize(MediaType type, UInt32 mediaId)
        {
            MediaItem item = FetchMediaItem(type, mediaId);

            if (item != null)
            {
                if (0 == item.FileSize)
                {
                    int fileSize;
                    GetIntAttribute(mediaId, ZMediaLibItemIntAttribute.File_Size, out fileSize);
                    item.FileSize = fileSize;
                }
                return item.FileSize;
            }
            return 0;
        }

        /// <summary>
        /// The format code is cached the same way; a code of 0 from the library is never kept.
        /// </summary>
        public Int32 GetItemFileType(MediaType type, UInt32 mediaId)
        {
            MediaItem item = FetchMediaItem(type, mediaId);

            if (item != null)
            {
                if (0 == item.FormatCode)
                {
                    int formatCode;
                    GetIntAttribute(mediaId, ZMediaLibItemIntAttribute.Common_FormatCode, out formatCode);
                    item.FormatCode = formatCode;
                }
                return item.FormatCode;
            }
            return 0;
        }

        /// <summary>
        /// Nonzero only for albums and songs, whose parents are set during audio discovery;
        /// everything else returns 0.
        /// </summary>
        public UInt32 GetItemParentId(MediaType type, uint mediaId)
        {
            MediaItem item = FetchMediaItem(type, mediaId);
            if (item != null)
            {
                return item.ParentId;
            }
            return 0;
        }

        /// <summary>
        /// Returns the first top-level album. Folder albums are added before the loose-photo album,
        /// so this is the first non-empty root folder when one exists, otherwise the loose-photo
        /// album, whose Id is 0.
        /// </summary>
        public UInt32 GetPictureRootId()
        {
            if (rootFolder == null || rootFolder.AlbumItems.Count == 0)
            {
                return 0;
            }
            return rootFolder.AlbumItems[0].Id;
        }

        public String GetItemMusicGenre(MediaType type, UInt32 mediaId)
        {
            String genre = "NA"; // There could be a case that content doesn't have genre property
            if (type == MediaType.Song)
            {
                // GetStringAttribute resets genre to empty when the library has no value, so the
                // check below restores "NA"; non-song types return "NA" without a query.
                GetStringAttribute(mediaId, ZMediaLibItemStringAttribute.Audio_Genre, out genre);
                if (String.IsNullOrEmpty(genre))
                {
                    genre = "NA";
                }
            }
            return genre;
        }

        /// <summary>
        /// Songs and videos read different bitrate attributes, each cached on its own item type.
        /// </summary>
        public Int32 GetItemBitrate(MediaType type, UInt32 mediaId)
        {
            if (MediaType.Song == type)
            {
                SongItem item = FetchMediaItem(type, mediaId) as SongItem;
                if (item != null)
                {
                    if (0 == item.Bitrate)
                    {
                        int bitrate;
                        GetIntAttribute(mediaId, ZMediaLibItemIntAttribute.Person_AudioBitrate, out bitrate);
                        item.Bitrate = bitrate;
                    }
                    return item.Bitrate;
                }
            }
            else if (MediaType.Video == type)
            {
                VideoItem item = FetchMediaItem(type, mediaId) as VideoItem;
                if (item != null)
                {
                    if (0 == item.Bitrate)
                    {
                        int bitrate;
                        GetIntAttribute(mediaId, ZMediaLibItemIntAttribute.Media_Bitrate, out bitrate);
                        item.Bitrate = bitrate;
                    }
                    return item.Bitrate;
                }
            }
            return 0;
        }

        /// <summary>
        /// Not cached: each call asks the adapter, and its return code is discarded.
        /// </summary>
        public Int32 GetAudioType(UInt32 mediaId)
        {
            int audioType;
            GetAudioType(mediaId, out audioType);
            return audioType;
        }

        /// <summary>
        /// Unlike the creation time, the modified time is read fresh on every call and not stored
        /// on any item.
        /// </summary>
        public Int64 GetItemFileTimeModified(uint mediaId)
        {
            UInt64 value = 0;
            GetDateTimeAttribute(mediaId, ZMediaLibItemDateTimeAttribute.File_DateModified, out value);
            return (Int64)value;
        }

        #region Image

        /// <summary>
        /// Runs only when the picture special folder lookup returns 0, which every adapter call
        /// here treats as success. Root sub-folders are discovered recursively and kept only if
        /// they hold photos or kept sub-albums. Photos lying directly in the root go into one
        /// synthetic album with Id 0, added after the folder albums and only when there is at least
        /// one such photo.
        /// </summary>
        private void DiscoverPictureFolderHierarchy()
        {
            UInt32 rootId;
            if (0 == adapter.ZMediaLibGetSpecialFolder(ZMediaLibFolderType.Folder_Picture, out rootId))
            {
                rootFolder = new PictureAlbumItem();
                UInt32 listId;

                // dump all album folder hierarchy
                if (0 == adapter.ZMediaLibCreateList(ZMediaLibListType.MyList_FoldersInFolder, rootId, out listId))
                {
                    UInt32 count;
                    if (0 == adapter.ZMediaListGetItemCount(listId, out count))
                    {
                        UInt32[] rootAlbumIds = new UInt32[count];
                        UInt32 resultCount;
                        if (0 == adapter.ZMediaListGetItems(listId, 0, rootAlbumIds, count, out resultCount))
                        {
                            foreach (UInt32 albumId in rootAlbumIds)
                            {
                                // Recursion is depth-first, so descendants enter pictureAlbumList
                                // before their parent: for root album A with kept child B, B is
                                // added inside DiscoverPictureAlbum(A) and A is added afterwards
                                // here.
                                PictureAlbumItem albumItem = DiscoverPictureAlbum(albumId);
                                if (0 < albumItem.AlbumItems.Count || 0 < albumItem.PhotoItems.Count)
                                {
                                    rootFolder.AlbumItems.Add(albumItem);
                                    pictureAlbumList.Add(albumItem);
                                }
                            }
                        }
                    }
                    // Released inside the creation branch, after the ids are copied out, so every
                    // list created here is released whether or not counting succeeded.
                    adapter.ZMediaListRelease(listId);
                }

                // dump all photos to a just in case album
                if (0 == adapter.ZMediaLibCreateList(ZMediaLibListType.MyList_PicsInFolder, rootId, out listId))
                {
                    UInt32 count;
                    if (0 == adapter.ZMediaListGetItemCount(listId, out count))
                    {
                        UInt32[] rootPhotoIds = new UInt32[count];
                        UInt32 resultCount;
                        // The count guard means an empty root creates no loose-photo album, so
                        // GetPictureRootId never lands on an empty one.
                        if ((0 < count) && (0 == adapter.ZMediaListGetItems(listId, 0, rootPhotoIds, count, out resultCount)))
                        {
                            PictureAlbumItem photoAlbumItem = new PictureAlbumItem();
                            foreach (UInt32 photoId in rootPhotoIds)
                            {
                                PictureItem item = new PictureItem(photoId);
                                picturesList.Add(item);
                                photoAlbumItem.PhotoItems.Add(item);
                            }
                            rootFolder.AlbumItems.Add(photoAlbumItem);
                            pictureAlbumList.Add(photoAlbumItem);
                        }
                    }

                    adapter.ZMediaListRelease(listId);
                }
            }
        }

        /// <summary>
        /// Always returns an album, even an empty one; the caller decides whether to keep it.
        /// Because empty children are not added, an album containing only empty sub-folders also
        /// ends up empty and is dropped by its caller.
        /// </summary>
        private PictureAlbumItem DiscoverPictureAlbum(UInt32 id)
        {
            PictureAlbumItem pictureAlbum = new PictureAlbumItem(id);
            UInt32 listId;

            // add all hierarchy
            if (0 == adapter.ZMediaLibCreateList(ZMediaLibListType.MyList_FoldersInFolder, id, out listId))
            {
                UInt32 count;
                if (0 == adapter.ZMediaListGetItemCount(listId, out count))
                {
                    UInt32[] albumIds = new UInt32[count];
                    UInt32 resultCount;
                    if (0 == adapter.ZMediaListGetItems(listId, 0, albumIds, count, out resultCount))
                    {
                        foreach (UInt32 albumId in albumIds)
                        {
                            PictureAlbumItem albumItem = DiscoverPictureAlbum(albumId);
                            if (0 < albumItem.AlbumItems.Count || 0 < albumItem.PhotoItems.Count)
                            {
                                pictureAlbum.AlbumItems.Add(albumItem);
                                pictureAlbumList.Add(albumItem);
                            }
                        }
                    }
                }
                adapter.ZMediaListRelease(listId);
            }

            // add all photo items
            if (0 == adapter.ZMediaLibCreateList(ZMediaLibListType.MyList_PicsInFolder, id, out listId))
            {
                UInt32 count;
                if (0 == adapter.ZMediaListGetItemCount(listId, out count))
                {
                    UInt32[] photoIds = new UInt32[count];
                    UInt32 resultCount;
                    if (0 == adapter.ZMediaListGetItems(listId, 0, photoIds, count, out resultCount))
                    {
                        foreach (UInt32 photoId in photoIds)
                        {
                            PictureItem item = new PictureItem(photoId);
                            // Photos are indexed as they are found, even inside an album that its
                            // caller later drops.
                            picturesList.Add(item);
                            pictureAlbum.PhotoItems.Add(item);
                        }
                    }
                }
                adapter.ZMediaListRelease(listId);
            }
            return pictureAlbum;
        }

        /// <summary>
        /// Collects every video in the library, skipping hidden ones; the loop is bounded by
        /// resultCount, the number the adapter actually copied.
        /// </summary>
        private void GenerateVideoItemsCache()
        {
            UInt32 listId; 
            UInt32 count = 0;
            UInt32 resultCount = 0;

            if (0 == adapter.ZMediaLibCreateList(ZMediaLibListType.MyList_AllVideo, 0, out listId))
            {
                adapter.ZMediaListGetItemCount(listId, out count);

                if (count > 0)
                {
                    UInt32[] videoIds = new UInt32[count];
                    adapter.ZMediaListGetItems(listId, 0, videoIds, count, out resultCount);

                    for (UInt32 i = 0; i < resultCount; ++i)
                    {
                        Int32 isHidden = 0;
                        // isHidden starts at 0, so if the adapter does not set the hidden bit the
                        // video is kept.
                        adapter.ZMediaLibGetItemIntAttribute(videoIds[i], ZMediaLibItemIntAttribute.AppMetaData_isHidden, out isHidden);

                        // Skip hidden items.
                        if ((isHidden & (int)Hidden_flags.FLAG_ITEM_HIDDEN) == 0)
                        {
                            VideoItem item = new VideoItem(videoIds[i]);
                            videoList.Add(item);
                        }
                    }
                }

                adapter.ZMediaListRelease(listId);
            }
        }

        /// <summary>
        /// Fills favoriteList from the library's favorites list, skipping hidden photos and
        /// creating new PictureItem objects rather than reusing those in picturesList.
        /// </summary>
        private void GenerateFavoritePictureItemsCache()
        {
            UInt32 listId;
            if (0 == adapter.ZMediaLibCreateList(ZMediaLibListType.PredefinedList_FavoritePics, 0, out listId))
            {
                UInt32 count;
                if (0 == adapter.ZMediaListGetItemCount(listId, out count))
                {
                    if (0 < count)
                    {
                        UInt32 resultCount;
                        UInt32[] photoIds = new UInt32[count];
                        adapter.ZMediaListGetItems(listId, 0, photoIds, count, out resultCount);
                        for (UInt32 photoIndex = 0; photoIndex < resultCount; ++photoIndex)
                        {
                            int isHidden;
                            adapter.ZMediaLibGetItemIntAttribute(photoIds[photoIndex], ZMediaLibItemIntAttribute.AppMetaData_isHidden, out isHidden);
                            if (0 == (isHidden & (int)Hidden_flags.FLAG_ITEM_HIDDEN))
                            {
                                PictureItem item = new PictureItem(photoIds[photoIndex]);
                                favoriteList.Add(item);
                            }
                        }
                    }
                }
                adapter.ZMediaListRelease(listId);
            }
        }

        #endregion

        #region Music
        /// <summary>
        /// Builds artist to album to song in three nested levels, each filtered for the hidden bit
        /// and each list released after its items are read. A hidden artist skips all its albums
        /// and songs, and a hidden album skips its songs. A song object is shared by its album, its
        /// artist and songList, and ParentId records the album of a song and the artist of an
        /// album.
        /// </summary>
        private void GenerateAudioItemCache()
        {
            UInt32 artistListId;
            if (0 == adapter.ZMediaLibCreateList(ZMediaLibListType.MyList_ArtistsInFolder, 0, out artistListId))
            {
                UInt32 artistCount = 0;
                adapter.ZMediaListGetItemCount(artistListId, out artistCount);
                if (0 < artistCount)
                {
                    UInt32[] artistIds = new UInt32[artistCount];
                    UInt32 artistResult;
                    adapter.ZMediaListGetItems(artistListId, 0, artistIds, artistCount, out artistResult);
                    for (UInt32 artistIndex = 0; artistIndex < artistCount; ++artistIndex)
                    {
                        int isHidden;
                        adapter.ZMediaLibGetItemIntAttribute(artistIds[artistIndex], ZMediaLibItemIntAttribute.AppMetaData_isHidden, out isHidden);
                        if (0 == (isHidden & (int)Hidden_flags.FLAG_ITEM_HIDDEN))
                        {
                            ArtistItem artist = new ArtistItem(artistIds[artistIndex]);
                            artistList.Add(artist);

                            UInt32 albumListId;
                            if (0 == adapter.ZMediaLibCreateList(ZMediaLibListType.MyList_AlbumsByArtist, artistIds[artistIndex], out albumListId))
                            {
                                UInt32 albumCount = 0;
                                adapter.ZMediaListGetItemCount(albumListId, out albumCount);
                                if (0 < albumCount)
                                {
                                    UInt32[] albumIds = new UInt32[albumCount];
                                    UInt32 albumResult;
                                    adapter.ZMediaListGetItems(albumListId, 0, albumIds, albumCount, out albumResult);
                                    for (UInt32 albumIndex = 0; albumIndex < albumCount; ++albumIndex)
                                    {
                                        // isHidden is reused from the outer level, but each read
                                        // overwrites it before the test.
                                        adapter.ZMediaLibGetItemIntAttribute(albumIds[albumIndex], ZMediaLibItemIntAttribute.AppMetaData_isHidden, out isHidden);
                                        if (0 == (isHidden & (int)Hidden_flags.FLAG_ITEM_HIDDEN))
                                        {
                                            AlbumItem album = new AlbumItem(albumIds[albumIndex]);
                                            album.ParentId = artistIds[artistIndex];
                                            artist.AlbumItems.Add(album);
                                            albumList.Add(album);

                                            UInt32 songListId;
                                            if (0 == adapter.ZMediaLibCreateList(ZMediaLibListType.MyList_SongsInAlbum, albumIds[albumIndex], out songListId))
                                            {
                                                UInt32 songCount;
                                                adapter.ZMediaListGetItemCount(songListId, out songCount);
                                                if (0 < songCount)
                                                {
                                                    UInt32[] songIds = new UInt32[songCount];
                                                    UInt32 songResult;
                                                    adapter.ZMediaListGetItems(songListId, 0, songIds, songCount, out songResult);
                                                    for (UInt32 songIndex = 0; songIndex < songCount; ++songIndex)
                                                    {
                                                        adapter.ZMediaLibGetItemIntAttribute(songIds[songIndex], ZMediaLibItemIntAttribute.AppMetaData_isHidden, out isHidden);
                                                        if (0 == (isHidden & (int)Hidden_flags.FLAG_ITEM_HIDDEN))
                                                        {
                                                            SongItem song = new SongItem(songIds[songIndex]);
                                                            song.ParentId = albumIds[albumIndex];
                                                            album.SongItems.Add(song);
                                                            artist.SongItems.Add(song);
                                                            songList.Add(song);
                                                        }
                                                    }
                                                }
                                                adapter.ZMediaListRelease(songListId);
                                            }
                                        }
                                    }
                                }
                                adapter.ZMediaListRelease(albumListId);
                            }
                        }
                    }
                }
                adapter.ZMediaListRelease(artistListId);
            }
        }

        /// <summary>
        /// Must run after GenerateAudioItemCache: entries are linked to existing SongItem objects,
        /// so a playlist shares cached attributes with the same song in albums and artists.
        /// </summary>
        private void GeneratePlaylistCache()
        {
            UInt32 listId;
            if (0 == adapter.ZMediaLibCreateList(ZMediaLibListType.MyList_AllPlaylists, 0, out listId))
            {
                UInt32 count;
                adapter.ZMediaListGetItemCount(listId, out count);
                if (0 < count)
                {
                    UInt32[] playIds = new UInt32[count];
                    UInt32 result;
                    adapter.ZMediaListGetItems(listId, 0, playIds, count, out result);
                    if (0 < result)
                    {
                        for (UInt32 index = 0; index < result; ++index)
                        {
                            int isHidden;
                            adapter.ZMediaLibGetItemIntAttribute(playIds[index], ZMediaLibItemIntAttribute.AppMetaData_isHidden, out isHidden);
                            if (0 == (isHidden & (int)Hidden_flags.FLAG_ITEM_HIDDEN))
                            {
                                PlaylistItem pl = new PlaylistItem(playIds[index]);
                                // A visible playlist is kept even when none of its songs resolve,
                                // giving an empty SongItems list.
                                playlistList.Add(pl);

                                UInt32 mediaListId;
                                if (0 == adapter.ZMediaLibCreateList(ZMediaLibListType.MyList_MediaItemsInPlaylist, playIds[index], out mediaListId))
                                {
                                    UInt32 songCount;
                                    adapter.ZMediaListGetItemCount(mediaListId, out songCount);
                                    if (0 < songCount)
                                    {
                                        UInt32[] songIds = new UInt32[songCount];
                                        UInt32 songResult;
                                        adapter.ZMediaListGetItems(mediaListId, 0, songIds, songCount, out songResult);
                                        for (UInt32 sIndex = 0; sIndex < songCount; ++sIndex)
                                        {
                                            adapter.ZMediaLibGetItemIntAttribute(songIds[sIndex], ZMediaLibItemIntAttribute.AppMetaData_isHidden, out isHidden);
                                            if (0 == (isHidden & (int)Hidden_flags.FLAG_ITEM_HIDDEN))
                                            {
                                                // A song missing from the song cache is left out.
                                                SongItem song = FetchMediaItem(MediaType.Song, songIds[sIndex]) as SongItem;
                                                if (song != null)
                                                {
                                                    pl.SongItems.Add(song);
                                                }
                                            }
                                        }
                                    }
                                    adapter.ZMediaListRelease(mediaListId);
                                }
                            }
                        }
                    }
                }
                adapter.ZMediaListRelease(listId);
            }
        }
        #endregion

        #region Helper

        /// <summary>
        /// Looks a photo up inside one picture album by album id; returns null when either id is
        /// not found.
        /// </summary>
        private PictureItem FetchMediaItem(UInt32 albumId, UInt32 mediaId)
        {
            PictureItem item = null;
            PictureAlbumItem album = pictureAlbumList.Find(a => a != null && a.Id == albumId);
            if (album != null)
            {
                item = album.PhotoItems.Find(i => i != null && i.Id == mediaId);
            }
            return item;
        }

        /// <summary>
        /// Linear search of the flat list for the given type, returning the first matching id or
        /// null; a type without a list also returns null.
        /// </summary>
        private MediaItem FetchMediaItem(MediaType type, UInt32 mediaId)
        {
            switch (type)
            {
                case MediaType.Photo:
                    return picturesList.Find(i => i != null && i.Id == mediaId);
                case MediaType.PhotoAlbum:
                    return pictureAlbumList.Find(i => i != null && i.Id == mediaId);
                case MediaType.Video:
                    return videoList.Find(i => i != null && i.Id == mediaId);
                case MediaType.Favorite:
                    return favoriteList.Find(i => i != null && i.Id == mediaId);
                case MediaType.Song:
                    return songList.Find(i => i != null && i.Id == mediaId);
                case MediaType.Album:
                    return albumList.Find(i => i != null && i.Id == mediaId);
                case MediaType.Artist:
                    return artistList.Find(i => i != null && i.Id == mediaId);
                case MediaType.Playlist:
                    return playlistList.Find(i => i != null && i.Id == mediaId);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses the same two-call size protocol as thumbnails: a zero-length buffer reports the
        /// length in chars, then a buffer of that length is filled and trailing null characters are
        /// trimmed. For example, a reported length of 6 for "Hello" plus its terminator yields
        /// "Hello". On failure or zero length the output stays empty, and the adapter code of the
        /// last call is returned.
        /// </summary>
        private Int32 GetStringAttribute(UInt32 mediaId, ZMediaLibItemStringAttribute attId, out String attribute)
        {
            int retVal = -1;
            UInt32 len = 0;
            char[] val = new char[len];
            attribute = string.Empty;
            retVal = adapter.ZMediaLibGetItemStringAttribute(mediaId, attId, val, (UInt32)val.Length, out len);
            if (0 == retVal && len > 0)
            {
                val = new char[len];
                retVal = adapter.ZMediaLibGetItemStringAttribute(mediaId, attId, val, (UInt32)val.Length, out len);
                attribute = (new string(val)).TrimEnd('\0');
            }
            return retVal;
        }

        private Int32 GetIntAttribute(UInt32 mediaId, ZMediaLibItemIntAttribute attId, out Int32 attribute)
        {
            return adapter.ZMediaLibGetItemIntAttribute(mediaId, attId, out attribute);
        }

        private Int32 GetDateTimeAttribute(UInt32 mediaId, ZMediaLibItemDateTimeAttribute attId, out UInt64 attribute)
        {
            return adapter.ZMediaLibGetItemDateTimeAttribute(mediaId, attId, out attribute);
        }

        /// <summary>
        /// Reads the artist string through the same two-call protocol.
        /// </summary>
        private Int32 GetArtist(UInt32 mediaId, out String attribute)
        {
            return GetStringAttribute(mediaId, ZMediaLibItemStringAttribute.Audio_Artist, out attribute);
        }

        private Int32 GetAudioType(UInt32 mediaId, out Int32 audioType)
        {
            return GetIntAttribute(mediaId, ZMediaLibItemIntAttribute.Audio_AudioType, out audioType);
        }

        #endregion
    }
}
