using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Media;
using PlayToLibrary.Utils;

namespace PriviDor.DataModel
{
    public class PlaylistObject : MediaObject
    {
        public List<string> SongIdList;
        private List<SongObject> _songlList;
        public PlaylistObject(uint id, IZmediaInterface zmediaInstace)
            : base(id, MediaType.PLAYLIST, zmediaInstace)
        {
            _songlList = new List<SongObject>();
        }

        /// <summary>
        /// Cached once non-empty; an empty result is queried again on every read. SongIdList stays
        /// null until songs are found.
        /// </summary>
        public List<SongObject> Songs
        {
            get
            {
                if (_songlList.Count > 0)
                    return _songlList;

                uint[] songsIds = ZMediaInstance.GetItems(this.Type, ID, MediaType.SONG);

                if (songsIds != null && songsIds.Length > 0)
                {
                    this.SongIdList = new List<string>();

                    foreach (var item in songsIds.Select(id => new SongObject(id, ZMediaInstance)))
                    {
                        _songlList.Add(item);
                        this.SongIdList.Add(item.ID.ToString());
                    }
                }
                return _songlList;
            }
        }
    }
}
