/*
 * Tracks which picture folder a page shows and moves through the folder tree. Initialize runs
 * once: it generates the image cache and loads the starting album, and it alone sets AlbumName
 * through GuidGadgets. OpenFolder and GoBack then replace Album directly, and each assignment
 * raises notices for Album and the empty-state flag.
 */
using PriviDor.DataModel;
using PriviDor.Utils;

namespace PriviDor.ViewModel
{
    public class PictureAlbumPageViewModel : BaseViewModel
    {
        private PictureAlbumObject _album;
        private bool _initialized;

        public string AlbumName { get; private set; }

        public virtual PictureAlbumObject Album
        {
            get
            {
                return _album;
            }
            set
            {
                _album = value;
                NotifyPropertyChanged("Album");
                NotifyPropertyChanged("ShowLonelyHereText");
            }
        }

        public bool ShowLonelyHereText
        {
            // True only when the album has no children, and always false before Initialize.
            get { return _initialized && (Album == null || Album.ChildItems == null || Album.ChildItems.Count == 0); }
        }

        public PictureAlbumPageViewModel()
        {
        }

        public void Initialize(uint id)
        {
            if (!_initialized)
            {
                App.ZmediaInstance.GenerateImageCache();
                Album = new PictureAlbumObject(id, App.ZmediaInstance);
                if (Album != null)
                    AlbumName = GuidGadgets.ConvertAlbumNameWhenContainingGUID(Album.Name);
                _initialized = true;
            }
        }

        public void OpenFolder(uint id)
        {
            Album = new PictureAlbumObject(id, App.ZmediaInstance);
        }

        /// <summary>
        /// Moves Album to its parent and returns false, or returns true without changing Album when
        /// the parent is the picture root. Example: album 12 under folder 5 becomes 5 and returns
        /// false; folder 5 directly under the root returns true. Album must already be set.
        /// </summary>
        public bool GoBack()
        {
            if (_album.ParentId != App.ZmediaInstance.GetPictureRootId())
            {
                this.Album = new PictureAlbumObject(_album.ParentId, App.ZmediaInstance);
                return false;
            }
            return true;
        }
    }
}
