/*
 * Music artist entry read through the media interface, with a cached song list and an album list
 * that is built fresh on every read. Both lists come from a child lookup: items of the requested
 * type under this artist's ID.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Xna.Framework.Media;
using PlayToLibrary.Utils;
using PriviDor.Utils;

namespace PriviDor.DataModel
{
    public class ArtistObject : MediaObject
    {
        public List<string> SongIdsList;

        private List<SongObject> _songs;
        
        /// <summary>
        /// SongIdsList starts empty here and grows only when Songs is first read.
        /// </summary>
        public ArtistObject(uint id, IZmediaInterface zmediaInstance)
            : base(id, MediaType.ARTIST, zmediaInstance)
        {
            this.SongIdsList = new List<string>();
        }

        /// <summary>
        /// Overrides the base Name so a placeholder GUID is shown as the localized "unknown" text.
        /// </summary>
        public override string Name { 
            get
            {
                return Utils.GuidGadgets.ConvertArtistNameWhenContainingGUID(base.Name);
            }
        }

        /// <summary>
        /// Cached after the first read; an artist with no songs gives an empty list on every read.
        /// SongIdsList is filled in step with the cache.
        /// </summary>
        public List<SongObject> Songs
        {
            get
            {
                if (_songs != null)
                    return _songs;

                _songs = new List<SongObject>();
                uint[] songsIds = ZMediaInstance.GetItems(this.Type, ID, MediaType.SONG);
                SongObject songObj;
                if (songsIds != null && songsIds.Length > 0)
                {
                    foreach (uint item in songsIds)
                    {
                        songObj = new SongObject(item, ZMediaInstance);
                        if (songObj != null)
                        {
                            _songs.Add(songObj);
                            this.SongIdsList.Add(songObj.ID.ToString());
                        }
                    }

                    return _songs;
                }
                return _songs;

            }
            
        }

        /// <summary>
        /// Not cached: each read queries the interface again and builds new album objects. It
        /// returns null, not an empty list, when the artist has no albums.
        /// </summary>
        public List<SongAlbumObject> Albums
        {
            get
            {
                uint[] albumsIds = ZMediaInstance.GetItems(this.Type, ID, MediaType.MUSIC_ALBUM);
                if (albumsIds != null && albumsIds.Length > 0)
                {
                    List<SongAlbumObject> albums = new List<SongAlbumObject>();
                    for (int i = 0; i < albumsIds.Length; i++)
                    {
                        albums.Add(new SongAlbumObject(albumsIds[i], ZMediaInstance));
                    }
                    return albums;
                }
                return null;

            }
        }

    }
}
