namespace PlayToLibrary.Utils
{
    // This enum is used to identify asynchronouse command execution state
    public enum DMROperationResult
    {
        /// <summary>
        /// Busy is a separate result from Fail, so a caller can tell a command that was refused
        /// while another was running apart from one that failed.
        /// </summary>
        Success,
        success = Success,
        Fail,
        Busy,
        serviceCrashed = Busy
    };

    // This enum is used to indicate background play state
    public enum BackgroundPlay
    {
        /// <summary>
        /// Records how the app left the foreground, so background playback can be handled per case.
        /// </summary>
        None,
        Monitor = None,
        Tombstone,
        Relaunch = Tombstone,
        Off = Tombstone,
        Dormant,
        Resume = Dormant,
        On = Dormant
    }
}
