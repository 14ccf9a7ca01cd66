/*
 * Picture entry whose properties each query the media interface by type and ID on every read; it
 * also adds size and path entries to the base parameter dictionary.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Media;
using PlayToLibrary.Utils;

namespace PriviDor.DataModel
{
    public class PictureObject : MediaObject
    {
        /// <summary>
        /// Shows the stored file name instead of the base name.
        /// </summary>
        public override string Name
        {
            get { return ZMediaInstance.GetItemFileName(Type, ID); }
        }

        public uint Width
        {
            get { return ZMediaInstance.GetItemDisplayWidth(Type, ID); }
        }

        public uint Height
        {
            get { return ZMediaInstance.GetItemDisplayHeight(Type, ID); }
        }

        /// <summary>
        /// Calls the interface once for width and once for height, giving for example "640x480".
        /// </summary>
        public string Resolution
        {
            get 
            {
                return this.Width.ToString() + "x" + this.Height.ToString(); 
            }
        }

        /// <summary>
        /// The item time is read as a Windows file time and returned as UTC.
        /// </summary>
        public DateTime Date
        {
            get
            {
                return DateTime.FromFileTimeUtc(ZMediaInstance.GetItemFileTime(Type, ID));
            }
        }

        public bool NameVisibility
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Fixed values, the same for every picture.
        /// </summary>
        public int GridSize
        {
            get
            {
                return 99;
            }
        }

        public PictureObject(uint id, IZmediaInterface zmediaInstance)
            : base(id, MediaType.PICTURE, zmediaInstance)
        {

        }

        public override System.Collections.Generic.IDictionary<string, object> FormItemParameters()
        {
            System.Collections.Generic.IDictionary<string, object> result = base.FormItemParameters();
            result.Add("Height", this.Height);
            result.Add("Width", this.Width);
            result.Add("FilePath", this.FilePath);
            return result;
        }
        public string FilePath
        {
            get
            {
                return ZMediaInstance.GetItemFilePath(Type, ID);
            }
        }


    }
}
