namespace PlayToLibrary.Interface
{
	using System.Collections.Generic;
    using PlayToLibrary.Utils;
    using PlayToRT;

    /// <summary>
    /// A single discovered renderer, identified by its UDN, with cached playback and volume state.
    /// </summary>
    public interface IDMR
    {
        /// <summary>
        /// Gets the connection state.
        /// </summary>
        ConnectionStateType ConnectionState { get; }

        /// <summary>
        /// Gets the device UDN.
        /// </summary>
        string DeviceUDN { get; }

        /// <summary>
        /// Gets the device friendly name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the device's state
        /// </summary>
        DMRState State { get; }

        /// <summary>
        /// Gets the device's supported protocol info list
        /// </summary>
        IDictionary<string, IList<string>> SupportedProtocolInfoList { get; }

        /// <summary>
        /// Gets the device's volume, will update when a Get call is issue
        /// </summary>
        int Volume { get; }

        /// <summary>
        /// Gets whether the device supports volume
        /// </summary>
        bool IsVolumeSupported { get; }

        /// <summary>
        /// Gets whether the device is mute or not
        /// </summary>
        bool IsMute { get; }

        /// <summary>
        /// Stop the DMR's current item for sharing
        /// </summary>
        DMROperationResult StopSharing();

        /// <summary>
        /// Start a media for the selected DMR for sharing
        /// </summary>
        /// <param name="itemParameters">The media item the user wants to share</param>
        DMROperationResult StartSharingMedia(IDictionary<string, object> itemParameters);

        /// <summary>
        /// Pause playback
        /// </summary>
        DMROperationResult Pause();

        /// <summary>
        /// Continue playback
        /// </summary>
        DMROperationResult Continue();
        
        /// <summary>
        /// Set volume
        /// </summary>
        /// <param name="vol">Volume</param>
        DMROperationResult SetVolume(int vol);

        /// <summary>
        /// Set media position
        /// </summary>
        /// <param name="position">Position value in seconds</param>
        DMROperationResult SetMediaPosition(int position);

        /// <summary>
        /// Set current shared media info to DMR
        /// </summary>
        /// <param name="itemParameters">Item Parameters</param>
        void SetCurrentSharedInfo(IDictionary<string, object> itemParameters);
    }
}
