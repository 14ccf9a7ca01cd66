// Stand-in for the user's OneDrive behind the Live SDK: the folder PHONE_ONEDRIVE. Answers the REST
// paths the app asks for with the item objects of the Live REST API, and serves each file's content
// over HTTP on 127.0.0.1 (the "source" address), as OneDrive's content servers do.
//
// Ids: the root is "folder.<user>", a folder "folder.<user>.<path>", a file "file.<user>.<path>",
// where <user> is 16 hex digits derived from the drive folder's full path and <path> is the path
// relative to the drive with '/' written '!' and every byte other than A-Z a-z 0-9 - _ . written
// ~XX (hex). A name starting with '.' is hidden.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PlayToRT;

namespace Microsoft.Live
{
    internal static class OneDrive
    {
        static readonly string[] Photos = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };
        static readonly string[] Audio = { ".mp3", ".wma", ".aac", ".m4a", ".wav" };
        static readonly string[] Videos = { ".mp4", ".avi", ".wmv", ".mov", ".m4v", ".3gp" };
        static readonly object _lock = new object();
        static HttpListener _listener;
        static string _contentBase;

        /// <summary>The drive folder (PHONE_ONEDRIVE), or null when unset: an empty drive.</summary>
        static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("PHONE_ONEDRIVE");
                return string.IsNullOrEmpty(root) ? null : Path.TrimEndingDirectorySeparator(Path.GetFullPath(root));
            }
        }

        static string User
        {
            get
            {
                ulong hash = 14695981039346656037UL;
                foreach (byte b in Encoding.UTF8.GetBytes(Root ?? ""))
                {
                    hash = (hash ^ b) * 1099511628211UL;
                }
                return hash.ToString("x16");
            }
        }

        /// <summary>The answer to GET path: "me/skydrive", "me/skydrive/files", "ID", "ID/files", each
        /// with optional ?filter=folders,photos,videos,audio and ?sort_by=name|created|updated|size
        /// &amp;sort_order=ascending|descending.</summary>
        internal static Dictionary<string, object> Get(string path)
        {
            string query = "";
            int q = path.IndexOf('?');
            if (q >= 0)
            {
                query = path.Substring(q + 1);
                path = path.Substring(0, q);
            }
            string[] parts = path.Trim('/').Split('/');
            string item = "";
            bool folder = true;
            int rest = 2;
            if (parts.Length < 2 || parts[0] != "me" || parts[1] != "skydrive")
            {
                item = RelativePath(parts[0], out folder);
                if (item == null || item != "" && (folder ? !Directory.Exists(Full(item)) : !File.Exists(Full(item))))
                {
                    // A missing item surfaces as FileNotFoundException in this stub, whereas the
                    // Live SDK reports REST errors such as resource_not_found as
                    // LiveConnectException carrying the error code.
                    throw new FileNotFoundException("resource_not_found: the resource '" + parts[0] + "' does not exist.");
                }
                rest = 1;
            }
            if (parts.Length == rest)
            {
                return Describe(item, folder);
            }
            if (parts.Length == rest + 1 && parts[rest] == "files" && folder)
            {
                return new Dictionary<string, object> { { "data", List(item, query) } };
            }
            throw new FileNotFoundException("request_url_invalid: the URL '" + path + "' is not valid.");
        }

        /// <summary>The full path of the file with this id, or null.</summary>
        internal static string FileOf(string id)
        {
            string relative = RelativePath(id, out bool folder);
            return relative != null && !folder && File.Exists(Full(relative)) ? Full(relative) : null;
        }

        static string Full(string relative)
        {
            string root = Root;
            return root == null ? null : relative == "" ? root : root + "/" + relative;
        }

        /// <summary>
        /// Ids here are computed from the relative path, so renaming or moving a file or folder
        /// changes its id, unlike OneDrive, which keeps an item's id across renames and moves.
        /// </summary>
        static string Id(string relative, bool folder)
        {
            if (relative == "")
            {
                return "folder." + User;
            }
            var id = new StringBuilder(folder ? "folder." : "file.").Append(User).Append('.');
            foreach (byte b in Encoding.UTF8.GetBytes(relative))
            {
                char c = (char)b;
                if (c == '/')
                {
                    id.Append('!');
                }
                else if (c < 128 && (char.IsAsciiLetterOrDigit(c) || c == '-' || c == '_' || c == '.'))
                {
                    id.Append(c);
                }
                else
                {
                    id.Append('~').Append(b.ToString("X2"));
                }
            }
            return id.ToString();
        }

        /// <summary>Maps an id back to its path relative to the drive ("" for the root), or null.</summary>
        static string RelativePath(string id, out bool folder)
        {
            folder = id.StartsWith("folder.");
            string prefix = (folder ? "folder." : "file.") + User;
            if (folder && id == prefix)
            {
                return "";
            }
            if (!id.StartsWith(prefix + "."))
            {
                return null;
            }
            var bytes = new List<byte>();
            string encoded = id.Substring(prefix.Length + 1);
            for (int i = 0; i < encoded.Length; i++)
            {
                if (encoded[i] == '!')
                {
                    bytes.Add((byte)'/');
                }
                else if (encoded[i] == '~' && i + 2 < encoded.Length && byte.TryParse(encoded.Substring(i + 1, 2), NumberStyles.HexNumber, null, out byte b))
                {
                    bytes.Add(b);
                    i += 2;
                }
                else
                {
                    bytes.Add((byte)encoded[i]);
                }
            }
            string relative = Encoding.UTF8.GetString(bytes.ToArray());
            bool inside = relative.Length > 0 && relative.Split('/').All(s => s.Length > 0 && s[0] != '.');
            return inside && Id(relative, folder) == id ? relative : null;
        }

        static List<object> List(string folder, string query)
        {
            Dictionary<string, string> args = query.Split('&').Where(a => a.Contains('='))
                .GroupBy(a => a.Substring(0, a.IndexOf('=')))
                .ToDictionary(g => g.Key, g => Uri.UnescapeDataString(g.First().Substring(g.Key.Length + 1)));
            string[] filter = args.ContainsKey("filter") ? args["filter"].Split(',') : null;
            var items = new List<Dictionary<string, object>>();
            foreach (string entry in Children(folder))
            {
                bool isFolder = Directory.Exists(Full(entry));
                Dictionary<string, object> item = Describe(entry, isFolder);
                string type = (string)item["type"];
                if (filter == null || filter.Contains(type == "folder" ? "folders" : type == "photo" ? "photos" : type == "video" ? "videos" : type))
                {
                    items.Add(item);
                }
            }
            if (args.TryGetValue("sort_by", out string sortBy) && (sortBy == "created" || sortBy == "updated" || sortBy == "size"))
            {
                Func<Dictionary<string, object>, string> key = sortBy == "size"
                    ? i => Convert.ToInt64(i["size"]).ToString("D20")
                    : i => (string)i[sortBy + "_time"];
                items = items.OrderBy(key, StringComparer.Ordinal).ToList();
            }
            if (args.TryGetValue("sort_order", out string order) && order == "descending")
            {
                items.Reverse();
            }
            return items.Cast<object>().ToList();
        }

        /// <summary>Visible entries of a folder, by name.</summary>
        static IEnumerable<string> Children(string folder)
        {
            if (!Directory.Exists(Full(folder)))
            {
                return Enumerable.Empty<string>();
            }
            return Directory.EnumerateFileSystemEntries(Full(folder))
                .Select(Path.GetFileName)
                .Where(n => !n.StartsWith("."))
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ThenBy(n => n, StringComparer.Ordinal)
                .Select(n => folder == "" ? n : folder + "/" + n);
        }

        static Dictionary<string, object> Describe(string relative, bool folder)
        {
            string full = Full(relative);
            string parent = relative.Contains('/') ? relative.Substring(0, relative.LastIndexOf('/')) : "";
            var item = new Dictionary<string, object>
            {
                { "id", Id(relative, folder) },
                { "name", relative == "" ? "OneDrive" : Path.GetFileName(relative) },
                { "parent_id", relative == "" ? null : Id(parent, true) },
                { "created_time", Time(Directory.Exists(full) || File.Exists(full) ? File.GetCreationTimeUtc(full) : DateTime.UtcNow) },
                { "updated_time", Time(Directory.Exists(full) || File.Exists(full) ? File.GetLastWriteTimeUtc(full) : DateTime.UtcNow) }
            };
            if (folder)
            {
                item["type"] = "folder";
                item["count"] = Children(relative).Count();
                item["size"] = Number(Directory.Exists(full) ? Directory.EnumerateFiles(full, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length) : 0);
                return item;
            }
            string extension = Path.GetExtension(relative).ToLowerInvariant();
            string source = ContentBase + Id(relative, false);
            item["size"] = Number(new FileInfo(full).Length);
            item["source"] = source;
            if (Photos.Contains(extension))
            {
                ZMediaLibHeaders.ReadImageSize(full, out int width, out int height);
                item["type"] = "photo";
                item["picture"] = source;
                item["width"] = width;
                item["height"] = height;
            }
            else if (Audio.Contains(extension))
            {
                item["type"] = "audio";
                item["title"] = Path.GetFileNameWithoutExtension(relative);
                // Artist, album and genre are always null in this stub, whereas OneDrive fills
                // them from the audio file's tags when they are present.
                item["artist"] = null;
                item["album"] = null;
                item["genre"] = null;
                int duration, bitrate;
                if (!ZMediaLibHeaders.ReadWave(full, out duration, out bitrate) && extension == ".mp3")
                {
                    ZMediaLibHeaders.ReadMpegAudio(full, out duration, out bitrate);
                }
                item["duration"] = duration;
            }
            else if (Videos.Contains(extension))
            {
                ZMediaLibHeaders.ReadIsoMedia(full, out int duration, out int bitrate);
                item["type"] = "video";
                item["duration"] = duration;
                item["bitrate"] = bitrate;
                // Video width and height are fixed at 0 in this stub, while OneDrive reports the
                // video's frame size.
                item["width"] = 0;
                item["height"] = 0;
            }
            else
            {
                item["type"] = "file";
            }
            return item;
        }

        static string Time(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'+0000'", CultureInfo.InvariantCulture);
        }

        static object Number(long value)
        {
            return value <= int.MaxValue ? (object)(int)value : value;
        }

        /// <summary>"http://127.0.0.1:PORT/"; the content server starts on first use.</summary>
        static string ContentBase
        {
            get
            {
                lock (_lock)
                {
                    if (_listener == null)
                    {
                        var probe = new TcpListener(IPAddress.Loopback, 0);
                        probe.Start();
                        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                        probe.Stop();
                        _contentBase = "http://127.0.0.1:" + port + "/";
                        _listener = new HttpListener();
                        _listener.Prefixes.Add(_contentBase);
                        _listener.Start();
                        Task.Run(Serve);
                    }
                    return _contentBase;
                }
            }
        }

        /// <summary>GET /ID sends that file.</summary>
        static async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context = await _listener.GetContextAsync();
                _ = Task.Run(async () =>
                {
                    try
                    {
                        string file = FileOf(Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
                        if (file == null)
                        {
                            context.Response.StatusCode = 404;
                        }
                        else
                        {
                            // The whole file is always sent and any Range header is ignored,
                            // unlike OneDrive's content servers, which answer ranged requests with
                            // partial content.
                            using (FileStream stream = File.OpenRead(file))
                            {
                                context.Response.ContentType = ContentType(file);
                                context.Response.ContentLength64 = stream.Length;
                                await stream.CopyToAsync(context.Response.OutputStream);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        context.Response.Close();
                    }
                });
            }
        }

        static string ContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".gif":
                    return "image/gif";
                case ".bmp":
                    return "image/bmp";
                case ".mp3":
                    return "audio/mpeg";
                case ".wma":
                    return "audio/x-ms-wma";
                case ".aac":
                    return "audio/aac";
                case ".m4a":
                    return "audio/mp4";
                case ".wav":
                    return "audio/wav";
                case ".mp4":
                case ".m4v":
                    return "video/mp4";
                case ".avi":
                    return "video/x-msvideo";
                case ".wmv":
                    return "video/x-ms-wmv";
                case ".mov":
                    return "video/quicktime";
                case ".3gp":
                    return "video/3gpp";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
