using System.Collections.Generic;
using System.Linq;

namespace telrara.Views.TreeView
{
    /// <summary>
    /// The selection rule of a multi-select list: a plain click selects only the item, Ctrl+click
    /// toggles it, Shift+click selects the run from the anchor (the last plain or Ctrl click) to it.
    /// </summary>
    public class MultiSelector<T> where T : class
    {
        public List<T> Selected { get; } = new List<T>();

        public T Anchor { get; set; }

        /// <param name="order"> Every selectable item in display order (for Shift). </param>
        public void click(T item, bool isCtrl, bool isShift, IList<T> order)
        {
            int from = Anchor == null ? -1 : order.IndexOf(Anchor), to = order.IndexOf(item);
            if (isShift && from >= 0 && to >= 0)
            {
                if (!isCtrl)
                    Selected.Clear();
                Selected.AddRange(order.Skip(System.Math.Min(from, to)).Take(System.Math.Abs(to - from) + 1).Where(i => !Selected.Contains(i)));
                return;
            }
            if (isCtrl)
            {
                if (!Selected.Remove(item))
                    Selected.Add(item);
            }
            else
            {
                Selected.Clear();
                Selected.Add(item);
            }
            Anchor = item;
        }
    }
}
