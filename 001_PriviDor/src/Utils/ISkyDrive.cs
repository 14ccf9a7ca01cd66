/*
 * Declares the OneDrive service the pages use: sign-in, JSON listings fetched by query, and
 * background downloads of media whose completion is reported through DownloadDone.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PriviDor.DataModel;

namespace PriviDor.Utils
{
    public delegate void DownloadComplete(object sender, DownloadResult result);

    /// <summary>
    /// The user's OneDrive: sign-in, listings and background downloads of media to share.
    /// </summary>
    public interface ISkyDrive : IDisposable
    {
        event DownloadComplete DownloadDone;

        MediaAlbum MediaQ { get; set; }
        /// <summary>
        /// The album page view model sets this from the root folder's id without its "folder."
        /// prefix, and fetches the root again while it is empty.
        /// </summary>
        string RootId { get; set; }
        string FinishedDownload { get; }
        bool IsDownLoadPending { get; }
        IDictionary<string, string> SkyDriveMediaShared { get; set; }
        bool InternetConnection { get; }
        long TimeDelta { get; }
        string OneDriveError { get; }

        Task<bool> Authenticate();
        /// <summary>
        /// The album page view model treats a null result as failed sign-in.
        /// </summary>
        Task<ILiveOperationResult> GetResultAsync(string query);
        IDictionary<string, object> RestoreSkyDriveMediaFromStorage(IList<string> items);
        Task<bool> DownloadAsync(SkyDriveMediaObject media, bool fromUI);
        void Logout();
    }
}
