/*
 * Holds a string Id and a settable list of SkyDriveMediaObject items, with no logic of its own.
 */
using System;
using System.Collections.Generic;
using PriviDor.DataModel;

namespace PriviDor.Utils
{
    public class MediaAlbum
    {
        public String Id { get; set; }
        public IList<SkyDriveMediaObject> Q { get; set; }
    }
}
