using System;
using System.Collections.Generic;
using System.Linq;
using PlayToLibrary.Utils;
using PriviDor.Utils;

namespace PriviDor.DataModel
{
    /// <summary>
    /// Builds model objects for media ids and groups them for jump lists.
    /// </summary>
    public static class ModelFactory
    {
        /// <summary>
        /// The model object of type T for a media id; every model takes (id, media interface).
        /// </summary>
        public static T CreateObject<T>(uint id, IZmediaInterface zmedia) where T : MediaObject
        {
            return (T)Activator.CreateInstance(typeof(T), id, zmedia);
        }

        /// <summary>
        /// The parameters the renderer needs for a local picture, song or video; null for any
        /// other type.
        /// </summary>
        public static IDictionary<string, object> CreateItemParameters(uint id, IZmediaInterface zmedia, MediaType type)
        {
            switch (type)
            {
                case MediaType.Picture:
                    return new PictureObject(id, zmedia).FormItemParameters();
                case MediaType.Song:
                    return new SongObject(id, zmedia).FormItemParameters();
                case MediaType.Video:
                    return new VideoObject(id, zmedia).FormItemParameters();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Groups the items by the first letter of their name ("#" for any other first character),
        /// keeping their order within each group; items without a name are left out.
        /// </summary>
        public static List<AlphaKeyGroup<T>> GroupByAlphaKey<T>(IEnumerable<T> items) where T : MediaObject
        {
            return items.Where(item => !string.IsNullOrEmpty(item.Name))
                .GroupBy(item => char.IsLetter(item.Name[0]) ? char.ToUpperInvariant(item.Name[0]).ToString() : "#")
                .OrderBy(group => group.Key == "#" ? "" : group.Key, StringComparer.Ordinal)
                .Select(group => new AlphaKeyGroup<T>(group.Key, group))
                .ToList();
        }
    }
}
