/*
 * Keeps the list of discovered media renderers and tracks the one the app is connected to, driven
 * by discovery and Wi-Fi callbacks from the UPnP client. Initialise loads the service, inits the
 * client and registers the callbacks. Discovery then fills the renderer list, and ConnectToDMR
 * moves the connected renderer to index 0 and marks it current. Renderer events are forwarded to
 * ConnectionEventHandler and list changes to CollectionChanged. On Wi-Fi loss the current
 * renderer's UDN is kept in LastUDN, so that its next discovery reconnects it. The settings
 * properties pass through to one Settings object.
 */
using Nokia.Graphics.Imaging;
using Nokia.InteropServices.WindowsRuntime;
using PlayToLibrary.Adapters;
using PlayToLibrary.DataModel;
using PlayToLibrary.Interface;
using Microsoft.Phone.Net.NetworkInformation;
using PlayToRT;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace PlayToLibrary
{
    public sealed class PlayToConnection : IConnect, IDisposable
    {
        /// <summary>
        /// When _hasCurrentDMR is true, the connected renderer is element 0; CurrentDMR, discovery
        /// and event handling all rely on that position.
        /// </summary>
        private ObservableCollection<IDMR> _dmrList = new ObservableCollection<IDMR>();

        /// <summary>
        /// Guards changes to _dmrList and the DMRList copy; the renderers' Connect, Disconnect and
        /// Destroy calls are made outside it.
        /// </summary>
        private readonly object _lock = new object();
        private IUpnpClient _upnpClient = null;
        private IServiceLoader _svcLoader = null;

        /// <summary>
        /// Event loop shared by every renderer; created on the first CreateDMRObject call, then
        /// stopped and dropped by Destroy.
        /// </summary>
        private IEventLoop _dmrActionQueue = null;

        /// <summary>
        /// Tears down all renderers with stop set and empties the list; callbacks stay registered
        /// until Close or Deactivate removes them.
        /// </summary>
        public void Dispose()
        {
            Destroy(true);
            System.GC.SuppressFinalize(this);
        }

        private bool _hasCurrentDMR = false;
        private Settings _settings;
        private string _installPath; // Windows 8
        private string _isoPath;     // Windows Phone

        public IUpnpClient UpnpClient
        {
            get { return _upnpClient; }
        }

        /// <summary>
        /// Each settings property from here to SortOrder reads from _settings and writes back only
        /// when the new value differs, so assigning the same value leaves _settings untouched.
        /// </summary>
        public int SlideShowSpeedFast
        {
            get { return _settings.SlideshowSpeedFast; }
            set
            {
                if (value != _settings.SlideshowSpeedFast)
                {
                    _settings.SlideshowSpeedFast = value;
                }
            }
        }

        public int LowSpace
        {
            get { return _settings.LowSpace; }
            set
            {
                if (value != _settings.LowSpace)
                {
                    _settings.LowSpace = value;
                }
            }
        }
        public int SlideShowSpeedInterval
        {
            get { return _settings.SlideshowSpeedInterval; }
            set
            {
                if (value != _settings.SlideshowSpeedInterval)
                {
                    _settings.SlideshowSpeedInterval = value;
                }
            }
        }
        public bool OneDrive
        {
            get { return _settings.OneDrive; }
            set
            {
                if (value != _settings.OneDrive)
                {
                    _settings.OneDrive = value;
                }
            }
        }
        public bool Cloud
        {
            get { return _settings.Cloud; }
            set
            {
                if (value != _settings.Cloud)
                {
                    _settings.Cloud = value;
                }
            }
        }
        public bool Music
        {
            get { return _settings.Music; }
            set
            {
                if (value != _settings.Music)
                {
                    _settings.Music = value;
                }
            }
        }
        public bool Video
        {
            get { return _settings.Video; }
            set
            {
                if (value != _settings.Video)
                {
                    _settings.Video = value;
                }
            }
        }

        public bool ScanFolder
        {
            get { return _settings.ScanFolder; }
            set
            {
                if (value != _settings.ScanFolder)
                {
                    _settings.ScanFolder = value;
                }
            }
        }

        public bool AllowCellular
        {
            get { return _settings.AllowCellular; }
            set
            {
                if (value != _settings.AllowCellular)
                {
                    _settings.AllowCellular = value;
                }
            }
        }
        public bool TVResolution
        {
            get { return _settings.TVResolution; }
            set
            {
                if (value != _settings.TVResolution)
                {
                    _settings.TVResolution = value;
                }
            }
        }

        public bool AVTransportEvent
        {
            get { return _settings.AVTransportEvent; }
            set
            {
                if (value != _settings.AVTransportEvent)
                {
                    _settings.AVTransportEvent = value;
                }
            }
        }

        public bool ImageScaling
        {
            get { return _settings.ImageScaling; }
            set
            {
                if (value != _settings.ImageScaling)
                {
                    _settings.ImageScaling = value;
                }
            }
        }

        public bool MultipleRes
        {
            get { return _settings.MultipleRes; }
            set
            {
                if (value != _settings.MultipleRes)
                {
                    _settings.MultipleRes = value;
                }
            }
        }


        public bool CheckProtocolInfo
        {
            get { return _settings.CheckProtocolInfo; }
            set
            {
                if (value != _settings.CheckProtocolInfo)
                {
                    _settings.CheckProtocolInfo = value;
                }
            }
        }


        public int TimeDelta
        {
            get { return _settings.TimeDelta; }
            set
            {
                if (value != _settings.TimeDelta)
                {
                    _settings.TimeDelta = value;
                }
            }
        }
        public int PollingInterval
        {
            get { return _settings.PollingInterval; }
            set
            {
                if (value != _settings.PollingInterval)
                {
                    _settings.PollingInterval = value;
                }
            }

        }
        public string BackgroundTransferPref
        {
            get { return _settings.BackgroundTransferPref; }
            set
            {
                if (value != _settings.BackgroundTransferPref)
                {
                    _settings.BackgroundTransferPref = value;
                }
            }
        }
        public string SortOrder
        {
            get { return _settings.SortOrder; }
            set
            {
                if (value != _settings.SortOrder)
                {
                    _settings.SortOrder = value;
                }
            }
        }

        /// <summary>
        /// UDN of a renderer to reconnect when it is next discovered; set on Wi-Fi loss, and
        /// cleared when a connection is attempted or the network changes.
        /// </summary>
        public string LastUDN { get; set; }

        /// <summary>
        /// SSID stored at the last Wi-Fi-on event and null after Wi-Fi goes off; it is compared
        /// with the new SSID to detect a network change.
        /// </summary>
        public string WifiName { get; set; }


        public event DMRCollectionChanged CollectionChanged;
        public event ConnectionHandler ConnectionEventHandler;

        public IDMR CurrentDMR
        {
            // Element 0 counts as current only while _hasCurrentDMR is set; otherwise this is null
            // even when the list is not empty.
            get { return _hasCurrentDMR == true ? _dmrList[0] : null; }
        }

        public ObservableCollection<IDMR> DMRList
        {
            get
            {
                // Copies under the lock so callers can enumerate while discovery changes the list;
                // the copy holds the same renderer objects, and later changes do not reach it.
                ObservableCollection<IDMR> listcopy = new ObservableCollection<IDMR>();
                lock (_lock)
                {
                    foreach (var device in _dmrList)
                    {
                        listcopy.Add(device);
                    }
                }

                return listcopy;
            }
        }

        /// <summary>
        /// Connects to the renderer with this UDN after disconnecting the current one. On success
        /// the renderer moves to index 0, becomes current and CollectionChanged fires; on failure
        /// or an unknown UDN it returns false.
        /// </summary>
        public bool ConnectToDMR(string udn)
        {
            try
            {

                // A manual connection overrides any pending reconnect, so a later rediscovery of
                // LastUDN does not switch renderers.
                CancelPendingRecovery();
                // SingleOrDefault throws if two entries share the UDN; the catch below turns that
                // into false.
                IDMR dmr = _dmrList.Where(x => x.DeviceUDN == udn).SingleOrDefault();
                if (dmr != null)
                {
                    // The old renderer is released before the new connect, so if Connect fails no
                    // renderer is current afterwards.
                    if (_hasCurrentDMR)
                    {
                        (_dmrList[0] as DMRmodel).Disconnect(true);
                        (_dmrList[0] as DMRmodel).DMREventHandler -= new DMRmodel.ConnectionEventHandler(onDMREvent);
                        _hasCurrentDMR = false;
                    }

                    (dmr as DMRmodel).DMREventHandler += new DMRmodel.ConnectionEventHandler(onDMREvent);
                    // The handler is attached just before, so events raised during Connect reach
                    // onDMREvent; it is detached again when Connect returns false.
                    if (true == (dmr as DMRmodel).Connect())
                    {
                        lock (_lock)
                        {

                            // Remove and Insert each raise CollectionChanged through OnDmrChanged
                            // while it is subscribed, and the explicit call below raises it once
                            // more.
                            _dmrList.Remove(dmr);
                            _dmrList.Insert(0, dmr);
                            _hasCurrentDMR = true;

                        }
                        if (CollectionChanged != null) CollectionChanged.Invoke(this, EventArgs.Empty);
                        return true;
                    }
                    (dmr as DMRmodel).DMREventHandler -= new DMRmodel.ConnectionEventHandler(onDMREvent);
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /*-------------------------------------------------------------------*/

        public PlayToConnection(string isoPath)
        {


            // Only builds the adapters and settings; nothing is loaded or registered until
            // Initialise.
            _upnpClient = new UpnpClientAdapter();
            _svcLoader = new ServiceLoaderAdapter();
            // Relays every list change to CollectionChanged; Destroy removes this subscription,
            // and Activate and Wi-Fi loss add it back.
            _dmrList.CollectionChanged += OnDmrChanged;

            _isoPath = isoPath;
            _settings = new Settings(_isoPath);


        }

        /// <summary>
        /// Loads the service, inits the UPnP client, then registers the discovery and Wi-Fi
        /// callbacks, and each step runs only when the previous one returned 0.
        /// </summary>
        public bool Initialise()
        {
            if (_svcLoader.Load(_isoPath) != 0)
            {
                return false;
            }
            return (_upnpClient.Init(_isoPath) == 0 && RegisterDeviceCallback());
        }

        /// <summary>
        /// Releases in reverse order of Initialise: renderers and the event loop first through
        /// Dispose, then the callbacks, the client and the service loader.
        /// </summary>
        public void Close()
        {

            Dispose();
            UnRegisterDeviceCallback();
            _upnpClient.Close();
            _svcLoader.Unload();
        }

        public string[] GetDllVersions()
        {
            string info = _upnpClient.GetDllInfo();
            // The client returns one ';'-separated string; for example "a;b" yields two entries.
            return info.Split(';');

        }
        public bool IsDLNASVCPluginAvailable()
        {
            return _upnpClient.IsDLNASVCPluginAvailable();
        }

        /// <summary>
        /// Restores the list subscription and registers the callbacks again; after a Deactivate the
        /// list is empty until discovery reports renderers again.
        /// </summary>
        public void Activate()
        {
            _dmrList.CollectionChanged += OnDmrChanged;
            RegisterDeviceCallback();
        }

        /// <summary>
        /// Drops any pending reconnect, destroys the renderers without the stop flag, and removes
        /// the discovery and Wi-Fi callbacks.
        /// </summary>
        public void Deactivate()
        {
            CancelPendingRecovery();
            Destroy(false);
            UnRegisterDeviceCallback();
        }

        /*-------------------------------------------------------------------*/

        private void OnDeviceDiscoveryHandler(DeviceEventType type, string udn, string friendlyName)
        {

            List<string> udnArray, friendlyNameArray;


            switch (type)
            {

                // udn and friendlyName carry parallel '|'-separated lists; for "u1|u2" and
                // "TV|Box", u2 is paired with Box by index.
                case DeviceEventType.DeviceAdded:
                    {
                        udnArray = udn.Split('|').ToList();
                        friendlyNameArray = friendlyName.Split('|').ToList();

                        // if the current DMR is available again
                        if (LastUDN != null && udnArray.Contains(LastUDN))
                        {
                            // The last-connected renderer is taken out of both arrays at the same
                            // index, so the loop below does not add it again and the remaining
                            // pairs stay aligned.
                            int lastIndex = udnArray.IndexOf(LastUDN);
                            string lastFriendlyName = friendlyNameArray[lastIndex];
                            udnArray.RemoveAt(lastIndex);
                            friendlyNameArray.RemoveAt(lastIndex);

                            lock (_lock)
                            {
                                // The renderer must be in the list before ConnectToDMR can find it
                                // by UDN; one listed already (announced again) is not added twice.
                                if (_dmrList.Where(x => x.DeviceUDN == LastUDN).SingleOrDefault() == null)
                                {
                                    _dmrList.Add(CreateDMRObject(_upnpClient, LastUDN, lastFriendlyName));
                                }
                            }
                            // Whether or not the connect succeeds, LastUDN ends null, so one
                            // rediscovery triggers at most one reconnect.
                            ConnectToDMR(LastUDN);
                            LastUDN = null;

                        }
                        // Add all other available DMRs to the list
                        lock (_lock)
                        {
                            // Skips UDNs already listed, so repeated announcements do not create
                            // duplicate renderers.
                            for (int i = 0; i < udnArray.Count; i++)
                            {
                                if (_dmrList.Where(x => x.DeviceUDN == udnArray[i]).SingleOrDefault() == null)
                                {
                                    _dmrList.Add(CreateDMRObject(_upnpClient, udnArray[i], friendlyNameArray[i]));
                                }
                            }
                        }
                    }
                    break;
                // Remove unavailable DMR 
                case DeviceEventType.DeviceRemoved:
                    {
                        // Here udn is compared whole, unlike the split list in DeviceAdded.
                        bool wasCurrentDMR = false;
                        IDMR dmrToBeRemoved = null;

                        lock (_lock)
                        {
                            dmrToBeRemoved = _dmrList.Where(x => x.DeviceUDN == udn).SingleOrDefault();

                            if (dmrToBeRemoved != null)
                            {
                                // Decided under the lock before removal, because afterwards index
                                // 0 holds a different renderer or nothing.
                                wasCurrentDMR = (_hasCurrentDMR == true && dmrToBeRemoved == _dmrList[0]);
                                _dmrList.Remove(dmrToBeRemoved);
                            }
                        }
                        // Destroyed outside the lock. ConnectToDMR attaches onDMREvent to the
                        // renderer it connects, so the handler is detached when the removed
                        // renderer was current.
                        if (dmrToBeRemoved != null)
                        {
                            (dmrToBeRemoved as DMRmodel).Destroy(false);
                            if (wasCurrentDMR == true)
                            {
                                (dmrToBeRemoved as DMRmodel).DMREventHandler -= new DMRmodel.ConnectionEventHandler(onDMREvent);
                                _hasCurrentDMR = false;
                            }
                        }
                    }
                    break;
            }
        }

        /*-------------------------------------------------------------------*/

        private void OnWifiEvent(bool on)
        {

            // Listeners hear wifiOn or wifiOff first, with LastUDN as the event's device UDN.
            if (ConnectionEventHandler != null)
            {
                PropertyChangedEventArgs args = (on == true ? new PropertyChangedEventArgs("wifiOn") : new PropertyChangedEventArgs("wifiOff"));
                ConnectionEventHandler.Invoke(new DMREvent(LastUDN, string.Empty, null), args);
            }
            if (on)
            {
                // An SSID that differs from the one stored at an earlier on-event means a
                // different network, so listeners are told LastUDN is disconnecting and the
                // pending reconnect is dropped. When WifiName is null, as after an off-event, no
                // comparison is made and LastUDN is kept.
                string ssid = this.GetCurrentSSID();
                if (WifiName != null)
                {
                    // disconnect the current DMR from old wifi connection
                    if (WifiName != ssid)
                    {
                        if (LastUDN != null && ConnectionEventHandler != null)
                        {
                            ConnectionEventHandler.Invoke(new DMREvent(LastUDN, string.Empty, ConnectionStateType.disconnecting), new PropertyChangedEventArgs("DMRConnection"));
                        }
                        LastUDN = null;
                    }
                }
                WifiName = ssid;
            }
            else
            {
                WifiName = null;
                // Losing Wi-Fi drops every renderer. The current one becomes LastUDN so that
                // DeviceAdded can reconnect it when the network returns.
                if (CurrentDMR != null)
                {
                    LastUDN = CurrentDMR.DeviceUDN;
                }
                // Runs after LastUDN is saved, since Destroy empties the list and clears
                // _hasCurrentDMR, and CurrentDMR then returns null.
                Destroy(true);
                _dmrList.CollectionChanged += OnDmrChanged;
            }
        }

        /// <summary>
        /// Returns the InterfaceName of the connected Wi-Fi interface, used here as the network
        /// name. It returns null when none is connected, and SingleOrDefault throws if more than
        /// one is.
        /// </summary>
        public string GetCurrentSSID()
        {
            var interfaces = new Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceList();
            var wifi = interfaces.Where(x => x.InterfaceType == Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.Wireless80211
                && x.InterfaceState == Microsoft.Phone.Net.NetworkInformation.ConnectState.Connected).SingleOrDefault();
            if (wifi != null)
            {
                return wifi.InterfaceName;
            }
            return null;
        }

        /*-------------------------------------------------------------------*/

        private void onDMREvent(object dmrEvent, PropertyChangedEventArgs args)
        {

            var eventData = dmrEvent as DMREvent;
            // Does nothing at all while no listener is attached, including the lost-connection
            // cleanup below.
            if (ConnectionEventHandler != null && eventData != null)
            {
                // A lost connection removes the current renderer at index 0, unless discovery has
                // already removed it. This event is not forwarded to listeners.
                if (args.PropertyName == "DMRConnectionLost" && _dmrList.Count != 0 && eventData.DeviceUdn == _dmrList[0].DeviceUDN)
                {
                    // The check above does not test _hasCurrentDMR, so a renderer at index 0 with
                    // this UDN is removed whether or not it is current.
                    DMRmodel dmr = null;
                    lock (_lock)
                    {
                        dmr = _dmrList[0] as DMRmodel;
                        _hasCurrentDMR = false;
                        _dmrList.Remove(dmr);
                    }
                    dmr.Destroy(false);
                    dmr.DMREventHandler -= new DMRmodel.ConnectionEventHandler(onDMREvent);
                    return;
                }
                if (ConnectionEventHandler != null)
                {
                    ConnectionEventHandler.Invoke(dmrEvent, args);
                    {
                        // After forwarding, a DMRConnectionError from the current renderer ends
                        // its event subscription. It stays at index 0, and _hasCurrentDMR stays
                        // true.
                        if (_dmrList.Count != 0 && _hasCurrentDMR == true && eventData.DeviceUdn == _dmrList[0].DeviceUDN)
                        {
                            if (args.PropertyName == "DMRConnectionError")
                            {
                                (_dmrList[0] as DMRmodel).DMREventHandler -= new DMRmodel.ConnectionEventHandler(onDMREvent);
                            }
                        }
                    }
                }
            }
        }

        /*-------------------------------------------------------------------*/

        private void OnDmrChanged(Object sender, EventArgs e)
        {
            // Raises the connection's own CollectionChanged with empty args for any change to the
            // renderer list.
            if (CollectionChanged != null) CollectionChanged.Invoke(this, EventArgs.Empty);
        }

        /*-------------------------------------------------------------------*/

        private void CancelPendingRecovery()
        {
            // Clearing LastUDN is enough, because DeviceAdded reconnects only when LastUDN is set.
            if (LastUDN != null)
            {
                LastUDN = null;
            }
        }

        /// <summary>
        /// Adds both handlers before registering with the client, and reports success only when
        /// that registration returns 0.
        /// </summary>
        private bool RegisterDeviceCallback()
        {

            _upnpClient.AddDeviceDiscoveryHandler(OnDeviceDiscoveryHandler);
            _upnpClient.AddWifiEventHandler(OnWifiEvent);
            return _upnpClient.RegisterUpnpConfigChangeAndDeviceDiscovery() == 0;

        }

        /// <summary>
        /// Removes the handlers, then unregisters; returns true only when the client returns 0.
        /// </summary>
        private bool UnRegisterDeviceCallback()
        {

            _upnpClient.RemoveDeviceDiscoveryHandler(OnDeviceDiscoveryHandler);
            _upnpClient.RemoveWifiEventHandler(OnWifiEvent);
            return _upnpClient.UnRegisterDeviceDiscoveryAndUpnpConfigChange() == 0;
        }

        /// <summary>
        /// Every renderer gets the shared client, event loop and settings. The loop is created and
        /// started on first use, and again after Destroy has dropped it.
        /// </summary>
        private IDMR CreateDMRObject(IUpnpClient upnpClient, string udn, string friendlyName)
        {
            // DMROperation

            if (_dmrActionQueue == null)
            {
                _dmrActionQueue = new EventLoop(new TaskFactoryAdapter(), new WaitHandleAdapter());
                _dmrActionQueue.Start();
            }

            return new DMRmodel(_upnpClient, _dmrActionQueue, _settings, friendlyName, udn);

        }

        /*-------------------------------------------------------------------*/

        private void Destroy(bool stop)
        {
            // Unsubscribing first keeps Clear from raising CollectionChanged. Activate, or the
            // Wi-Fi loss that called this, subscribes again.
            _dmrList.CollectionChanged -= OnDmrChanged;
            // Each entry is cast to DMRmodel; all entries come from CreateDMRObject.
            foreach (DMRmodel dmr in _dmrList)
            {
                dmr.DMREventHandler -= new DMRmodel.ConnectionEventHandler(onDMREvent);
                dmr.Destroy(stop);
            }

            _dmrList.Clear();

            if (_hasCurrentDMR)
            {
                _hasCurrentDMR = false;
            }

            // Stopped after the renderers are destroyed, then nulled so the next CreateDMRObject
            // starts a fresh loop.
            if (_dmrActionQueue != null)
            {
                _dmrActionQueue.Stop();
                _dmrActionQueue = null;
            }
        }


    }
}
