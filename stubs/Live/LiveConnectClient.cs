// Stand-in for the Live SDK's REST client (Microsoft.Live.LiveConnectClient and its results): GET
// answers from the user's OneDrive (OneDrive.cs, the folder PHONE_ONEDRIVE), and a background
// download copies the file into the app's local folder (PHONE_LOCAL, the isolated store's root) at
// the place the app names, as the phone's background transfer service does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Live
{
    /// <summary>When background transfers may run; the stand-in phone is always on Wi-Fi and power.</summary>
    public enum BackgroundTransferPreferences
    {
        None,
        AllowCellular,
        AllowBattery,
        AllowCellularAndBattery
    }

    /// <summary>A REST answer: the JSON text and the same as a dictionary (objects are
    /// Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, numbers int or long).</summary>
    public class LiveOperationResult
    {
        internal LiveOperationResult(IDictionary<string, object> result)
        {
            Result = result;
            RawResult = JsonSerializer.Serialize(result, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        public string RawResult { get; private set; }

        public IDictionary<string, object> Result { get; private set; }
    }

    /// <summary>A background download still running.</summary>
    public class LivePendingDownload
    {
        readonly Task _transfer;

        internal LivePendingDownload(Task transfer)
        {
            _transfer = transfer;
        }

        /// <summary>Completes when the download does.</summary>
        public Task AttachAsync()
        {
            return _transfer;
        }
    }

    public class LiveConnectClient
    {
        static readonly List<LivePendingDownload> _pending = new List<LivePendingDownload>();

        public LiveConnectClient(LiveConnectSession session)
        {
        }

        public BackgroundTransferPreferences BackgroundTransferPreferences { get; set; }

        /// <summary>GET a REST path: "me/skydrive", "me/skydrive/files", "ID", "ID/files" (see
        /// OneDrive.cs). An unknown path throws FileNotFoundException.</summary>
        public Task<LiveOperationResult> GetAsync(string path, CancellationToken ct)
        {
            return Task.Run(() => new LiveOperationResult(OneDrive.Get(path)), ct);
        }

        /// <summary>Copies the file "ID/content" names to downloadLocation, a path in the isolated
        /// store such as /shared/transfers/NAME (folders are made as needed).</summary>
        public Task BackgroundDownloadAsync(string path, Uri downloadLocation, CancellationToken ct)
        {
            string id = path.EndsWith("/content") ? path.Substring(0, path.Length - "/content".Length) : path;
            string local = Environment.GetEnvironmentVariable("PHONE_LOCAL");
            string target = Path.Combine(Path.GetFullPath(string.IsNullOrEmpty(local) ? "local" : local),
                downloadLocation.OriginalString.Replace('\\', '/').TrimStart('/'));
            LivePendingDownload pending = null;
            Task transfer;
            lock (_pending)
            {
                transfer = Task.Run(async () =>
                {
                    try
                    {
                        string file = OneDrive.FileOf(id);
                        if (file == null)
                        {
                            throw new FileNotFoundException("resource_not_found: the resource '" + id + "' does not exist.");
                        }
                        ct.ThrowIfCancellationRequested();
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        try
                        {
                            using (FileStream from = File.OpenRead(file))
                            using (FileStream to = File.Create(target))
                            {
                                await from.CopyToAsync(to, ct);
                            }
                        }
                        catch (Exception)
                        {
                            File.Delete(target);
                            throw;
                        }
                    }
                    finally
                    {
                        lock (_pending)
                        {
                            _pending.Remove(pending);
                        }
                    }
                });
                pending = new LivePendingDownload(transfer);
                _pending.Add(pending);
            }
            return transfer;
        }

        /// <summary>The background downloads of this app not yet finished.</summary>
        public IEnumerable<LivePendingDownload> GetPendingBackgroundDownloads()
        {
            lock (_pending)
            {
                return _pending.ToList();
            }
        }
    }
}
