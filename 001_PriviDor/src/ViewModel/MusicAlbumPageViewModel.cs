/*
 * Holds the album a page shows and notifies bindings when it changes; Initialize generates the
 * audio cache, then builds a song album object from the id and assigns it.
 */
using PriviDor.DataModel;

namespace PriviDor.ViewModel
{
    public class MusicAlbumPageViewModel : BaseViewModel
    {
        private SongAlbumObject _currentAlbum;
        public SongAlbumObject CurrentAlbum
        {
            get { return _currentAlbum; }
            set { _currentAlbum = value; NotifyPropertyChanged("CurrentAlbum"); }
        }

        public MusicAlbumPageViewModel()
        {
        }

        public void Initialize(uint id)
        {
            App.ZmediaInstance.GenerateAudioCache();
            CurrentAlbum = new SongAlbumObject(id, App.ZmediaInstance);
        }
    }
}
