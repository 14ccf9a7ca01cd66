using PlayToRT;

namespace PlayToLibrary
{
    /// <summary>
    /// A thin wrapper over the phone's native media library. Every method returns an int status,
    /// 0 for success, and gives its results through out parameters. Lists are handles that the
    /// caller releases.
    /// </summary>
    public interface IZMediaLibAdapter
    {
        /// <summary>
        /// Get the id of a special folder, such as the Pictures folder
        /// </summary>
        int ZMediaLibGetSpecialFolder(ZMediaLibFolderType folder, out uint folderId);

        /// <summary>
        /// Create a list of the given kind under a parent item; parent 0 for the library-wide lists
        /// </summary>
        int ZMediaLibCreateList(ZMediaLibListType type, uint parentId, out uint listId);

        /// <summary>
        /// Get the number of items in a list
        /// </summary>
        int ZMediaListGetItemCount(uint listId, out uint count);

        /// <summary>
        /// Copy up to count item ids of a list, from startIndex on, into ids
        /// </summary>
        int ZMediaListGetItems(uint listId, uint startIndex, uint[] ids, uint count, out uint resultCount);

        /// <summary>
        /// Release a list created by ZMediaLibCreateList
        /// </summary>
        int ZMediaListRelease(uint listId);

        /// <summary>
        /// Get an integer attribute of an item
        /// </summary>
        int ZMediaLibGetItemIntAttribute(uint mediaId, ZMediaLibItemIntAttribute attr, out int value);

        /// <summary>
        /// Get a string attribute of an item. A zero-length buffer returns the needed length,
        /// terminating NUL included; a second call fills a buffer of that length.
        /// </summary>
        int ZMediaLibGetItemStringAttribute(uint mediaId, ZMediaLibItemStringAttribute attr, char[] buffer, uint bufferLength, out uint requiredLength);

        /// <summary>
        /// Get a date attribute of an item as a Windows file time (UTC)
        /// </summary>
        int ZMediaLibGetItemDateTimeAttribute(uint mediaId, ZMediaLibItemDateTimeAttribute attr, out ulong value);

        /// <summary>
        /// Get the id of the picture that stands for a folder
        /// </summary>
        int ZMediaLibGetCoverImage(uint folderId, out uint coverMediaId);

        /// <summary>
        /// Get the thumbnail bytes of an item, by the same two calls as the string attributes
        /// </summary>
        int ZMediaLibGetItemThumbnail(uint mediaId, ZMediaLibItemThumbType type, byte[] buffer, uint bufferLength, out uint requiredSize);
    }
}
