/*
 * Loads the music library into four bindable views for one page: songs, playlists, albums and
 * artists. Initialize generates the audio cache, then runs the four loaders in parallel on
 * background tasks and waits for them while the shared progress flag is on. Each loader fetches
 * ids from the shared media instance, builds objects sorted by name, groups songs, albums and
 * artists by alpha key, and hands the result to the UI thread through the dispatcher. A loaded
 * flag per list keeps that list's empty-state property false until its loader has run.
 */
using PriviDor.DataModel;
using PriviDor.Utils;
using PlayToLibrary.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace PriviDor.ViewModel
{
    public class MusicPageViewModel : BaseViewModel
    {
        private List<AlphaKeyGroup<ArtistObject>> _groupedArtists = new List<AlphaKeyGroup<ArtistObject>>();
        private List<AlphaKeyGroup<SongAlbumObject>> _groupedAlbums = new List<AlphaKeyGroup<SongAlbumObject>>();
        private List<AlphaKeyGroup<SongObject>> _groupedSongs = new List<AlphaKeyGroup<SongObject>>();
        private ObservableCollection<PlaylistObject> _playlists;

        /// <summary>
        /// Set after the first successful Initialize; later calls do nothing, so the library is not
        /// reloaded.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Each flag is cleared when its loader starts and set before the result is dispatched, so
        /// the empty-state properties read true only once that list has been fetched.
        /// </summary>
        private bool _albumsLoaded;
        private bool _artistsLoaded;
        private bool _songsLoaded;
        private bool _playlistsLoaded;

        /// <summary>
        /// Song ids as strings, in the same name order as the songs handed to grouping by
        /// InitSongs; stays null until songs are found.
        /// </summary>
        public List<string> SongIds { get; set; }

        public ObservableCollection<PlaylistObject> Playlists
        {
            get
            {
                return _playlists;
            }
            set
            {
                _playlists = value;
                NotifyPropertyChanged("Playlists");
                NotifyPropertyChanged("ShowPlaylist");
                NotifyPropertyChanged("ShowLonelyHerePlayListText");
            }
        }

        public List<AlphaKeyGroup<ArtistObject>> GroupedArtists
        {
            get
            {
                return _groupedArtists;
            }
            set
            {
                _groupedArtists = value;
                NotifyPropertyChanged("GroupedArtists");
                NotifyPropertyChanged("ShowLonelyHereGroupedArtistsText");
            }
        }
        public List<AlphaKeyGroup<SongAlbumObject>> GroupedAlbums
        {
            get
            {
                return _groupedAlbums;
            }
            set
            {
                _groupedAlbums = value;
                NotifyPropertyChanged("GroupedAlbums");
                NotifyPropertyChanged("ShowLonelyHereGroupedAlbumsText");
            }
        }

        public List<AlphaKeyGroup<SongObject>> GroupedSongs
        {
            get
            {
                return _groupedSongs;
            }
            set
            {
                _groupedSongs = value;
                NotifyPropertyChanged("GroupedSongs");
                NotifyPropertyChanged("ShowLonelyHereGroupedSongText");
            }
        }

        /// <summary>
        /// Example: before InitGroupedArtists runs this is false even though the list is empty;
        /// once the loader finds no artists it becomes true.
        /// </summary>
        public bool ShowLonelyHereGroupedArtistsText
        {
            get { return _artistsLoaded && (GroupedArtists == null || GroupedArtists.Count == 0); }
        }

        public bool ShowLonelyHereGroupedAlbumsText
        {
            get { return _albumsLoaded && (GroupedAlbums == null || GroupedAlbums.Count == 0); }
        }

        public bool ShowPlaylist
        {
            // The opposite of the playlist lonely text once playlists are loaded; both are false
            // before loading.
            get { return _playlistsLoaded && (Playlists != null && Playlists.Count > 0); }
        }

        public bool ShowLonelyHerePlayListText
        {
            get { return _playlistsLoaded && (Playlists == null || Playlists.Count == 0); }
        }

        public bool ShowLonelyHereGroupedSongText
        {
            get { return _songsLoaded && (GroupedSongs == null || GroupedSongs.Count == 0); }
        }

        public MusicPageViewModel()
        {
        }

        /// <summary>
        /// If a loader throws, the exception leaves the await, so the progress flag stays on and
        /// _initialized stays false.
        /// </summary>
        public virtual async Task Initialize()
        {
            if (!_initialized)
            {
                App.PlaytoContext.IsProgressing = true;
                App.ZmediaInstance.GenerateAudioCache();

                // The collection properties are assigned by dispatcher callbacks queued from each
                // task, not within the awaited work itself.
                await Task.WhenAll(InitSongs(),
                                   InitPlaylists(),
                                   InitGroupedAlbums(),
                                   InitGroupedArtists());

                App.PlaytoContext.IsProgressing = false;
                _initialized = true;
            }
        }

        /// <summary>
        /// Searches each song group in turn and returns the first match by id, or null when no
        /// group holds it; SingleOrDefault throws if one group holds two songs with the same id.
        /// </summary>
        public SongObject GetSongObjectFromGroup(uint id)
        {
            foreach (var group in GroupedSongs)
            {
                var song = group.SingleOrDefault(x => x.ID == id);
                if (song != null)
                {
                    return song;
                }
            }

            return null;
        }

        public Task InitSongs()
        {
            return Task.Run(() =>
            {
                // Runs on a thread-pool thread; only the final assignment or notice is marshalled
                // to the UI thread.
                _songsLoaded = false;
                var allSongs = GetAllItems<SongObject>(MediaType.MEDIA_TYPE_MUSIC);

                if (allSongs != null && allSongs.Count > 0)
                {
                    // Sorting by name before building SongIds keeps the id list in the same order
                    // as the songs passed to grouping.
                    var orderedSongs = allSongs.OrderBy(x => x.Name).ToList();
                    //fill the song ids
                    this.SongIds = orderedSongs.Select(x => x.ID.ToString()).ToList();
                    var groupedSongs = ModelFactory.GroupByAlphaKey(orderedSongs);
                    _songsLoaded = true;
                    App.RootFrame.Dispatcher.BeginInvoke(() => GroupedSongs = groupedSongs);
                }
                else
                {
                    _songsLoaded = true;
                    // With no songs the property keeps its current list and only the empty-state
                    // notice is raised, which reads true while that list is empty.
                    App.RootFrame.Dispatcher.BeginInvoke(() => NotifyPropertyChanged("ShowLonelyHereGroupedSongText"));
                }
            });
        }

        public Task InitPlaylists()
        {
            return Task.Run(() =>
            {
                _playlistsLoaded = false;
                // Assigned even when null or empty; ShowPlaylist and the lonely text both derive
                // from it.
                var allPlaylist = GetAllItems<PlaylistObject>(MediaType.MEDIA_TYPE_PLAYLIST);

                _playlistsLoaded = true;
                App.RootFrame.Dispatcher.BeginInvoke(() => Playlists = allPlaylist);
            });
        }

        public Task InitGroupedArtists()
        {
            return Task.Run(() =>
            {
                _artistsLoaded = false;
                var allArtists = GetAllItems<ArtistObject>(MediaType.MEDIA_TYPE_ARTIST);

                if (allArtists != null && allArtists.Count > 0)
                {
                    var groupedArtists = ModelFactory.GroupByAlphaKey(allArtists);
                    _artistsLoaded = true;
                    App.RootFrame.Dispatcher.BeginInvoke(() => GroupedArtists = groupedArtists);
                }
                else
                {
                    _artistsLoaded = true;
                    App.RootFrame.Dispatcher.BeginInvoke(() => NotifyPropertyChanged("ShowLonelyHereGroupedArtistsText"));
                }
            });
        }

        public Task InitGroupedAlbums()
        {
            return Task.Run(() =>
            {
                _albumsLoaded = false;
                var allAlbums = GetAllItems<SongAlbumObject>(MediaType.MEDIA_TYPE_ALBUM);

                if (allAlbums != null && allAlbums.Count > 0)
                {
                    var groupedAlbums = ModelFactory.GroupByAlphaKey(allAlbums);
                    _albumsLoaded = true;
                    App.RootFrame.Dispatcher.BeginInvoke(() => GroupedAlbums = groupedAlbums);
                }
                else
                {
                    _albumsLoaded = true;
                    App.RootFrame.Dispatcher.BeginInvoke(() => NotifyPropertyChanged("ShowLonelyHereGroupedAlbumsText"));
                }
            });
        }

        private ObservableCollection<T> GetAllItems<T>(MediaType type) where T : MediaObject
        {
            var allIds = App.ZmediaInstance.GetAllItems(type);
            // A null id list yields null rather than an empty collection, and the callers test for
            // that.
            if (allIds == null)
            {
                return null;
            }

            // Builds one object per id through ModelFactory and sorts by Name. Example: ids 7 and
            // 3 named B and A yield a collection of A then B.
            var items = allIds.Select(id => ModelFactory.CreateObject<T>(id, App.ZmediaInstance)).OrderBy(x => x.Name).ToList();
            return new ObservableCollection<T>(items);
        }
    }
}
