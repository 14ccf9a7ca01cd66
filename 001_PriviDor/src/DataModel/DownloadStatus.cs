namespace PriviDor.DataModel
{
    /// <summary>
    /// State of a OneDrive download; OK is 0.
    /// </summary>
    public enum DownloadStatus
    {
        OK = 0,
        READY = OK,
        PENDING,
        FAILED
    }
}
