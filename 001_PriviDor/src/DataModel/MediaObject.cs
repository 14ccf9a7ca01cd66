/*
 * Represents one media item, identified by a numeric id and a MediaType. Most of its details
 * (name, parent, thumbnail, size, file type and times) are looked up on demand from the
 * IZmediaInterface given to the constructor rather than stored. Each lookup returns 0 or an empty
 * string when that interface is null. Only the selection flag, the cloud flag and the X/Y position
 * are kept locally. Changes to Selected, X and Y raise PropertyChanged on the dispatcher of
 * App.RootFrame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Media;
using PlayToLibrary.Utils;

namespace PriviDor.DataModel
{
    public class MediaObject : IModel, INotifyPropertyChanged
    {
        private IZmediaInterface _zMediaInstance;

        public IZmediaInterface ZMediaInstance
        {
            get { return _zMediaInstance; }
            private set { _zMediaInstance = value; }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        private uint _id;
        private bool _fromCloud;
        private bool _selected;
        private MediaType _type;
        private double _x;
        private double _y;

        /// <summary>
        /// Read-only and fixed at construction; together with Type, it is the key for every
        /// interface lookup.
        /// </summary>
        public uint ID
        {
            get { return _id; }
        }

        public bool FromCloud
        {
            get { return _fromCloud; }
            set { _fromCloud = value; }
        }

        public virtual string ID_S
        {
            get { return _id.ToString(); }
        }

        public uint ParentId
        {
            get
            {
                if (ZMediaInstance == null)
                    return 0;
                return ZMediaInstance.GetItemParentId(_type, _id);
            }
        }

        public virtual string Name
        {
            get
            {
                if (ZMediaInstance == null)
                    return string.Empty;
                return ZMediaInstance.GetItemName(_type, _id);
            }
        }

        public virtual string ThumbnailPath
        {
            get
            {
                if (ZMediaInstance == null)
                    return string.Empty;
                return ZMediaInstance.GetItemThumbPath(_type, _id);
            }
        }

        public bool Selected
        {
            get { return _selected; }
            // Notifies on every assignment, even when the value is unchanged, unlike X and Y,
            // which notify only on a real change.
            set { _selected = value; NotifyPropertyChanged("Selected"); }
        }

        public MediaType Type
        {
            get { return _type; }
        }

        public int Size
        {
            get 
            {
                if (ZMediaInstance == null)
                    return 0;
                return ZMediaInstance.GetItemSize(_type, _id);
            }
        }

        public virtual int FileType
        {
            get
            {
                if (ZMediaInstance == null)
                    return 0;
                return ZMediaInstance.GetItemFileType(_type, _id);
            }
        }

        public long FileTimeModified
        {
            get
            {
                if (ZMediaInstance == null)
                    return 0;
                // Unlike the other lookups, this one passes only the id and not the media type.
                return ZMediaInstance.GetItemFileTimeModified(_id);
            }
        }

        public long FileTime
        {
            get
            {
                if (ZMediaInstance == null)
                    return 0;
                return ZMediaInstance.GetItemFileTime(_type, _id);
            }
        }
        #endregion
        //constructor
        public MediaObject(uint id, MediaType type, IZmediaInterface zMediaInterface)
        {
            _id = id;
            _type = type;
            _zMediaInstance = zMediaInterface;
        }

        public virtual IDictionary<string, object> FormItemParameters()
        {
            // Id is stored as a string and Type as the enum value. Name, FileType, Size, FileTime
            // and FileTimeModified each call the interface when this runs, so the result is a
            // snapshot at call time. With a null interface these entries hold the fallbacks: an
            // empty name and zeros.
            IDictionary<string, object> itemParameters = new Dictionary<string, object>
            { 
                {"Id", Convert.ToString(ID)}, 
                {"Name", Name}, 
                {"FileType", FileType}, 
                {"FileSize", Size},
                {"Type", Type},
                {"FileTime", FileTime},
                {"FileTimeModified", FileTimeModified}
            };

            return itemParameters;
        }

        public virtual void NotifyPropertyChanged(String propertyName)
        {
            // BeginInvoke queues the raise instead of running it inline, so handlers run later on
            // the UI thread. They read the property's value at that later time, which may differ
            // from the value that triggered the call.
            App.RootFrame.Dispatcher.BeginInvoke(() =>
            {
                // The null check runs inside the queued delegate, so the subscriber list used is
                // the one current when the delegate executes.
                if (null != PropertyChanged)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            });
        }

        public double X
        {
            get { return _x; }
            set
            {
                // Exact double comparison: any difference, however small, counts as a change and
                // raises a notification.
                if (value != _x)
                {
                    _x = value;
                    NotifyPropertyChanged("X");
                }
            }
        }

        public double Y
        {
            get { return _y; }
            set
            {
                if (value != _y)
                {
                    _y = value;
                    NotifyPropertyChanged("Y");
                }
            }
        }

        public bool Container
        {
            // Only picture albums and genres count as containers that hold other items.
            get { return _type == MediaType.PictureAlbum || _type == MediaType.Genre; }
        }
    }
}
