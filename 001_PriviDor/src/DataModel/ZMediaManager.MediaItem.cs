/*
 * Nested data classes that hold the media library items ZMediaManager caches. MediaItem carries an
 * id fixed at construction plus attributes the manager fills on first request, and the subclasses
 * add child lists that form two trees: picture albums hold photos and sub-albums, while artists
 * hold albums and songs. The same child object is added to several lists, so an attribute cached
 * on it is seen everywhere it appears.
 */
using System;

namespace PriviDor.DataModel
{
    public partial class ZMediaManager
    {
        /// <summary>
        /// Fields other than Id stay zero, null or empty until a getter in ZMediaManager reads them
        /// from the adapter, and that empty value is how the getters tell an attribute still has to
        /// be fetched.
        /// </summary>
        public class MediaItem
        {
            public MediaItem(UInt32 id)
            {
                Id = id;
                // An empty array rather than null lets GetItemThumbnail test Length directly, and
                // length zero means the thumbnail has not been fetched.
                Thumb = new Byte[0];
            }

            public UInt32 Id { get; private set; }

            public Int64 Filetime { get; set; }

            public Byte[] Thumb { get; set; }

            public String Artpath { get; set; }

            public String ArtpathSmall { get; set; }

            public String Name { get; set; }

            public String FilePath { get; set; }

            public Int32 FileSize { get; set; }

            public Int32 FormatCode { get; set; }

            /// <summary>
            /// Only set during audio discovery: an album's parent is its artist id and a song's
            /// parent is its album id; every other item keeps 0.
            /// </summary>
            public UInt32 ParentId { get; set; }
        }

        public class PictureItem : MediaItem
        {
            public PictureItem(UInt32 id)
                : base(id)
            { }

            public UInt32 Height { get; set; }

            public UInt32 Width { get; set; }
        }

        public class PictureAlbumItem : MediaItem
        {
            /// <summary>
            /// Id 0 is used for the synthetic root folder and for the album that collects loose
            /// photos from the picture root.
            /// </summary>
            public PictureAlbumItem()
                : this(0)
            { }

            public PictureAlbumItem(UInt32 id)
                : base(id)
            {
                // Both lists are created here and their setters are private, so the references
                // never change; discovery code adds into them.
                PhotoItems = new System.Collections.Generic.List<ZMediaManager.PictureItem>();
                AlbumItems = new System.Collections.Generic.List<ZMediaManager.PictureAlbumItem>();
            }

            public System.Collections.Generic.List<PictureItem> PhotoItems { get; private set; }

            public System.Collections.Generic.List<PictureAlbumItem> AlbumItems { get; private set; }
        }

        public class VideoItem : MediaItem
        {
            public VideoItem(UInt32 id) : base(id)
            {
            }

            public Int32 Duration { get; set; }

            public Int32 Bitrate { get; set; }
        }

        public class SongItem : MediaItem
        {
            public SongItem(UInt32 id) : base(id)
            {
            }

            public MediaItem Artist { get; set; }

            public Int32 Duration { get; set; }

            public Int32 Bitrate { get; set; }
        }

        public class AlbumItem : MediaItem
        {
            public AlbumItem(UInt32 id)
                : base(id)
            {
                SongItems = new System.Collections.Generic.List<SongItem>();
            }

            public System.Collections.Generic.List<SongItem> SongItems { get; private set; }
        }

        public class ArtistItem : MediaItem
        {
            public ArtistItem(UInt32 id)
                : base(id)
            {
                // A song is added here and to its AlbumItem, as the same object in both lists.
                AlbumItems = new System.Collections.Generic.List<AlbumItem>();
                SongItems = new System.Collections.Generic.List<SongItem>();
            }

            public System.Collections.Generic.List<AlbumItem> AlbumItems { get; private set; }

            public System.Collections.Generic.List<SongItem> SongItems { get; private set; }
        }

        public class PlaylistItem : MediaItem
        {
            public PlaylistItem(UInt32 id)
                : base(id)
            {
                SongItems = new System.Collections.Generic.List<SongItem>();
            }

            /// <summary>
            /// A playlist song that was not found in songList is left out.
            /// </summary>
            public System.Collections.Generic.List<SongItem> SongItems { get; private set; }
        }
    }
}
