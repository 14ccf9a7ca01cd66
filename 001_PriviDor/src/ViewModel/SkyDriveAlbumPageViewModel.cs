using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using PlayToLibrary.Utils;
using PriviDor.DataModel;
using PriviDor.Utils;

namespace PriviDor.ViewModel
{
    /// <summary>
    /// One OneDrive folder: its sub-folders and the media the settings allow (pictures always,
    /// songs with Music on, videos with Video on), in the order OneDrive lists them.
    /// </summary>
    public class SkyDriveAlbumPageViewModel : BaseViewModel
    {
        private SkyDriveFolderObject _currentAlbum;
        private MediaAlbum _mediaQ = new MediaAlbum { Id = "", Q = new List<SkyDriveMediaObject>() };
        private List<string> _mediaIdQ = new List<string>();
        private bool _overlay;

        /// <summary>
        /// Raised with Error and Info "authentication" when the folder cannot be read because
        /// sign-in failed, and with DownloadCompleted when the listing has been loaded.
        /// </summary>
        public event EventHandler<SkyDriveEventArg> SkyDriveEvent;

        public SkyDriveFolderObject CurrentAlbum
        {
            get { return _currentAlbum; }
            private set { _currentAlbum = value; NotifyPropertyChanged("CurrentAlbum"); }
        }

        /// <summary>
        /// The folder's media; Id stays empty until a listing has been loaded.
        /// </summary>
        public MediaAlbum MediaQ
        {
            get { return _mediaQ; }
        }

        /// <summary>
        /// The ids of MediaQ's items, in the same order.
        /// </summary>
        public List<string> MediaIdQ
        {
            get { return _mediaIdQ; }
        }

        public int Index { get; set; }

        /// <summary>
        /// True while the page waits for a download of the item chosen.
        /// </summary>
        public bool Overlay
        {
            get { return _overlay; }
            set { _overlay = value; NotifyPropertyChanged("Overlay"); }
        }

        public string Name
        {
            get { return _currentAlbum == null ? null : _currentAlbum.Name; }
        }

        /// <summary>
        /// Lists the folder with this id, or the OneDrive root when id is null. Signs in on the
        /// first request and sets App.Skydrive.RootId, the part every item id of the user holds.
        /// </summary>
        public async Task Initialize(string id, string name, string count)
        {
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(App.Skydrive.RootId))
            {
                ILiveOperationResult root = await App.Skydrive.GetResultAsync("me/skydrive");
                if (root == null)
                {
                    raiseSkyDriveEvent(SkyDriveEventArg.State.Error, "authentication");
                    return;
                }
                App.Skydrive.RootId = ((string)root.Result["id"]).Replace("folder.", "");
                if (string.IsNullOrEmpty(id))
                {
                    id = (string)root.Result["id"];
                    name = (string)root.Result["name"];
                    count = Convert.ToString(value(root.Result, "count"));
                }
            }

            ILiveOperationResult listing = await App.Skydrive.GetResultAsync(id + "/files");
            if (listing == null)
            {
                raiseSkyDriveEvent(SkyDriveEventArg.State.Error, "authentication");
                return;
            }

            int size;
            int.TryParse(count, out size);
            var album = new SkyDriveFolderObject(id, name, size);
            var media = new List<SkyDriveMediaObject>();
            foreach (IDictionary<string, object> item in (IEnumerable)listing.Result["data"])
            {
                IModel child = createItem(item);
                if (child == null)
                {
                    continue;
                }
                album.ChildItems.Add(child);
                if (child is SkyDriveMediaObject)
                {
                    media.Add((SkyDriveMediaObject)child);
                    _mediaIdQ.Add(child.ID_S);
                }
            }
            _mediaQ.Q = media;
            _mediaQ.Id = id;
            CurrentAlbum = album;
            raiseSkyDriveEvent(SkyDriveEventArg.State.DownloadCompleted, null);
        }

        /// <summary>
        /// A folder, a picture, or a song or video when its setting is on; null for anything else.
        /// </summary>
        private IModel createItem(IDictionary<string, object> item)
        {
            string id = (string)item["id"];
            string name = (string)item["name"];
            string thumbnail = value(item, "picture") as string;
            string source = value(item, "source") as string;
            int size = Convert.ToInt32(value(item, "size"));
            switch (value(item, "type") as string)
            {
                case "folder":
                    return new SkyDriveFolderObject(id, name, Convert.ToInt32(value(item, "count")));
                case "photo":
                    return new SkyDriveMediaObject(id, name, thumbnail, source, size, MediaType.Picture)
                    {
                        Width = Convert.ToUInt32(value(item, "width")),
                        Height = Convert.ToUInt32(value(item, "height"))
                    };
                case "audio":
                    if (!App.PlayToConnect.Music)
                    {
                        return null;
                    }
                    return new SkyDriveMediaObject(id, name, thumbnail, source, size, MediaType.Song)
                    {
                        Title = value(item, "title") as string,
                        Artist = value(item, "artist") as string,
                        Album = value(item, "album") as string,
                        Genre = value(item, "genre") as string,
                        Duration = Convert.ToInt32(value(item, "duration"))
                    };
                case "video":
                    if (!App.PlayToConnect.Video)
                    {
                        return null;
                    }
                    return new SkyDriveMediaObject(id, name, thumbnail, source, size, MediaType.Video)
                    {
                        Duration = Convert.ToInt32(value(item, "duration")),
                        Bitrate = Convert.ToInt32(value(item, "bitrate")),
                        Width = Convert.ToUInt32(value(item, "width")),
                        Height = Convert.ToUInt32(value(item, "height"))
                    };
            }
            return null;
        }

        /// <summary>
        /// The field's value, or null when the item has no such field.
        /// </summary>
        private static object value(IDictionary<string, object> item, string key)
        {
            object result;
            item.TryGetValue(key, out result);
            return result;
        }

        private void raiseSkyDriveEvent(SkyDriveEventArg.State status, string info)
        {
            if (SkyDriveEvent != null)
            {
                SkyDriveEvent(this, new SkyDriveEventArg { Status = status, Info = info });
            }
        }
    }
}
