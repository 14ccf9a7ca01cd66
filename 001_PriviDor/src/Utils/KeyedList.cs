/*
 * List that carries a key, built from a key and items or directly from a LINQ grouping.
 */
using System.Collections.Generic;
using System.Linq;

namespace PriviDor.Utils
{
    public class KeyedList<TKey, TItem> : List<TItem>
    {
        public TKey Key { get; protected set; }

        public KeyedList(TKey key, IEnumerable<TItem> items)
            : base(items)
        {

            Key = key;
        }

        /// <summary>
        /// Copies the group's items and takes its key, so each group from GroupBy becomes one
        /// KeyedList.
        /// </summary>
        public KeyedList(IGrouping<TKey, TItem> grouping)
            : base(grouping)
        {
            Key = grouping.Key;
        }
    }
}
