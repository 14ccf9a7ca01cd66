/*
 * Playlist entry whose song list is loaded from the media interface on first read and kept
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Media;
using PlayToLibrary.Utils;

namespace PriviDor.DataModel
{
    public class PlaylistObject : MediaObject
    {
        /// <summary>
        /// Stays null until Songs is read and the playlist has at least one song.
        /// </summary>
        public List<string> SongIdList;
        private List<SongObject> _songList;
        public PlaylistObject(uint id, IZmediaInterface zmediaInstance)
            : base(id, MediaType.PLAYLIST, zmediaInstance)
        {
            _songList = new List<SongObject>();
        }

        public List<SongObject> Songs
        {
            get
            {
                // An empty cached list is not treated as loaded, so a playlist with no songs
                // queries the interface again on every read.
                if (_songList.Count > 0)
                    return _songList;

                uint[] songsIds = ZMediaInstance.GetItems(this.Type, ID, MediaType.SONG);

                if (songsIds != null && songsIds.Length > 0)
                {
                    this.SongIdList = new List<string>();

                    foreach (var item in songsIds.Select(id => new SongObject(id, ZMediaInstance)))
                    {
                        _songList.Add(item);
                        this.SongIdList.Add(item.ID.ToString());
                    }
                }
                return _songList;
            }
        }
    }
}
