/*
 * Song entry that creates an album object for its parent when it is constructed; other metadata is
 * read through the media interface on each property read. Album and artist are found by walking up
 * the parent chain: the song's parent is the album, and the album's parent is the artist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Media;
using PlayToLibrary.Utils;
using PriviDor.Utils;

namespace PriviDor.DataModel
{
    public class SongObject : MediaObject
    {
        private SongAlbumObject _albumObject = null;
        /// <summary>
        /// Each song builds its own album object from ParentId, so songs on the same album hold
        /// separate instances.
        /// </summary>
        public SongObject(uint id, IZmediaInterface zmediaInstance)
            : base(id, MediaType.SONG, zmediaInstance)
        {
            if (this.AlbumObject == null)
            {
                this.AlbumObject = new SongAlbumObject(this.ParentId, zmediaInstance);
            }
        }

        public SongAlbumObject AlbumObject
        {
            get { return _albumObject; }
            set { _albumObject = value; }
        }

        public override String Name
        {
            get
            {
                return GuidGadgets.ConvertSongNameWhenContainingGUID(base.Name);
            }
        }

        public String AlbumName
        {
            get
            {
                return ZMediaInstance.GetItemName(MediaType.MUSIC_ALBUM, ParentId);
            }
        }

        /// <summary>
        /// Two lookups: the album's parent ID gives the artist ID, and then the artist name is
        /// converted when it is a placeholder GUID.
        /// </summary>
        public String ArtistName
        {
            get
            {
                return GuidGadgets.ConvertArtistNameWhenContainingGUID(ZMediaInstance.GetItemName(MediaType.ARTIST, getArtistId()));
            }
        }

        private uint getArtistId()
        {
            return ZMediaInstance.GetItemParentId(MediaType.MUSIC_ALBUM, ParentId);
        }

        public int Duration
        {
            get
            {
                return ZMediaInstance.GetItemDuration(Type, ID);
            }
        }

        public string FilePath
        {
            get
            {
                return ZMediaInstance.GetItemFilePath(Type, ID);
            }
        }

        public string Genre
        {
            get
            {
                return GuidGadgets.ConvertMusicGenreWhenContainingGUID(ZMediaInstance.GetItemMusicGenre(Type, ID));
            }
        }

        public int Bitrate
        {
            get
            {
                return ZMediaInstance.GetItemBitrate(Type, ID);
            }
        }

        /// <summary>
        /// ArtPath and ThumbPath are added only while an album object is set; the public setter can
        /// clear it.
        /// </summary>
        public override System.Collections.Generic.IDictionary<string, object> FormItemParameters()
        {
            System.Collections.Generic.IDictionary<string, object> result = base.FormItemParameters();
            result.Add("AlbumObject", this.AlbumObject);
            result.Add("Album", this.AlbumName);
            result.Add("Artist", this.ArtistName);
            result.Add("Duration", this.Duration);
            result.Add("Bitrate", this.Bitrate);
            result.Add("FilePath", this.FilePath);
            result.Add("Genre", this.Genre);
            if (_albumObject != null)
            {
                result.Add("ArtPath", _albumObject.ArtPath);
                result.Add("ThumbPath", _albumObject.ThumbPath);
            }

            return result;
        }

    }
}
