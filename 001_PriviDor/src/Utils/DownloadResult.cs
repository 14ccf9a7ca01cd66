/*
 * Event payload describing the outcome of one download: status, item ID, saved path, size and
 * whether the user started it.
 */
using System;
using PriviDor.DataModel;

namespace PriviDor.Utils
{
    public class DownloadResult : EventArgs
    {
        public DownloadStatus Status { get; set; }
        public string Id { get; set; }
        public string FilePath { get; set; }
        public int Size { get; set; }
        public bool FromUser { get; set; }
    }
}
