/*
 * Wraps Live Connect access to a user's cloud storage. It signs in, runs cached GET queries and
 * downloads media files into isolated storage, reporting each step through the DownloadDone event.
 * A one-shot timer asks an NTP client for the clock offset and whether the network answered.
 * Authenticate refuses to sign in until that check has succeeded and the offset is within the
 * configured limit, and Wi-Fi changes rearm the timer. GetResultAsync signs in on first use, while
 * DownloadAsync needs a client that is already connected. Downloads go to a transfer folder, move
 * into the store root and leave a pending queue that blocks duplicate requests. In slideshow mode,
 * each finished download fetches the next album item.
 */
using Microsoft.Live;
using PriviDor.DataModel;
using PlayToLibrary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PriviDor.Utils
{
    public class SkyDrive : ISkyDrive, IDisposable
    {
        private LiveAuthClient authClient_;
        private LiveConnectClient connectClient_;
        private readonly string CLIENTID = "YOUR_LIVE_CLIENT_ID";
        /// <summary>
        /// These scopes are requested both by the silent session restore and by the interactive
        /// login.
        /// </summary>
        private readonly string[] SCOPE = { "wl.photos", "wl.signin", "wl.skydrive", "wl.offline_access" };
        /// <summary>
        /// Background transfers are written here first and only moved into the store root once they
        /// complete.
        /// </summary>
        private readonly string downloadFolder = "/shared/transfers/";
        /// <summary>
        /// Holds a result raised while the app was not connected, so that the next handler added to
        /// DownloadDone still receives it.
        /// </summary>
        private DownloadResult downloadDoneInBackground_;
        /// <summary>
        /// Keyed by the exact query string, with no expiry or eviction, so a repeated query never
        /// reaches the network again.
        /// </summary>
        private IDictionary<string, object> skyDriveCache_ = new Dictionary<string, object>();
        /// <summary>
        /// Items that are downloading, matched by ID_S. An ID in this list makes DownloadAsync
        /// return at once.
        /// </summary>
        private IList<SkyDriveMediaObject> downLoadQ_ = new List<SkyDriveMediaObject>();
        /// <summary>
        /// The slideshow playlist, which handleFinishedDownload walks to find the item after a
        /// finished one.
        /// </summary>
        private MediaAlbum mediaQ_ = new MediaAlbum { Id = "", Q = new List<SkyDriveMediaObject>() };
        private string rootId_ = "";
        /// <summary>
        /// Mirrors the last media item a user asked for, under the same six keys that
        /// RestoreSkyDriveMediaFromStorage reads.
        /// </summary>
        private IDictionary<string, string> skyDriveMediaShared_ = new Dictionary<string, string>();
        private CancellationTokenSource tokenSource_;

        /// <summary>
        /// Set by Dispose so that a download ending after disposal returns before its file is
        /// moved.
        /// </summary>
        private bool closePending_;
        private NtpClient ntpClient_;
        private Timer timer_;

        public SkyDrive()
        {
            authClient_ = new LiveAuthClient(CLIENTID);
            tokenSource_ = new CancellationTokenSource();
            ntpClient_ = new NtpClient();
            App.PlayToConnect.ConnectionEventHandler += PlayToConnect_WifiEventHandler;
            // Due after 1000 ms with an infinite period, so it runs once. Until its callback
            // fires, InternetConnection is false and Authenticate fails.
            timer_ = new Timer(_ =>
                ntpClient_.GetTimeDelta((delta, answered) =>
                {
                    TimeDelta = delta;
                    InternetConnection = answered;
                }), null, 1000, Timeout.Infinite);
        }

        public async Task<bool> Authenticate()
        {
            // The configured limit is scaled by 86400 (3600 * 24) before comparing: a setting of 1
            // allows an offset of up to 86400.
            if (!InternetConnection || TimeDelta > App.PlayToConnect.TimeDelta * 3600 * 24)
                return false;

            try
            {
                App.PlaytoContext.IsProgressing = true;

                // InitializeAsync tries to reuse a saved session. Only if that is not connected
                // does LoginAsync ask the user to sign in.
                LiveLoginResult result = await authClient_.InitializeAsync(SCOPE);

                if (result.Status != LiveConnectSessionStatus.Connected)
                {
                    result = await authClient_.LoginAsync(SCOPE);
                }

                if (result != null && result.Status == LiveConnectSessionStatus.Connected)
                {
                    connectClient_ = new LiveConnectClient(authClient_.Session);

                    BackgroundTransferPreferences pref;
                    // If the stored preference does not parse, pref keeps its default value and
                    // that is what the client uses.
                    Enum.TryParse(App.PlayToConnect.BackgroundTransferPref, out pref);
                    connectClient_.BackgroundTransferPreferences = pref;

                    App.PlaytoContext.IsProgressing = false;
                    // Not awaited, so reattaching old transfers runs alongside the caller.
                    CleanPendingDownload();
                    return true;
                }
            }
            catch (LiveAuthException ex)
            {
                OneDriveError = ex.ErrorCode;
            }
            catch (Exception) { /* ignore */ }

            // Reached on every failure path, including a login that returns a status other than
            // Connected.
            App.PlaytoContext.IsProgressing = false;

            return false;
        }

        public MediaAlbum MediaQ { get { return mediaQ_; } set { mediaQ_ = value; } }

        public string RootId { get { return rootId_; } set { rootId_ = value; } }

        public string FinishedDownload { get; private set; }

        /// <summary>
        /// True while at least one download is queued and not yet finished or failed.
        /// </summary>
        public bool IsDownLoadPending { get { return downLoadQ_.Count() != 0; } }

        public IDictionary<string, string> SkyDriveMediaShared
        {
            get { return skyDriveMediaShared_; }
            set { skyDriveMediaShared_ = value; }
        }

        /// <summary>
        /// Set only by the NTP callback: true when the time server answered.
        /// </summary>
        public bool InternetConnection { get; private set; }

        public long TimeDelta { get; private set; }

        public string OneDriveError { get; private set; }

        private event DownloadComplete downloadDone;

        public event DownloadComplete DownloadDone
        {
            // A stored background result is replayed only to the first handler added after it was
            // stored, then cleared.
            add
            {
                if (downloadDoneInBackground_ != null)
                {
                    value.Invoke(this, downloadDoneInBackground_);
                    downloadDoneInBackground_ = null;
                }
                
                downloadDone += value;
            }
            remove { downloadDone -= value; }
        }

        public async Task<ILiveOperationResult> GetResultAsync(string query)
        {
            LiveOperationResult result = null;
            // A linear scan over the cache. A hit returns the stored result without touching the
            // network or the progress flag.
            foreach (KeyValuePair<string, object> entry in skyDriveCache_)
            {
                if (entry.Key == query)
                {
                    result = (LiveOperationResult)entry.Value;
                    return new LiveOperationResultAdapter(result);
                }
            }

            if (result == null)
            {
                try
                {
                    // Signs in lazily. A failed sign-in returns null before any request is made.
                    if (connectClient_ == null && !await Authenticate())
                        return null;

                    App.PlaytoContext.IsProgressing = true;
                    result = await connectClient_.GetAsync(query, tokenSource_.Token);
                    // Stored only after a successful GET. Cancelled or failed requests leave
                    // result null, so the method returns null.
                    skyDriveCache_[query] = result;
                }
                catch (TaskCanceledException) { /* ignore */ }
                catch (Exception) { /* ignore */ }
            }

            App.PlaytoContext.IsProgressing = false;

            return result == null ? null : new LiveOperationResultAdapter(result);
        }

        /// <summary>
        /// Expects at least six strings, in the order id, name, thumbnail, downloadUri, fileSize,
        /// type. A non-integer size or an unknown type name throws after the shared dictionary has
        /// already been refilled.
        /// </summary>
        public IDictionary<string, object> RestoreSkyDriveMediaFromStorage(IList<string> items)
        {
            skyDriveMediaShared_.Clear();
            skyDriveMediaShared_.Add("id", items[0]);
            skyDriveMediaShared_.Add("name", items[1]);
            skyDriveMediaShared_.Add("thumbnail", items[2]);
            skyDriveMediaShared_.Add("downloadUri", items[3]);
            skyDriveMediaShared_.Add("fileSize", items[4]);
            skyDriveMediaShared_.Add("type", items[5]);

            var sdm = new SkyDriveMediaObject(items[0], items[1], items[2], items[3], int.Parse(items[4]),
                (MediaType)Enum.Parse(typeof(MediaType), items[5]));

            return sdm.FormItemParameters();
        }

        private void SerializeSkyDriveMedia(SkyDriveMediaObject o)
        {
            skyDriveMediaShared_.Clear();
            skyDriveMediaShared_.Add("id", o.ID_S);
            skyDriveMediaShared_.Add("name", o.Name);
            skyDriveMediaShared_.Add("thumbnail", o.ThumbnailPath);
            skyDriveMediaShared_.Add("downloadUri", o.DownloadUri);
            skyDriveMediaShared_.Add("fileSize", o.Size.ToString());
            skyDriveMediaShared_.Add("type", o.Type.ToString());
        }

        public async Task<bool> DownloadAsync(SkyDriveMediaObject media, bool fromUI)
        {
            // A request for an ID already in flight returns true without starting a second
            // transfer or raising any event.
            foreach (var m in downLoadQ_)
                if (m.ID_S == media.ID_S)
                    return true;

            App.PlaytoContext.IsProgressing = true;
            if (fromUI)
                SerializeSkyDriveMedia(media);

            downLoadQ_.Add(media);
            FinishedDownload = null;

            string path = string.Empty;
            // The local name is the ID plus the name's extension. ID "abc" with name "pic.jpg"
            // gives "abc.jpg" and a temporary path of "/shared/transfers/abc.jpg"; a name without
            // '.' gives "abc".
            string file = media.ID_S + Path.GetExtension(media.Name);
                        
            string transferPath = downloadFolder + file;
            int size = 0;

            try
            {
                using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // A file already in the store skips the transfer and goes straight to the OK
                    // result with its stored size.
                    if (!iso.FileExists(file))
                    {
                        // start with the "pending" state
                        if (downloadDone != null)
                            downloadDone(this, new DownloadResult
                                {
                                    Status = DownloadStatus.PENDING,
                                    FilePath = path,
                                    Size = 0,
                                    Id = media.ID_S,
                                    FromUser = fromUI
                                });

                        var token = tokenSource_.Token;

                        // Fails with an exception if Authenticate has not created connectClient_,
                        // which leads to the FAILED event below.
                        await connectClient_.BackgroundDownloadAsync(media.ID_S + "/content",
                            new Uri(transferPath, UriKind.RelativeOrAbsolute), token);

                        if (closePending_)
                            return true;

                        // The transfer folder and the final name differ, so the finished file is
                        // moved from "/shared/transfers/abc.jpg" to "abc.jpg".
                        iso.MoveFile(transferPath, file);
                    }

                    var isoFile = iso.OpenFile(file, FileMode.Open);
                    path = isoFile.Name;
                    // Throws if the file is larger than int.MaxValue bytes, which also ends in the
                    // FAILED event.
                    size = Convert.ToInt32(isoFile.Length);
                    isoFile.Close();

                    // Not awaited. It contains no await, so it runs to the end before
                    // DownloadAsync continues.
                    handleFinishedDownload(new DownloadResult
                        {
                            Status = DownloadStatus.OK,
                            FilePath = path,
                            FromUser = fromUI,
                            Id = media.ID_S,
                            Size = size
                        }, iso);
                }
            }
            catch (InvalidOperationException) { /* ignore */ }
            catch (Exception) // error, notify the caller
            {
                // A failed item leaves the pending queue, so a later request downloads it again.
                downLoadQ_.Remove(media);
                if (downloadDone != null)
                    downloadDone(this, new DownloadResult
                    {
                        Status = DownloadStatus.FAILED,
                        FromUser = fromUI,
                        Id = media.ID_S,
                        Size = 0,
                        FilePath = path
                    });
            }

            App.PlaytoContext.IsProgressing = false;

            return true;
        }

        private async Task handleFinishedDownload(DownloadResult result, IsolatedStorageFile iso)
        {
            // remove the item from pending queue
            foreach (var m in downLoadQ_)
                if (m.ID_S == result.Id)
                {
                    // Removing an item inside the foreach is only valid because the loop stops
                    // right after it.
                    downLoadQ_.Remove(m);
                    FinishedDownload = m.ID_S;
                    break;
                }

            if (downloadDone != null)
                downloadDone(this, result);

            // The event has already been raised, but the result is also kept so a handler added
            // after reconnecting still receives it.
            if (!App.PlaytoContext.Connected)
                downloadDoneInBackground_ = result;

            if (App.PlaytoContext.IsSlideShow)
            {
                var i = 0;
                foreach (var m in mediaQ_.Q)
                {
                    // After the increment, i is the index of the item that follows m.
                    ++i;

                    if (m.ID_S == result.Id)
                    {
                        // Wraps to the start. With three items, finishing the one at index 2 makes
                        // i equal 3, which becomes 0, so the first item is fetched.
                        i = i == mediaQ_.Q.Count ? 0 : i;
                        var next = mediaQ_.Q[i].ID_S + Path.GetExtension(mediaQ_.Q[i].Name);

                        if (!iso.FileExists(next))
                        {
                            // Passing false marks this as a prefetch, so the shared record is not
                            // changed. Nothing is fetched if the next file is already stored.
                            DownloadAsync(mediaQ_.Q[i], false); 
                            break;
                        }
                    }
                }
            }
        }

        private async Task CleanPendingDownload()
        {
            // Transfers still pending from an earlier run are reattached one by one. A failure on
            // one is ignored so the rest are still tried.
            var pendingDownloads = connectClient_.GetPendingBackgroundDownloads();

            foreach (LivePendingDownload liveDownload in pendingDownloads)
            {
                try
                {
                    await liveDownload.AttachAsync();
                }
                catch (Exception) { /* ignore */ }
            }
        }

        private void PlayToConnect_WifiEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "wifiOff" || e.PropertyName == "wifiOn")
                timer_.Change(1000, Timeout.Infinite); // check time
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing from the application-wide event stops it from keeping this
                // instance alive.
                App.PlayToConnect.ConnectionEventHandler -= PlayToConnect_WifiEventHandler;
                // Set before cancelling, so a transfer that completes during cancellation sees it
                // and skips the move.
                closePending_ = true;

                if (tokenSource_ != null)
                {
                    // Cancelling ends pending GETs and downloads. GetResultAsync then returns
                    // null, and a cancelled download reports FAILED.
                    tokenSource_.Cancel();
                    tokenSource_.Dispose();
                }

                if (ntpClient_ != null)
                    ntpClient_.Dispose();

                if (timer_ != null)
                    timer_.Dispose();
            }
        }

        public void Logout()
        {
            // Signs out only the auth client. connectClient_ and the query cache are left
            // unchanged.
            if (authClient_ != null)
                authClient_.Logout();
        }
    }
}
