namespace PlayToLibrary.Interface
{
    using PlayToLibrary.Utils;
    using System;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    
    // This event is used to inform the collection changed
    public delegate void DMRCollectionChanged(
        object sender,
        EventArgs e);

    // This event is used to inform a connection property changed
    public delegate void ConnectionHandler(
        object sender,
        PropertyChangedEventArgs e);
    
    public interface IConnect
    {
        /// <summary>
        /// Aggregates the renderer list, the current renderer and the persisted app settings behind
        /// one connection object.
        /// </summary>
        event DMRCollectionChanged CollectionChanged;
        event ConnectionHandler ConnectionEventHandler;

        /// <summary>
        /// Get upnp client
        /// </summary>
        IUpnpClient UpnpClient { get; }

        /// <summary>
        /// Get current DMR
        /// </summary>
        IDMR CurrentDMR { get; }

        /// <summary>
        /// Get DMR list
        /// </summary>
        ObservableCollection<IDMR> DMRList { get; }

        /// <summary>
        /// Gets or sets slide show speed fast transition setting
        /// </summary>
        int SlideShowSpeedFast { get; set; }
        
        /// <summary>
        /// Gets or sets slide show speed interval setting
        /// </summary>
        int SlideShowSpeedInterval { get; set; }

        /// <summary>
        /// Whether show TV resotion
        /// </summary>
        bool TVResolution { get; set; }

        /// <summary>
        /// Whether OneDrive
        /// </summary>
        bool OneDrive { get; set; }

        /// <summary>
        /// Whether Video
        /// </summary>
        bool Video { get; set; }

        /// <summary>
        /// Whether Music
        /// </summary>
        bool Music { get; set; }

        /// <summary>
        /// Whether Cloud
        /// </summary>
        bool Cloud { get; set; }

        /// <summary>
        /// Whether scan folder
        /// </summary>
        bool ScanFolder { get; set; }

        /// <summary>
        /// Gets or sets image scaling
        /// </summary>
        bool ImageScaling { get; set; }

        /// <summary>
        /// Gets or sets multiple resolution
        /// </summary>
        bool MultipleRes { get; set; }

        /// <summary>
        /// Gets or sets whether to check protocol info
        /// </summary>
        bool CheckProtocolInfo { get; set; }
        
        /// <summary>
        /// Gets or sets the service polling interval
        /// </summary>
        int PollingInterval { get; set; }

        /// <summary>
        /// Get or sets low space alert
        /// </summary>
        int LowSpace { get; set; }

        /// <summary>
        /// Gets or sets time delta for play progress
        /// </summary>
        int TimeDelta { get; set; }

        /// <summary>
        /// Gets or sets the local media sort order
        /// </summary>
        string SortOrder { get; set; }

        /// <summary>
        /// Gets or sets allow cellular data usage
        /// </summary>
        bool AllowCellular { get; set; }

        /// <summary>
        /// Gets or sets the background transfer preference
        /// </summary>
        string BackgroundTransferPref { get; set; }

        /// <summary>
        /// Gets or sets use the AVTransport event or mediaInfo polling
        /// </summary>
        bool AVTransportEvent { get; set; }

        /// <summary>
        /// Gets or sets the last selected DMR's UDN
        /// </summary>
        string LastUDN { get; set; }
      
        /// <summary>
        /// Gets or sets the wifi name
        /// </summary>
        string WifiName { get; set; }

        /// <summary>
        /// Initialise the connection
        /// </summary>
        bool Initialise();

        /// <summary>
        /// Activate PlayTo
        /// </summary>
        void Activate();

        /// <summary>
        /// Close the connection
        /// </summary>
        void Close();

        /// <summary>
        /// Connect to the specified DMR
        /// </summary>
        /// <param name="udn">DMR's udn</param>
        bool ConnectToDMR(string udn);

        /// <summary>
        /// Get the current wifi SSID name
        /// </summary>
        string GetCurrentSSID();

        /// <summary>
        /// Whether SDK DepenentPlugin is available
        /// </summary>
        bool IsDLNASVCPluginAvailable();

        /// <summary>
        /// Get library versions
        /// </summary>
        string[] GetDllVersions();

        /// <summary>
        /// Deactivate PlayTo
        /// </summary>
        void Deactivate();
    }
}
