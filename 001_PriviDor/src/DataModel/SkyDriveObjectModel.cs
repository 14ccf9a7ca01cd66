/*
 * Base for cloud entries: identity and name are kept in local fields instead of being queried from
 * the media interface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PriviDor.Utils;
using PlayToLibrary.Utils;

namespace PriviDor.DataModel
{
    public class SkyDriveObjectModel : MediaObject
    {

        private string _id_s;
        private string _thumbUri;
        private string _name;
        private int _filesize;
        private int duration_;
        private string _filepath = "";

        #region Convenince methods

        /// <summary>
        /// Passes numeric ID 0 and no media interface to the base, so the string ID_S is the only
        /// identity, and FromCloud marks the entry as remote.
        /// </summary>
        public SkyDriveObjectModel(string id, string name, MediaType type) : 
            base(0, type, null)
        {
            this._id_s = id;
            this._name = name;
            this.FromCloud = true;
        }
      
        public override string ID_S
        {
            get { return this._id_s; }
        }

        public override string Name
        {
            get { return this._name; }

        }

        /// <summary>
        /// Of this class's setters, only this one raises a property-change notification.
        /// </summary>
        public string ThumbnailPath
        {
            get
            {
                return this._thumbUri;
            }
            set
            {
                this._thumbUri = value;
                NotifyPropertyChanged("ThumbnailPath");
            }
        }

        /// <summary>
        /// True only for folder entries, which are typed ALBUM.
        /// </summary>
        public bool NameVisibility
        {
            get { return this.Type == MediaType.ALBUM; }
        }

        public int Size
        {
            get
            {
                return this._filesize;
            }
            set
            {
                this._filesize = value;
            }
        }

        /// <summary>
        /// Starts as an empty string, not null, until a path is assigned.
        /// </summary>
        public string FilePath
        {
            get
            {
                return this._filepath;
            }
            set
            {
                this._filepath = value;
            }
        }

        /// <summary>
        /// Builds a new dictionary instead of calling the base version, so subclasses that call
        /// base.FormItemParameters add their entries on top of these five.
        /// </summary>
        public override System.Collections.Generic.IDictionary<string, object> FormItemParameters()
        {
            return new Dictionary<string, object>()
            {
                { "Id", this.ID_S },
                { "Name", this.Name },
                { "FileType", this.FileType },
                { "FileSize", this.Size },
                { "Type", this.Type }
            };
        }

        public int Duration
        {
            get
            {
                return this.duration_;
            }
            set
            {
                this.duration_ = value;
            }
        }
        #endregion
    }
}
