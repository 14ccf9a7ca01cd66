/*
 * Music album entry whose display name, artist name and image paths are read through the media
 * interface; its song list is built once on first access.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Media;
using PlayToLibrary.Utils;
using PriviDor.Utils;

namespace PriviDor.DataModel
{
    public class SongAlbumObject : MediaObject
    {
        private List<SongObject> _songs;
        /// <summary>
        /// Filled by CreateSongsList alongside the song list, as decimal strings of the song IDs.
        /// </summary>
        public List<string> SongIds = new List<string>();

        public SongAlbumObject(uint id, IZmediaInterface zmediaInstance)
            : base(id, MediaType.MUSIC_ALBUM, zmediaInstance)
        {

        }

        public override string Name
        {
            get
            {
                return GuidGadgets.ConvertMusicAlbumNameWhenContainingGUID(base.Name);
            }
        }

        public List<SongObject> Songs
        {
            get
            {
                if (_songs == null)
                {
                    CreateSongsList();
                }
                return _songs;
            }
        }

        /// <summary>
        /// Returns the inherited ThumbnailPath, not the ThumbPath queried below.
        /// </summary>
        public String AlbumArt
        {
            get
            {
                return ThumbnailPath;
            }
        }

        /// <summary>
        /// Uses the album's ParentId as the artist ID and turns a placeholder GUID name into the
        /// localized "unknown" text.
        /// </summary>
        public string ArtistName
        {
            get 
            {
                return GuidGadgets.ConvertArtistNameWhenContainingGUID(ZMediaInstance.GetItemName(MediaType.ARTIST, ParentId));
            }
        }

        public string ThumbPath
        {
            get
            {
                return ZMediaInstance.GetItemThumbPath(Type, ID);
            }
        }

        public string ArtPath
        {
            get
            {
                return ZMediaInstance.GetItemArtPath(Type, ID);
            }
        }

        /// <summary>
        /// _songs is set before the query, so a null ID array still leaves an empty cached list,
        /// and Songs never queries again.
        /// </summary>
        private void CreateSongsList()
        {
            _songs = new List<SongObject>();
            uint[] songIds = ZMediaInstance.GetItems(this.Type, ID, MediaType.SONG);
           
            if (songIds != null)
            {
                for (int i = 0; i < songIds.Length; i++)
                {
                    this.SongIds.Add(Convert.ToString(songIds[i]));
                    _songs.Add(new SongObject(songIds[i], this.ZMediaInstance));
                
                }
            }
        }

    }
}
