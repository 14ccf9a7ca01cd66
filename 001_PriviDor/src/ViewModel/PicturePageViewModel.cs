/*
 * Loads the device's picture library through App.ZmediaInstance into three bindable collections:
 * albums, favorites, and all pictures grouped by month. Initialize runs once per instance. It
 * turns on the progress indicator, builds the image cache, and starts three thread-pool tasks,
 * then waits for all of them before turning the indicator off. Each task builds its collection off
 * the UI thread, sets its loaded flag, and queues the property assignment on the UI dispatcher.
 * Each property setter raises change notifications both for the collection and for its matching
 * empty-state flag.
 */
using PriviDor.DataModel;
using PriviDor.DataModel.LocalMedia;
using PriviDor.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace PriviDor.ViewModel
{
    public class PicturePageViewModel : BaseViewModel
    {
        private ObservableCollection<IPictureAlbum> _albums;
        private ObservableCollection<PictureObject> _favorites;
        private ObservableCollection<KeyedList<string, PictureObject>> _datePictures;

        /// <summary>
        /// Set only after every load task has finished, so later Initialize calls do nothing.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// The loaded flags keep the empty-state texts hidden until a load has actually run, so an
        /// empty message does not show while data is still arriving.
        /// </summary>
        private bool _favoritesLoaded;
        private bool _albumsLoaded;
        private bool _datesLoaded;
        
        /// <summary>
        /// Filled by InitFavorites with each favorite's ID formatted in the current culture.
        /// </summary>
        public List<string> FavoritePicturesListIDs;
        /// <summary>
        /// Filled by InitDates with the IDs in date order, formatted with the invariant culture.
        /// </summary>
        public List<string> GroupedPicturesIDs;
        /// <summary>
        /// Set by InitDates to the total number of pictures, counted before grouping.
        /// </summary>
        public int PictureCount;

        public Boolean ShowFavLonelyHereText
        {
            get
            {
                // False before favorites load; afterwards true for a null or empty list.
                return (_favoritesLoaded && (FavoriteList == null || FavoriteList.Count == 0));
            }
        }

        public Boolean ShowGroupedLonelyHereText
        {
            get
            {
                return (_datesLoaded && (GroupedPictures == null || GroupedPictures.Count == 0));
            }
        }

        public Boolean ShowAlbumLonelyHereText
        {
            get
            {
                return (_albumsLoaded && (Albums == null || Albums.Count == 0));
            }
        }

        #region ViewModel binding for Albums

        public ObservableCollection<IPictureAlbum> Albums
        {
            get
            {
                return _albums;
            }
            set
            {
                _albums = value;
                NotifyPropertyChanged("Albums");
                NotifyPropertyChanged("ShowAlbumLonelyHereText");
            }
        }

        #endregion

        /// <summary>
        /// Property used for binding with Favorites list.
        /// </summary>
        public ObservableCollection<PictureObject> FavoriteList
        {
            get
            {
                return _favorites;
            }
            set
            {
                _favorites = value;
                NotifyPropertyChanged("FavoriteList");
                NotifyPropertyChanged("ShowFavLonelyHereText");
            }
        }

        /// <summary>
        /// Property used for binding with GroupedPictures list.
        /// </summary>
        public ObservableCollection<KeyedList<string, PictureObject>> GroupedPictures
        {
            get
            {
                return _datePictures;
            }
            set
            {
                _datePictures = value;
                NotifyPropertyChanged("GroupedPictures");
                NotifyPropertyChanged("ShowGroupedLonelyHereText");
            }
        }

        public PicturePageViewModel()
            : base()
        {   
            PictureCount = 0;
        }

        public async Task Initialize(PicturePageInitialization type)
        {
            // _initialized becomes true only after all three tasks finish.
            if (!_initialized)
            {
                App.PlaytoContext.IsProgressing = true;
                // Runs synchronously, before any list load starts.
                App.ZmediaInstance.GenerateImageCache();
                // If the type matches no case, the array keeps null slots and Task.WhenAll throws
                // ArgumentException.
                await Task.WhenAll(InitializeLists(type));
                App.PlaytoContext.IsProgressing = false;
                _initialized = true;
            }
        }

         /// <summary>
        /// Get pictures from device
        /// </summary>
        /// <param name="type">MediaType enum indicating list of which pictures you want</param>
        /// <returns>List of Picture objects</returns>
        public ObservableCollection<PictureObject> GetPictures(PlayToLibrary.Utils.MediaType type)
        {
            switch (type)
            {
                case PlayToLibrary.Utils.MediaType.Picture:
                case PlayToLibrary.Utils.MediaType.Favorite:
                    ObservableCollection<PictureObject> list = new ObservableCollection<PictureObject>();
                    uint[] items = App.ZmediaInstance.GetAllItems(type);
                    // A null item array gives an empty list rather than an error.
                    if (items != null)
                    {
                        foreach (uint item in items)
                        {
                            PictureObject pictureObject = new PictureObject(item, App.ZmediaInstance);
                            list.Add(pictureObject);
                        }
                    }
                    return list;
                default:
                    // Only Picture and Favorite are supported here; other media types are
                    // rejected.
                    throw new ArgumentException("Given MediaType not supported by this function");
            }
        }

        /// <summary>
        /// Get Picture albums from device
        /// </summary>
        public ObservableCollection<IPictureAlbum> GetPictureAlbums()
        {
            ObservableCollection<IPictureAlbum> list = new ObservableCollection<IPictureAlbum>();
            uint[] albums = App.ZmediaInstance.GetRootAlbums();
            if (albums != null)
            {
                foreach (uint item in albums)
                {
                    PictureAlbumObject albumObj = new PictureAlbumObject(item, App.ZmediaInstance);
                    list.Add(albumObj);
                }
            }
            // The OneDrive entry comes after all root albums and carries no ZmediaInstance.
            if (App.PlayToConnect.OneDrive == true)
            {
                list.Add(new SkyDriveAlbumObject(0, null));
            }
            return list;
        }


        /// <summary>
        /// Group pictures by month and return them in 2-dimensional list
        /// </summary>
        /// <param name="list">Sorted (by date) list of pictures that you want to split into groups</param>
        /// <returns>List of lists that contain items grouped by a certain key</returns>
        public ObservableCollection<KeyedList<string, PictureObject>> GroupPictures(ObservableCollection<PictureObject> list)
        {
            if (list != null && list.Count > 0)
            {
                // The key is the culture's year-month pattern, so in en-US a picture from 3 March
                // 2014 and one from 20 March 2014 both fall under "March 2014". Groups keep the
                // order in which their first item appears, so a date-sorted input yields groups in
                // chronological order.
                IEnumerable<KeyedList<string, PictureObject>> groupedPictures = from picture in list
                                                                       group picture by picture.Date.ToString("y")
                                                                           into PicturesByMonth
                                                                           select new KeyedList<string, PictureObject>(PicturesByMonth);
                return new ObservableCollection<KeyedList<string, PictureObject>>(groupedPictures);
            }
            // A null or empty input gives null, not an empty collection, so GroupedPictures may be
            // null and ShowGroupedLonelyHereText checks for that.
            return null;
        }

        public PictureObject GetPictureFromGroupedPictures(uint id)
        {
            PictureObject picture;
            // Needs GroupedPictures to be non-null. The first group containing the ID wins;
            // SingleOrDefault throws if one group holds that ID twice.
            foreach (KeyedList<string, PictureObject> dateList in GroupedPictures)
            {
                if ((picture = dateList.SingleOrDefault(x => x.ID == id)) != null)
                {
                    return picture;
                }
            }

            return null;
        }

        #region Private methods

        private Task[] InitializeLists(PicturePageInitialization initType)
        {
            // Each case only decides which slot holds which task. WhenAll waits for all three
            // slots whatever their order.
            Task[] preloadLists = new Task[3];
            switch (initType)
            {
                case PicturePageInitialization.AlbumsFirst:
                    preloadLists[0] = InitAlbums();
                    preloadLists[1] = InitDates();
                    preloadLists[2] = InitFavorites();
                    break;
                case PicturePageInitialization.DateRangeFirst:
                    preloadLists[2] = InitAlbums();
                    preloadLists[0] = InitDates();
                    preloadLists[1] = InitFavorites();
                    break;
                case PicturePageInitialization.FavoritesFirst:
                    preloadLists[1] = InitAlbums();
                    preloadLists[2] = InitDates();
                    preloadLists[0] = InitFavorites();
                    break;
            }
            return preloadLists;
        }

        private Task InitAlbums()
        {
            return Task.Run(() =>
            {
                // Cleared again at the start of the run, so the empty-state text stays hidden
                // while the list is rebuilt.
                _albumsLoaded = false;
                ObservableCollection<IPictureAlbum> albums = GetPictureAlbums();
                _albumsLoaded = true;
                // The assignment is queued to the UI thread because the setter raises bound
                // PropertyChanged events. BeginInvoke does not wait, so the task, and with it
                // Initialize, can finish before Albums is actually set.
                App.RootFrame.Dispatcher.BeginInvoke(() =>
                {
                    Albums = albums;
                });
            });
        }

        private Task InitFavorites()
        {
            return Task.Run(() =>
            {
                _favoritesLoaded = false;
                ObservableCollection<PictureObject> favorites = GetPictures(PlayToLibrary.Utils.MediaType.Favorite);
                // Computed on the worker thread, so it is available before FavoriteList is
                // assigned on the UI thread.
                FavoritePicturesListIDs = favorites.Select<PictureObject, string>((x) => x.ID.ToString()).ToList();
                _favoritesLoaded = true;
                App.RootFrame.Dispatcher.BeginInvoke(() =>
                {
                    FavoriteList = favorites;
                });
            });
        }

        private Task InitDates()
        {
            return Task.Run(() =>
            {
                _datesLoaded = false;
                ObservableCollection<PictureObject> list = new ObservableCollection<PictureObject>();
                App.ZmediaInstance.GetAllItems(PlayToLibrary.Utils.MediaType.Picture).ToList<uint>().ForEach((x) =>
                {
                    PictureObject picture = new PictureObject(x, App.ZmediaInstance);
                    list.Add(picture);
                });
                // Counted before sorting; sorting leaves the count unchanged.
                PictureCount = list.Count;
                // Oldest first; OrderBy is stable, so pictures with equal dates keep the order
                // ZmediaInstance returned them in.
                list = new ObservableCollection<PictureObject>(list.OrderBy((x) => x.Date));
                GroupedPicturesIDs = list.Select<PictureObject, string>((x) => x.ID.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToList();
                // Given the sorted list, this yields month groups ordered from oldest to newest.
                ObservableCollection<KeyedList<string, PictureObject>> pictures = GroupPictures(list);
                _datesLoaded = true;
                App.RootFrame.Dispatcher.BeginInvoke(() =>
                {
                    // Queued like the other loads; a null value, from an empty library, makes
                    // ShowGroupedLonelyHereText true.
                    GroupedPictures = pictures;
                });
            });
        }

        #endregion
    }
}
