using System.Collections.Generic;

namespace PriviDor.Utils
{
    /// <summary>
    /// A jump-list group: the items whose names start with the letter in Key.
    /// </summary>
    public class AlphaKeyGroup<T> : KeyedList<string, T>
    {
        public AlphaKeyGroup(string key, IEnumerable<T> items)
            : base(key, items)
        {
        }
    }
}
