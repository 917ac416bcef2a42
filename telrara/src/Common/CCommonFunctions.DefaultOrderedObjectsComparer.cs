/*
 * Orders IOrderedObject items by their Order value; a null sorts before any non-null item, and the
 * same reference, two nulls included, counts as equal.
 */
using System.Collections.Generic;
using telrara.Objects;

namespace telrara.Common
{
    public static partial class CCommonFunctions
    {
        /// <summary> Orders objects by their Order. </summary>
        public class DefaultOrderedObjectsComparer<T> : IComparer<T> where T : IOrderedObject
        {
            public int Compare(T x, T y)
            {
                if (ReferenceEquals(x, y))
                    return 0;
                if (x == null)
                    return -1;
                if (y == null)
                    return 1;
                return x.Order.CompareTo(y.Order);
            }
        }
    }
}
