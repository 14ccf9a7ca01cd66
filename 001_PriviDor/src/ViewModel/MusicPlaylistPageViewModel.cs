/*
 * Holds one playlist for binding and raises a change notice on replacement; Initialize generates
 * the audio cache on the shared media instance before building the playlist from the given id.
 */
using PriviDor.DataModel;

namespace PriviDor.ViewModel
{
    public class MusicPlaylistPageViewModel : BaseViewModel
    {
        private PlaylistObject _playlist;
        public PlaylistObject Playlist
        {
            get
            {
                return _playlist;
            }
            set
            {
                _playlist = value;
                NotifyPropertyChanged("Playlist");
            }
        }

        public MusicPlaylistPageViewModel()
        {
        }

        public void Initialize(uint id)
        {
            App.ZmediaInstance.GenerateAudioCache();
            Playlist = new PlaylistObject(id, App.ZmediaInstance);
        }
    }
}
