/*
 * Sorts sibling tree items so that nulls come first. Two items whose objects are both
 * IOrderedObject with different Order values go by that number; every other pair, mixed ones
 * included, is compared by Header text.
 */
using System.Collections.Generic;
using telrara.Common;
using telrara.Objects;
using telrara.Utils.Tree;

namespace telrara.Views.TreeView
{
    /// <summary> Orders tree nodes: ordered objects by their Order, then by text in natural order. </summary>
    public class DefaultTreeNodeObjectComparer : IComparer<CTreeItem>
    {
        private readonly AlphanumericStringComparer _names = new AlphanumericStringComparer();

        public int Compare(CTreeItem x, CTreeItem y)
        {
            if (ReferenceEquals(x, y))
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;
            // For example, Orders 3 and 1 give a positive result, which puts the Order 1 item
            // first. Equal Orders fall through to the header.
            if (x.LinkedObject is IOrderedObject xOrdered && y.LinkedObject is IOrderedObject yOrdered && xOrdered.Order != yOrdered.Order)
                return xOrdered.Order.CompareTo(yOrdered.Order);
            return _names.Compare(x.Header, y.Header);
        }
    }
}
