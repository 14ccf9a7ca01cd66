/*
 * Exposes the Wi-Fi state and the DMR device list from an IConnect to the UI. The constructor
 * stores the interface. Initialize then subscribes to its events, copies the device list and SSID,
 * and, when connected, runs a one-shot ten-second search indicator. DeInitialize undoes the
 * subscriptions and stops that timer. Both event handlers run their work on the UI dispatcher,
 * refresh DMRList, and turn connection requests and errors into DMRConnectionChanged events.
 */
using Microsoft.Phone.Tasks;
using PlayToLibrary.Interface;
using System;
using System.ComponentModel;
using System.Linq;
using PriviDor.Resources;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Windows;

namespace PriviDor.ViewModel
{
    public class ConnectionViewModel : INotifyPropertyChanged
    {
        #region members

        /// <summary>
        /// Source of the device list, SSID and events; the constructor rejects null, so every
        /// member can use it without a check.
        /// </summary>
        private IConnect _connectionInterface = null;
        private string _currentSSID = null;
        private bool _connected = false;
        public event DMRConnectionEventHandler DMRConnectionChanged;
        bool _emptyListTextVisible = false;
        private ObservableCollection<IDMR> _dmrList = null;
        
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        ///<summary>
        /// Returns current wifi ssid
        ///</summary>
        public string CurrentSSID
        {
            get
            {
                // A null SSID reads as the tap-to-connect resource text, so bindings never see
                // null.
                if (_currentSSID == null)
                {
                    return AppResources.NLPlayToConnectionTapToConnectText;
                }
                else
                {
                    return _currentSSID;
                }
            }
            set
            {
                // The setter changes _connected directly instead of going through Connected, so it
                // raises both notifications itself; a null value stores the placeholder text and
                // marks the view model disconnected.
                if (value != null)
                {
                    _currentSSID = value;
                    _connected = true;
                }
                else
                {
                    _currentSSID = AppResources.NLPlayToConnectionTapToConnectText;
                    _connected = false;
                }
                NotifyPropertyChanged("CurrentSSID");
                NotifyPropertyChanged("Connected");
            }
        }

        ///<summary>
        /// Returns wifi is connected or not
        ///</summary>
        public bool Connected
        {
            get
            {
                return _connected;
            }
            set
            {
                // Assigning the current value raises no notification.
                if (value == _connected)
                {
                    return;
                }
                else
                {
                    _connected = value;
                    NotifyPropertyChanged("Connected");
                }
            }
        }

        /// <summary>
        /// Return the list of all DMR
        /// </summary>
        public ObservableCollection<IDMR> DMRList
        {
            get
            {
                return _dmrList;
            }
            set
            {
                _dmrList = value;
                NotifyPropertyChanged("DMRList");
            }
        }

        /// <summary>
        /// Returns true if DMR list is empty
        /// </summary>
        public bool EmptyListTextVisible
        {
            get
            {
                return _emptyListTextVisible;
            }

            set
            {
                _emptyListTextVisible = value;
                NotifyPropertyChanged("EmptyListTextVisible");
            }
        }
        /// <summary>
        /// Gets/Sets the search is inprogress
        /// true - search in progress
        /// false - search is not in progress or search has compeleted
        /// </summary>
        bool _isSearchInProgress = false;
        public bool IsSearchInProgress
        {
            get
            {
                return _isSearchInProgress;
            }
            set
            {
                // Like Connected, this notifies only on an actual change.
                if (_isSearchInProgress != value)
                {
                    _isSearchInProgress = value;
                    NotifyPropertyChanged("IsSearchInProgress");
                }
            }
        }
        #endregion

