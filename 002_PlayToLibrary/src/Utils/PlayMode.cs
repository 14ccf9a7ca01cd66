/*
 * Lists playback modes; the lowercase names alias PascalCase members, so remote equals None and
 * single equals AutoAdvance.
 */
namespace PlayToLibrary.Utils
{
    public enum PlayMode
    {
        None,
        remote = None,
        AutoAdvance,
        single = AutoAdvance,
        AdvanceOnTimeout,
        slideshow = AdvanceOnTimeout,
        SlideShow = AdvanceOnTimeout,
        WasSlideShow,
        WasPlayingAV
    }
}
