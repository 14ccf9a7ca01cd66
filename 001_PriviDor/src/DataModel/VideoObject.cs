/*
 * Video entry whose duration, bitrate and file path are read through the media interface on every
 * access and added to the base parameter dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayToLibrary.Utils;

namespace PriviDor.DataModel
{
    public class VideoObject : MediaObject
    {
        public VideoObject(uint id, IZmediaInterface zmediaInstance)
            : base(id, MediaType.VIDEO, zmediaInstance)
        {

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

        public int Bitrate
        {
            get
            {
                return ZMediaInstance.GetItemBitrate(Type, ID);
            }
        }

        /// <summary>
        /// Each entry here makes a separate interface call, made when the dictionary is built.
        /// </summary>
        public override System.Collections.Generic.IDictionary<string, object> FormItemParameters()
        {
            System.Collections.Generic.IDictionary<string, object> result = base.FormItemParameters();
            result.Add("Duration", this.Duration);
            result.Add("Bitrate", this.Bitrate);
            result.Add("FilePath", this.FilePath);
            return result;
        }
    }
}
