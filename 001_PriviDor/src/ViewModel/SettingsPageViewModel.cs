/*
 * A settings view model for data binding that stores nothing itself: nearly every property reads
 * and writes through to the connection object taken from App.PlayToConnect. Numeric settings are
 * exposed as strings for text entry and turned back into integers with Int32.Parse when set. Each
 * of those numeric and boolean setters first compares the new value with the stored one and raises
 * PropertyChanged only on a real change. The two list properties give fixed choices beside BGPItem
 * and OrderItem, which pass through unchecked and raise no notification. Logout forwards to the
 * cloud instance captured at construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PlayToLibrary.Interface;
using PriviDor.Utils;

namespace PriviDor.ViewModel
{
    public class SettingsPageViewModel : INotifyPropertyChanged
    {
        #region Background transfer settings
        /// <summary>
        /// Builds a new list on every read, so edits made to a returned list are never kept and the
        /// four strings always come back in this order.
        /// </summary>
        public List<String> BGPList
        {
            get
            {
                List<String> list = new List<String>();
                list.Add("None");
                list.Add("AllowCellular");
                list.Add("AllowBattery");
                list.Add("AllowCellularAndBattery");
                return list;
            }
        }

        /// <summary>
        /// Goes to App.PlayToConnect on every access rather than the field captured below, and
        /// raises no PropertyChanged, so a binding sees a value changed elsewhere only when it
        /// reads again.
        /// </summary>
        public string BGPItem
        {
            get
            {
                return App.PlayToConnect.BackgroundTransferPref;
            }
            set
            {
                App.PlayToConnect.BackgroundTransferPref = value;
            }

        }
        #endregion

        #region OrderItem Settings
        /// <summary>
        /// Like BGPList, a fresh two-item list on each read.
        /// </summary>
        public List<String> OrderList
        {
            get
            {
                List<String> list = new List<string>();
                list.Add("descending");
                list.Add("ascending");
                return list;
            }
        }

        /// <summary>
        /// Same pass-through pattern as BGPItem, with no comparison and no notification.
        /// </summary>
        public string OrderItem
        {
            get
            {
                return App.PlayToConnect.SortOrder;

            }
            set
            {
                App.PlayToConnect.SortOrder = value;
            }

        }
        #endregion
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// With no handlers attached the event is null and the call does nothing.
        /// </summary>
        public void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Both fields are filled from the App statics when the view model is created and are not
        /// refreshed later, so they keep whatever instances existed at that moment.
        /// </summary>
        public ISkyDrive skyDrive = App.Skydrive;
        private IConnect _playToConnect = App.PlayToConnect;

        /// <summary>
        /// The change test compares text, not numbers: with LowSpace at 5, setting "5" does
        /// nothing, but "05" differs as text, parses to 5, is stored again and still raises a
        /// notification. Text that is not a whole number, or lies outside the Int32 range, makes
        /// Int32.Parse throw before anything is stored.
        /// </summary>
        public String LowSpace
        {
            get { return _playToConnect.LowSpace.ToString(); }
            set
            {
                if (value != _playToConnect.LowSpace.ToString())
                {
                    _playToConnect.LowSpace = Int32.Parse(value);
                    NotifyPropertyChanged("LowSpace");
                }
            }
        }

        /// <summary>
        /// Same string-compare, parse and notify sequence as LowSpace, with the same exceptions on
        /// bad text.
        /// </summary>
        public String TimeDelta
        {
            get { return _playToConnect.TimeDelta.ToString(); }
            set
            {
                if (value != _playToConnect.TimeDelta.ToString())
                {
                    _playToConnect.TimeDelta = Int32.Parse(value);
                    NotifyPropertyChanged("TimeDelta");
                }
            }
        }

        /// <summary>
        /// Signs out through the cloud instance taken when this view model was created. There is
        /// none when OneDrive was off at start, and then there is nothing to sign out of.
        /// </summary>
        public void Logout()
        {
            if (skyDrive != null)
            {
                skyDrive.Logout();
            }
        }

        /// <summary>
        /// Same sequence as LowSpace; the notification uses this property's own name rather than
        /// the underlying member's name.
        /// </summary>
        public String SpeedFast
        {
            get { return _playToConnect.SlideShowSpeedFast.ToString(); }
            set
            {
                if (value != _playToConnect.SlideShowSpeedFast.ToString())
                {
                    _playToConnect.SlideShowSpeedFast = Int32.Parse(value);
                    NotifyPropertyChanged("SpeedFast");
                }
            }
        }

        /// <summary>
        /// As with SpeedFast, the notification carries the view model's property name.
        /// </summary>
        public String SpeedInterval
        {
            get { return _playToConnect.SlideShowSpeedInterval.ToString(); }
            set
            {
                if (value != _playToConnect.SlideShowSpeedInterval.ToString())
                {
                    _playToConnect.SlideShowSpeedInterval = Int32.Parse(value);
                    NotifyPropertyChanged("SpeedInterval");
                }
            }
        }

        /// <summary>
        /// Parses like the other numeric settings, so an empty string throws rather than clearing
        /// the value.
        /// </summary>
        public String PollingInterval
        {
            get { return _playToConnect.PollingInterval.ToString(); }
            set
            {
                if (value != _playToConnect.PollingInterval.ToString())
                {
                    _playToConnect.PollingInterval = Int32.Parse(value);
                    NotifyPropertyChanged("PollingInterval");
                }
            }
        }

        /// <summary>
        /// For the boolean settings the equality check stops a binding that writes back the same
        /// value from raising another notification.
        /// </summary>
        public bool ImageScaling
        {
            get { return _playToConnect.ImageScaling; }
            set
            {
                if (value != _playToConnect.ImageScaling)
                {
                    _playToConnect.ImageScaling = value;
                    NotifyPropertyChanged("ImageScaling");
                }
            }
        }

        /// <summary>
        /// Switching this setting does not update the skyDrive field, so Logout keeps using the
        /// instance captured when the view model was built.
        /// </summary>
        public bool OneDrive
        {
            get { return _playToConnect.OneDrive; }
            set
            {
                if (value != _playToConnect.OneDrive)
                {
                    _playToConnect.OneDrive = value;
                    NotifyPropertyChanged("OneDrive");
                }
            }
        }

        public bool Cloud
        {
            get { return _playToConnect.Cloud; }
            set
            {
                if (value != _playToConnect.Cloud)
                {
                    _playToConnect.Cloud = value;
                    NotifyPropertyChanged("Cloud");
                }
            }
        }

        public bool Music
        {
            get { return _playToConnect.Music; }
            set
            {
                if (value != _playToConnect.Music)
                {
                    _playToConnect.Music = value;
                    NotifyPropertyChanged("Music");
                }
            }
        }

        public bool Video
        {
            get { return _playToConnect.Video; }
            set
            {
                if (value != _playToConnect.Video)
                {
                    _playToConnect.Video = value;
                    NotifyPropertyChanged("Video");
                }
            }
        }

        public bool ScanFolder
        {
            get { return _playToConnect.ScanFolder; }
            set
            {
                if (value != _playToConnect.ScanFolder)
                {
                    _playToConnect.ScanFolder = value;
                    NotifyPropertyChanged("ScanFolder");
                }
            }
        }

        public bool MultipleRes
        {
            get { return _playToConnect.MultipleRes; }
            set
            {
                if (value != _playToConnect.MultipleRes)
                {
                    _playToConnect.MultipleRes = value;
                    NotifyPropertyChanged("MultipleRes");
                }
            }
        }

        public bool CheckProtocolInfo
        {
            get { return _playToConnect.CheckProtocolInfo; }
            set
            {
                if (value != _playToConnect.CheckProtocolInfo)
                {
                    _playToConnect.CheckProtocolInfo = value;
                    NotifyPropertyChanged("CheckProtocolInfo");
                }
            }
        }

        /// <summary>
        /// Last of the boolean pass-through settings, following the same compare, store and notify
        /// order.
        /// </summary>
        public bool AVTransportEvent
        {
            get { return _playToConnect.AVTransportEvent; }
            set
            {
                if (value != _playToConnect.AVTransportEvent)
                {
                    _playToConnect.AVTransportEvent = value;
                    NotifyPropertyChanged("AVTransportEvent");
                }
            }
        }
    }
}
