namespace PlayToLibrary.Utils
{
    /// <summary>
    /// Playback advance modes for the current share session.
    /// </summary>
    public enum PlayMode
    {
        None,
        AutoAdvance,
        AdvanceOnTimeout,
        WasSlideShow,
        WasPlayingAV
    }
}
