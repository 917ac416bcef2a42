/*
 * Returns a new list holding each element's Clone() result, cast back to T, in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace zennoren
{
    public static class ListExtension
    {
        public static List<T> CloneListContent<T> (this List<T> list) where T : class, ICloneable
            => list.Select(item => (T)item.Clone()).ToList();
    }
}
