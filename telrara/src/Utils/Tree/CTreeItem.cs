using System.Collections.Generic;

namespace telrara.Utils.Tree
{
    /// <summary> A node of a tree to show: its text, the object it stands for and its child nodes. </summary>
    public class CTreeItem
    {
        private readonly List<CTreeItem> _items = new List<CTreeItem>();

        public CTreeItem(string header, object linkedObject)
        {
            Header = header;
            LinkedObject = linkedObject;
        }

        public string Header { get; set; }

        public object LinkedObject { get; set; }

        public void addItem(CTreeItem item)
        {
            _items.Add(item);
        }

        /// <summary> The child nodes (the node's own list: sorting it reorders the node's children). </summary>
        public List<CTreeItem> getItems()
        {
            return _items;
        }
    }
}
