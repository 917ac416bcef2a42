/*
 * Turns mouse presses on a tree row into calls on the enclosing MultiSelectTreeView instead of
 * TreeView's own single selection. During a drag, it can draw a two-pixel black line on the item's
 * top or bottom border to mark a drop position.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace telrara.Views.TreeView
{
    /// <summary>
    /// A node of MultiSelectTreeView. A click goes to the tree's multiple selection; during a drag
    /// the node can show an insert marker line above or below its header.
    /// </summary>
    public class MultiSelectTreeViewItem : TreeViewItem
    {
        private bool _isInsertSelectionMarker;
        private VerticalAlignment _insertSelectionMarkerPosition = VerticalAlignment.Top;

        public bool IsInsertSelectionMarker
        {
            get => _isInsertSelectionMarker;
            set
            {
                _isInsertSelectionMarker = value;
                showMarker();
            }
        }

        public VerticalAlignment InsertSelectionMarkerPosition
        {
            get => _insertSelectionMarkerPosition;
            set
            {
                _insertSelectionMarkerPosition = value;
                showMarker();
            }
        }

        private void showMarker()
        {
            // Setting either property redraws the marker. With the marker off, the thickness is
            // zero, so the black brush shows nothing.
            BorderBrush = Brushes.Black;
            BorderThickness = !_isInsertSelectionMarker ? new Thickness(0)
                : _insertSelectionMarkerPosition == VerticalAlignment.Bottom ? new Thickness(0, 0, 0, 2) : new Thickness(0, 2, 0, 0);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Child rows are the same class, so nested nodes route their clicks too.
            return new MultiSelectTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MultiSelectTreeViewItem;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // A nested row's owner is its parent row, so the walk climbs row by row until it
            // reaches the tree.
            var tree = ItemsControl.ItemsControlFromItemContainer(this);
            while (tree != null && !(tree is MultiSelectTreeView))
                tree = ItemsControl.ItemsControlFromItemContainer(tree);
            // The innermost row marks the bubbling press handled, so ancestor rows seeing the same
            // press skip it. Outside a MultiSelectTreeView, the base behaviour stays.
            if (tree is MultiSelectTreeView multiSelectTree && !e.Handled)
            {
                multiSelectTree.Focus();
                // Header is passed as the node; for a generated row it holds the bound item.
                multiSelectTree.onItemMouseDown(Header);
                // Handling the press keeps TreeViewItem from selecting the row itself.
                e.Handled = true;
                return;
            }
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Every row the release bubbles through reports it. Only the pressed row completes a
            // pending click, and the tree clears the pending click after the first report.
            var tree = ItemsControl.ItemsControlFromItemContainer(this);
            while (tree != null && !(tree is MultiSelectTreeView))
                tree = ItemsControl.ItemsControlFromItemContainer(tree);
            (tree as MultiSelectTreeView)?.onItemMouseUp(Header);
            base.OnMouseLeftButtonUp(e);
        }
    }
}
