using System;
using PlayToLibrary.Utils;

namespace PriviDor.DataModel
{
    /// <summary>
    /// The phone's local media library as the app sees it: ZMediaManager's caches of pictures,
    /// videos and music, looked up by library id. Unknown ids give 0, an empty string or an empty
    /// array.
    /// </summary>
    public interface IZmediaInterface
    {
        void Init();

        void Close();

        void GenerateImageCache();

        void GenerateAudioCache();

        void GenerateVideoCache();

        UInt32[] GetAllItems(MediaType type);

        UInt32[] GetItems(MediaType inType, UInt32 mediaId, MediaType outType);

        UInt32[] GetRootAlbums();

        UInt32 GetPictureRootId();

        /// <summary>
        /// The creation time as a Windows file time (UTC).
        /// </summary>
        Int64 GetItemFileTime(MediaType type, UInt32 mediaId);

        Int64 GetItemFileTimeModified(uint mediaId);

        String GetItemFileName(MediaType type, UInt32 mediaId);

        String GetItemName(MediaType type, UInt32 mediaId);

        Byte[] GetItemThumbnail(MediaType type, UInt32 mediaId);

        String GetItemArtPath(MediaType type, UInt32 mediaId);

        String GetItemThumbPath(MediaType type, UInt32 mediaId);

        UInt32 GetItemDisplayWidth(MediaType type, UInt32 mediaId);

        UInt32 GetItemDisplayHeight(MediaType type, UInt32 mediaId);

        String GetItemFilePath(MediaType type, UInt32 mediaId);

        /// <summary>
        /// The length of a song or video in milliseconds.
        /// </summary>
        Int32 GetItemDuration(MediaType type, UInt32 mediaId);

        Int32 GetItemSize(MediaType type, UInt32 mediaId);

        /// <summary>
        /// A FormatCode value.
        /// </summary>
        Int32 GetItemFileType(MediaType type, UInt32 mediaId);

        UInt32 GetItemParentId(MediaType type, uint mediaId);

        String GetItemMusicGenre(MediaType type, UInt32 mediaId);

        Int32 GetItemBitrate(MediaType type, UInt32 mediaId);
    }
}
