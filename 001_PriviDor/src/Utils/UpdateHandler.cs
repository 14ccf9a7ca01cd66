using Windows.Storage;

namespace PriviDor.Utils
{
    /// <summary>
    /// Prepares the DLNA service's folder at every start: the app's local folder, where the
    /// library keeps its settings and the service its files.
    /// </summary>
    public class UpdateHandler
    {
        private static UpdateHandler _instance;

        private UpdateHandler()
        {
        }

        public static UpdateHandler Instance()
        {
            if (_instance == null)
            {
                _instance = new UpdateHandler();
            }
            return _instance;
        }

        /// <summary>
        /// Outputs the absolute path of the app's local folder.
        /// </summary>
        public void UpdateServiceDll(out string isoPath)
        {
            isoPath = ApplicationData.Current.LocalFolder.Path;
        }
    }
}
