/*
 * Implements IZMediaLibAdapter by forwarding each call to one ZMediaLibRT object from PlayToRT,
 * with arguments and out parameters passed through unchanged. It adds no checks, conversion or
 * error handling of its own. Callers therefore get the native status codes directly, and they keep
 * the two-call sizing and list-release duties described on the interface.
 */
using PlayToRT;
using System.Security;

namespace PlayToLibrary
{
    /// <summary>
    /// Passes every call straight to the phone's native media library.
    /// </summary>
    public class ZMediaLibAdapter : IZMediaLibAdapter
    {
        /// <summary>
        /// Created with the adapter and used by every method, so list handles obtained through one
        /// adapter go back to the same ZMediaLibRT object.
        /// </summary>
        ZMediaLibRT libRT = new ZMediaLibRT();

        /// <summary>
        /// SecuritySafeCritical is repeated on each method and marks these entry points as callable
        /// from security-transparent code while they call into the native layer.
        /// </summary>
        [SecuritySafeCritical]
        public int ZMediaLibGetSpecialFolder(ZMediaLibFolderType folder, out uint folderId)
        {
            return libRT.ZMediaLibGetSpecialFolder(folder, out folderId);
        }

        [SecuritySafeCritical]
        public int ZMediaLibCreateList(ZMediaLibListType type, uint parentId, out uint listId)
        {
            return libRT.ZMediaLibCreateList(type, parentId, out listId);
        }

        [SecuritySafeCritical]
        public int ZMediaListGetItemCount(uint listId, out uint count)
        {
            return libRT.ZMediaListGetItemCount(listId, out count);
        }

        /// <summary>
        /// resultCount, not count, tells how many entries of ids were written; it can be smaller
        /// when fewer than count items remain after startIndex.
        /// </summary>
        [SecuritySafeCritical]
        public int ZMediaListGetItems(uint listId, uint startIndex, uint[] ids, uint count, out uint resultCount)
        {
            return libRT.ZMediaListGetItems(listId, startIndex, ids, count, out resultCount);
        }

        [SecuritySafeCritical]
        public int ZMediaListRelease(uint listId)
        {
            return libRT.ZMediaListRelease(listId);
        }

        [SecuritySafeCritical]
        public int ZMediaLibGetItemIntAttribute(uint mediaId, ZMediaLibItemIntAttribute attr, out int value)
        {
            return libRT.ZMediaLibGetItemIntAttribute(mediaId, attr, out value);
        }

        [SecuritySafeCritical]
        public int ZMediaLibGetItemStringAttribute(uint mediaId, ZMediaLibItemStringAttribute attr, char[] buffer, uint bufferLength, out uint requiredLength)
        {
            return libRT.ZMediaLibGetItemStringAttribute(mediaId, attr, buffer, bufferLength, out requiredLength);
        }

        [SecuritySafeCritical]
        public int ZMediaLibGetItemDateTimeAttribute(uint mediaId, ZMediaLibItemDateTimeAttribute attr, out ulong value)
        {
            return libRT.ZMediaLibGetItemDateTimeAttribute(mediaId, attr, out value);
        }

        [SecuritySafeCritical]
        public int ZMediaLibGetCoverImage(uint folderId, out uint coverMediaId)
        {
            return libRT.ZMediaLibGetCoverImage(folderId, out coverMediaId);
        }

        [SecuritySafeCritical]
        public int ZMediaLibGetItemThumbnail(uint mediaId, ZMediaLibItemThumbType type, byte[] buffer, uint bufferLength, out uint requiredSize)
        {
            return libRT.ZMediaLibGetItemThumbnail(mediaId, type, buffer, bufferLength, out requiredSize);
        }
    }
}
