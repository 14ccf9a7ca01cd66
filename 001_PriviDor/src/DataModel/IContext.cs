/*
 * Declares the contract through which pages and the app drive sharing to a renderer: two event
 * types, the state a page reads before acting, and the commands it calls. Callers pass an IConnect
 * to Initialize, and the tests call Deinitialize before initializing again with changed settings.
 * SetMediaItemContext fixes what is shared, and Play then sends it.
 */
using System.Collections.Generic;
using PlayToLibrary.Interface;
using PlayToLibrary.Utils;

namespace PriviDor.DataModel
{
    public delegate void ContextEventHandler(object sender, ContextEvent contextEvent);

    public delegate void NavigationEventHandler(object sender, NavigationEvent e);

    /// <summary>
    /// The sharing context the pages and the app work through: what is shared to the connected
    /// renderer, its queue and play state, and the commands that drive it.
    /// </summary>
    public interface IContext
    {
        event NavigationEventHandler Ev_NavigationEvent;
        event ContextEventHandler Ev_ContextEvent;

        bool Cloud { get; set; }
        IDMR CurrentDMR { get; }
        bool Connected { get; }
        bool Sharing { get; set; }
        bool IsPlaying { get; }
        bool Paused { get; }
        bool IsProgressing { get; set; }
        string RecoveredUDN { get; set; }
        /// <summary>
        /// Write-only, so it can be set but not read back through this interface; SetPlayMode takes
        /// the same type as a method.
        /// </summary>
        PlayMode PlayingMode { set; }
        bool AlbumAutoPlay { get; set; }
        string LastSharedImagePath { get; set; }
        bool AutoShareAfterConnection { get; set; }
        bool IsPlayStatePaused { get; }
        bool IsSlideShow { get; }
        int SharingIndex { get; }
        string SharingListID { get; }
        IList<string> SharingIDQueue { get; }
        SupportedActions SupportedPlayState { get; set; }
        MediaType SharingType { get; }
        string Container { get; }
        string NavigationUrl { get; set; }
        string ItemID { get; }
        bool Shuffle { get; set; }

        void Initialize(IConnect connectInterface);
        void Deinitialize();
        void CheckCache(bool check = true, string keptFile = "");
        bool Play();
        void Pause();
        void Stop();
        void SkipNext(bool fromUser = false);
        void SkipPrevious(bool fromUser);
        void VolumeChanged();
        void MediaPositionChanged();
        /// <summary>
        /// Takes the id list, the index of the chosen item in it, the item's parameters, and the
        /// list id and name. ImageHubPage calls it before checking Connected, so the item is
        /// already set once a connection exists.
        /// </summary>
        void SetMediaItemContext(IList<string> mediaIDList, int currentMediaItemIndex, IDictionary<string, object> mediaItem, string rootMediaId, string rootName, bool cloud = false);
        void SetPlayMode(PlayMode mode);
    }
}
