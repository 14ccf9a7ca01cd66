namespace PlayToLibrary.Interface
{
    using PlayToRT;
    /// <summary>
    /// The int payload is specific to each event type.
    /// </summary>
    public delegate void OnUpnpEvent(UPnpEventType type, int data);
    /// <summary>
    /// Raised when a device appears or leaves, with its UDN and friendly name.
    /// </summary>
    public delegate void OnDeviceEvent(DeviceEventType type, string udn, string name);
    /// <summary>
    /// Reports wifi on or off, and losing wifi ends contact with every renderer.
    /// </summary>
    public delegate void OnWifiEvent(bool onoff);

    /// <summary>
    /// A thin wrapper over the native UPnP stack, where most methods return an int error code and
    /// report results through out parameters.
    /// </summary>
    public interface IUpnpClient
    {
        /// <summary>
        /// Initialise the upnp client
        /// </summary>
        /// <param name="path">The current work directory</param>
        int Init(string path);

        /// <summary>
        /// Close the upnp client
        /// </summary>
        int Close();

        /// <summary>
        /// Register Upnp client IP change and device discovery handler
        /// </summary>
        /// <returns>Error code</returns>
        int RegisterUpnpConfigChangeAndDeviceDiscovery();

        /// <summary>
        /// UnRegister Upnp client device discovery and IP change handler
        /// </summary>
        /// <returns>Error code</returns>
        int UnRegisterDeviceDiscoveryAndUpnpConfigChange();

        /// <summary>
        /// Subscribe upnp event
        /// </summary>
        int SubscribeUpnpEvent(bool avt);

        /// <summary>
        /// UnSubscribe upnp event
        /// </summary>
        int UnSubscribeUpnpEvent();

        /// <summary>
        /// Set current selected renderer
        /// </summary>
        /// <param name="udn"></param>
        void SetSelectedRenderer(string udn);

        /// <summary>
        /// Reset renderer to NoMediaPresent
        /// </summary>
        int ResetRendererToNoMediaPresent();

        /// <summary>
        /// Send a media to the selected renderer
        /// </summary>
        /// <param name="mediaUri">The hosted media uri</param>
        /// <param name="metaData">The formated metedata</param>
        /// <param name="httpHeader">http header</param>
        int SendMediaToRenderer(string mediaUri, string metaData, string httpHeader);

        /// <summary>
        /// Play the current sent media
        /// </summary>
        int Play();
       
        /// <summary>
        /// Get Upnp client port number and IP address
        /// </summary>
        /// <param name="port"></param>
        /// <param name="ipAddress"></param>
        int GetConfig(out string port, out string ipAddress);
               
        /// <summary>
        /// Get the selected renderer's supported protocol informations
        /// </summary>
        /// <param name="protocolInfo">protocol info info</param>
        int GetDMRSupportedProtocolInfo(out string protocolInfo);

        /// <summary>
        /// Get the Version of the Render library
        /// </summary>
        string GetDllInfo();

        /// <summary>
        /// Get selected renderer's current sent media
        /// </summary>
        /// <param name="currentMediaUri">The current media uri</param>
        int GetMediaInfo(out string currentMediaUri);

        /// <summary>
        /// Get transport state and status of the selected renderer
        /// </summary>
        /// <param name="state">The current transport state</param>
        /// <param name="status">The current transport status</param>
        int GetTransportInfo(out DMRState state, out DMRStatus status);
        
        /// <summary>
        /// Stop the selected renderer without wait the command response
        /// </summary>
        void StopWithoutWait();

        /// <summary>
        /// Whether the selected renderer support volume
        /// </summary>
        /// <param name="isSupported"></param>
        int IsVolumeSupported(out bool isSupported);

        /// <summary>
        /// Get the selected renderer's volume
        /// </summary>
        /// <param name="volume">The volume returned by the selected renderer</param>
        int GetVolume(out int volume);

        /// <summary>
        /// Get selected renderer's mute status.
        /// </summary>
        /// <param name="mute"> Mute status of selected renderer</param>
        int GetMute(out bool mute);

        /// <summary>
        /// Set mute.
        /// <param name="onoff">' Set mute according to this parameter value.</param>
        /// </summary>
        int SetMute(bool onoff);

        /// <summary>
        /// Set the volume
        /// </summary>
        /// <param name="volume">Volume</param>
        int SetVolume(int volume);

        /// <summary>
        /// Set media position
        /// </summary>
        /// <param name="position">Position value in seconds</param>
        int Seek(int position);

        /// <summary>
        /// Pause playback.
        /// </summary>
        int Pause();

        /// <summary>
        /// Get media position
        /// </summary>
        /// <param name="seconds">seconds</param>
        int GetMediaPosition(out int seconds);

        /// <summary>
        /// Get selected renderer's current transport actions.
        /// </summary>
        /// <param name="supportedAction">Supported action of selected renderer</param>
        int GetCurrentTransportActions(out string supportedAction);

        /// <summary>
        /// Set APP state to DLNA Service
        /// </summary>
        /// <param name="background">true backgrond, false foregroud</param>
        void SetAppStateToService(bool background);

        /// <summary>
        /// Whether SDK DepenentPlugin is available
        /// </summary>
        bool IsDLNASVCPluginAvailable();

        /// <summary>
        /// Get scaled image path
        /// </summary>
        /// <param name="path"></param>
        void GetScaledImagePath(out string path);

        /// <summary>
        /// Add upnp event handler
        /// </summary>
        /// <param name="handler"></param>
        void AddUpnpEventHandler(OnUpnpEvent handler);
        
        /// <summary>
        /// Remove upnp event handler
        /// </summary>
        /// <param name="handler"></param>
        void RemoveUpnpEventHandler(OnUpnpEvent handler);

        /// <summary>
        /// Add a device discovery handler
        /// </summary>
        /// <param name="handler"></param>
        void AddDeviceDiscoveryHandler(OnDeviceEvent handler);

        /// <summary>
        /// Remove device discovery handler
        /// </summary>
        /// <param name="handler"></param>
        void RemoveDeviceDiscoveryHandler(OnDeviceEvent handler);

        /// <summary>
        /// Add a wifi disconnected event handler
        /// </summary>
        /// <param name="handler"></param>
        void AddWifiEventHandler(OnWifiEvent handler);

        /// <summary>
        /// remove a wifi disconnected event handler
        /// </summary>
        /// <param name="handler"></param>
        void RemoveWifiEventHandler(OnWifiEvent handler);
    }
}
