using PriviDor.DataModel;
using PlayToLibrary.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PriviDor.ViewModel
{
    public class VideoPageViewModel : BaseViewModel
    {
        private List<VideoObject> _videoList;

        private bool _initialized;

        /// <summary>
        /// Ids of VideoList as strings, in the same order, for the shared play queue.
        /// </summary>
        public List<string> VideoIds { get; set; }

        /// <summary>
        /// The phone's videos ordered by name.
        /// </summary>
        public List<VideoObject> VideoList
        {
            get
            {
                return _videoList;
            }
            set
            {
                _videoList = value;
                NotifyPropertyChanged("VideoList");
            }
        }

        public VideoPageViewModel()
        {
        }

        /// <summary>
        /// Loads the video list from the video cache on the first call; later calls keep it.
        /// </summary>
        public async Task Initialize()
        {
            if (!_initialized)
            {
                App.PlaytoContext.IsProgressing = true;
                var videos = await Task.Run(() =>
                {
                    App.ZmediaInstance.GenerateVideoCache();
                    return App.ZmediaInstance.GetAllItems(MediaType.Video)
                        .Select(id => ModelFactory.CreateObject<VideoObject>(id, App.ZmediaInstance))
                        .OrderBy(x => x.Name).ToList();
                });

                // Back on the UI thread: the ids are set before the list so that a selection
                // raised by the list finds them.
                VideoIds = videos.Select(x => x.ID.ToString()).ToList();
                VideoList = videos;
                App.PlaytoContext.IsProgressing = false;
                _initialized = true;
            }
        }
    }
}
