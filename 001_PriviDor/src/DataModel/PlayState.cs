using System;

namespace PriviDor.DataModel
{
    /// <summary>
    /// Play state of the shared item as the app shows it.
    /// </summary>
    public enum PlayState
    {
        Stopped,
        Playing,
        Paused,
        Transitioning,
        SlideShow
    }

    /// <summary>
    /// The transport actions the renderer offers for the shared item.
    /// </summary>
    [Flags]
    public enum SupportedActions
    {
        None = 0,
        PauseSupported = 1,
        SeekSupported = 2
    }
}
