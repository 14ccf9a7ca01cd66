/*
 * Holds one artist for binding and raises a change notice when it is replaced; Initialize asks the
 * shared media instance to generate its audio cache, then builds the artist from an id.
 */
using PriviDor.DataModel;

namespace PriviDor.ViewModel
{
    public class ArtistPageViewModel : BaseViewModel
    {
        private ArtistObject _artist;
        public ArtistObject Artist
        {
            get
            {
                return _artist;
            }
            set
            {
                _artist = value;
                NotifyPropertyChanged("Artist");
            }
        }

        public ArtistPageViewModel()
        {
        }

        public void Initialize(uint id)
        {
            App.ZmediaInstance.GenerateAudioCache();
            Artist = new ArtistObject(id, App.ZmediaInstance);
        }
    }
}