        public ConnectionViewModel(IConnect connectionInterface)
        {
            if (connectionInterface == null)
            {
                throw new ArgumentNullException();
            }

            _connectionInterface = connectionInterface;
        }
        /// <summary>
        /// Created only by Initialize when connected, so it can still be null in DeInitialize.
        /// </summary>
        DispatcherTimer _searchTimer = null;
        /// <summary>
        /// Attaches to events for connection interface change.
        /// </summary>
        public void Initialize()
        {
            // Subscribing before reading the list means a change raised after the read still
            // triggers a refresh.
            _connectionInterface.CollectionChanged += new DMRCollectionChanged(Connection_CollectionChanged);
            _connectionInterface.ConnectionEventHandler += new ConnectionHandler(_connectionInterface_ConnectionEventHandler);
            
            DMRList = _connectionInterface.DMRList;
            
            CurrentSSID = _connectionInterface.GetCurrentSSID();

            // _connected was just set by the CurrentSSID setter, so a search starts only when
            // GetCurrentSSID returned a non-null SSID.
            if (_connected)
            {
                _searchTimer = new DispatcherTimer();
                _searchTimer.Interval = TimeSpan.FromSeconds(10);
                // The tick runs once, because it stops the timer. After ten seconds with no
                // devices it shows the empty-list text, and in every case it ends the search
                // indicator.
                _searchTimer.Tick += (s, e) =>
                {
                    if (DMRList.Count() == 0)
                    {
                        EmptyListTextVisible = true;
                    }
                    IsSearchInProgress = false;
                    _searchTimer.Stop();
                };
                _searchTimer.Start();
                IsSearchInProgress = true;
            }
        }
        /// <summary>
        /// Detach from connection interface events.
        /// </summary>
        public void DeInitialize()
        {
            // Delegate equality compares target and method, so these new delegate instances remove
            // the handlers added in Initialize.
            _connectionInterface.CollectionChanged -= new DMRCollectionChanged(Connection_CollectionChanged);
            _connectionInterface.ConnectionEventHandler -= new ConnectionHandler(_connectionInterface_ConnectionEventHandler);
            if (_searchTimer != null)
            {
                _searchTimer.Stop();
            }
        }

        /// <summary>
        /// Launch the wifi connection settings menu
        /// </summary>
        public void ChangeWifi()
        {
            // Opens the phone's connection settings; nothing here waits for the user to return.
            ConnectionSettingsTask wifiTask = new ConnectionSettingsTask();
            wifiTask.Show();
        }
        /// <summary>
        /// Connects the DMR to share your content
        /// </summary>
        /// <param name="dmrDeviceUDN">UDN of selected DMR </param>
        /// <returns>
        /// true, if it connect to DMR successfully
        /// false, if it not able to connect to DMR
        /// </returns>
        public bool ConnectToDMR(string dmrDeviceUDN)
        {
            // Delegates directly to the interface; the returned flag comes from it unchanged.
            return _connectionInterface.ConnectToDMR(dmrDeviceUDN);
        }
        /// <summary>
        /// Notifies the property has changed
        /// </summary>
        /// <param name="propertyName">Name of the property</param>
        public virtual void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void Connection_CollectionChanged(Object sender, EventArgs e)
        {
            // The update is posted to the UI dispatcher because it sets properties the UI
            // observes. The event itself may arrive on another thread.
            App.RootFrame.Dispatcher.BeginInvoke(() =>
            {
                DMRList = _connectionInterface.DMRList;
                // An empty list shows the empty-list text and a non-empty list hides it, so the
                // flag tracks the latest count.
                if (DMRList.Count() == 0)
                {
                    EmptyListTextVisible = true;
                    return;
                }
                EmptyListTextVisible = false;
            });
        }

        protected void _connectionInterface_ConnectionEventHandler(object dmrEvent, PropertyChangedEventArgs args)
        {
            App.RootFrame.Dispatcher.BeginInvoke(() =>
            {
                // The && short-circuits, so the cast of dmrEvent's Data is only attempted for
                // "DMRConnection" events. A Requested state raises DMRConnectionChanged with false
                // and Requested.
                if ((args.PropertyName == "DMRConnection") && ((ConnectionStateType)((dmrEvent as DMREvent).Data) == ConnectionStateType.Requested))
                { 
                    if (DMRConnectionChanged != null)
                    {
                        DMRConnectionChanged(this, new DmrConnectionArgs(false, ConnectionStateType.Requested));
                    }
                }
                else if ((args.PropertyName == "DMRConnectionError") && (DMRConnectionChanged != null))
                {
                    DMRConnectionChanged(this, new DmrConnectionArgs(true, ConnectionStateType.None));
                }
                // Every connection event refreshes the list, whether or not DMRConnectionChanged
                // was raised.
                DMRList = _connectionInterface.DMRList;
            });
        }
        /// <summary>
        /// Signature of DMRConnectionChanged; the args carry an error flag and a
        /// ConnectionStateType.
        /// </summary>
        public delegate void DMRConnectionEventHandler(Object sender, DmrConnectionArgs e);
    }
}
