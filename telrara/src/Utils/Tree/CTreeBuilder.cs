using System.Collections.Generic;
using telrara.Objects;

namespace telrara.Utils.Tree
{
    /// <summary>
    /// Builds the tree of the given objects after their parent links: an object hangs under its
    /// nearest ancestor among the given objects, or is a root when it has none.
    /// </summary>
    public class CTreeBuilder
    {
        public List<CTreeItem> createTree(List<IObject> objects)
        {
            var items = new Dictionary<IObject, CTreeItem>();
            foreach (var obj in objects)
                if (obj != null && !items.ContainsKey(obj))
                    items[obj] = new CTreeItem(obj.getName(), obj);

            var roots = new List<CTreeItem>();
            foreach (var pair in items)
            {
                var ancestor = pair.Key.getParent();
                while (ancestor != null && !items.ContainsKey(ancestor))
                    ancestor = ancestor.getParent();
                if (ancestor == null)
                    roots.Add(pair.Value);
                else
                    items[ancestor].addItem(pair.Value);
            }
            return roots;
        }
    }
}
