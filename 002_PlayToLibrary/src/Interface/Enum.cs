namespace PlayToLibrary.Interface
{
    // This enum is used to indicate the DMR connection state
    public enum ConnectionStateType
    {
        /// <summary>
        /// The transitional states connecting and disconnecting sit between the two stable states,
        /// so a check for connected alone excludes them.
        /// </summary>
        disconnected,
        notConnected = disconnected,
        None = disconnected,
        connected,
        Requested = connected,
        connecting,
        disconnecting,
    };

    // This enum is used to identify the render supported commands
    public enum DMRCommand
    {
        /// <summary>
        /// Each command type that can be queued as an ICommand and reported back through
        /// CommandCompletedEvent.
        /// </summary>
        GetProtocolInfo,
        SetTransportUri,
        Play,
        Stop,
        /// <summary>
        /// Unlike Stop, this variant does not wait for the renderer's response.
        /// </summary>
        StopWithoutWait,
        GetMediaInfo,
        GetTransportInfo,
        GetVolume,
        GetMute,
        SetVolume,
        SetMute,
        IsVolumeSupported,
        Pause,
        GetMediaPosition,
        GetSupportedAction,
        SetMediaPosition
    };
}
