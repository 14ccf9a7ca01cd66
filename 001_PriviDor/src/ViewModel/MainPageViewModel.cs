using PriviDor.DataModel;

namespace PriviDor.ViewModel
{
    public class MainPageViewModel : BaseViewModel
    {
        private string _imagePath;
        public MainPageViewModel()
        {
        }

        #region Properties

        public string ImagePath
        {
            get
            {
                return _imagePath;
            }
            set
            {
                _imagePath = value;
                NotifyPropertyChanged("ImagePath");
                NotifyPropertyChanged("NoContentAvailable");
            }
        }
        public bool NoContentAvailable
        {
            // True until an image path is set; setting ImagePath raises the change notice for this
            // property too.
            get { return ImagePath == null; }
        }
        #endregion
    }
}
