/*
 * Rebuilds a WPF TreeView of TreeViewItems from the model whenever the object list changes, and
 * keeps the selection and the current object in step both ways. A user selection sets the current
 * object. A cursor change or rebuild selects the matching node under _isChangeCursorLocked, so
 * that selection does not loop back as a new choice. Nodes are found by reference on their Tag,
 * which selection and the rename handler both rely on. Work that touches the tree is re-posted to
 * its dispatcher when called from another thread. Pressing Delete or dragging a node acts on the
 * current object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telrara.Buses;
using telrara.Data;
using telrara.Objects;
using telrara.Utils.Tree;

namespace telrara.Views.TreeView
{
    /// <summary>
    /// A tree of model objects in a WPF TreeView (_trv) made of TreeViewItems whose Tag is the
    /// object. Selecting a node makes its object current; a cursor change selects the object's node.
    /// A rebuild keeps which nodes were expanded. Subclasses choose the nodes (updateTree).
    /// </summary>
    public class CTreeView : CCursorView
    {
        protected System.Windows.Controls.TreeView _trv;
        /// <summary> Set while the view changes the tree's selection itself, so that is not taken as a user's choice. </summary>
        protected bool _isChangeCursorLocked;
        /// <summary> Orders sibling nodes; none keeps the order they come in. </summary>
        protected IComparer<CTreeItem> _objectComparer;
        private Point _dragStart;

        public override void initialize()
        {
            base.initialize();
            // Any change to the list of objects rebuilds the whole tree.
            MessageBus.subscribeToMessage(MessageDefinitions.ObjectListChanged, _ => update());
            MessageBus.subscribeToMessage(MessageDefinitions.ObjectPropertyChanged, onObjectPropertyChanged);
        }

        public override void linkWithControl(object control)
        {
            if (!(control is System.Windows.Controls.TreeView tree))
                return;
            _trv = tree;
            _trv.SelectedItemChanged += (s, e) => onSelectedItemChanged();
            _trv.PreviewKeyDown += _trvPreviewKeyDown;
            // The press position is kept so a later move can tell a drag from a jitter. Both
            // points are measured against the same root (GetPosition(null)).
            _trv.PreviewMouseLeftButtonDown += (s, e) => _dragStart = e.GetPosition(null);
            _trv.PreviewMouseMove += onPreviewMouseMove;
        }

        public override void update()
        {
            updateTree();
        }

        /// <summary> Rebuilds the tree from the model's objects, keeping the expanded nodes. </summary>
        protected virtual void updateTree()
        {
            // Before a control is linked or a model is set, there is nothing to build.
            if (_trv == null || _model == null)
                return;
            if (!_trv.Dispatcher.CheckAccess())
            {
                _trv.Dispatcher.BeginInvoke(new Action(updateTree));
                return;
            }
            // Replacing ItemsSource and selecting the current node both raise SelectedItemChanged.
            // The lock keeps those events from being read as user picks, and the finally block
            // releases it even if building throws.
            _isChangeCursorLocked = true;
            try
            {
                // Expansion is keyed by each node's object, so it survives the old TreeViewItems
                // being discarded.
                var state = new Dictionary<object, bool>();
                foreach (var item in _trv.Items.OfType<TreeViewItem>())
                    saveItemExpandedState(item, state);
                var items = createTreeItems(new CTreeBuilder().createTree(_model.getAllObjects()));
                _trv.ItemsSource = items;
                // Nodes whose object was not in the old tree start collapsed, because the default
                // passed here is false.
                foreach (var item in items)
                    RestoreExpandedTable(item, state, false);
                selectNode(getCurrentObject());
            }
            finally
            {
                _isChangeCursorLocked = false;
            }
        }

        protected List<TreeViewItem> createTreeItems(List<CTreeItem> items)
        {
            // Sorting a copy leaves the builder's list untouched. Each level is sorted on its own
            // by the same comparer as the recursion goes down.
            var sorted = items.ToList();
            if (_objectComparer != null)
                sorted.Sort(_objectComparer);
            var result = new List<TreeViewItem>();
            foreach (var item in sorted)
            {
                var node = new TreeViewItem { Header = item.Header, Tag = item.LinkedObject };
                foreach (var child in createTreeItems(item.getItems()))
                    node.Items.Add(child);
                result.Add(node);
            }
            return result;
        }

        /// <summary> Notes each node's expansion by its object. </summary>
        protected void saveItemExpandedState(TreeViewItem item, Dictionary<object, bool> state)
        {
            // Nodes without an object are skipped. If one object appears in two nodes, the node
            // visited last sets the value.
            if (item.Tag != null)
                state[item.Tag] = item.IsExpanded;
            foreach (var child in item.Items.OfType<TreeViewItem>())
                saveItemExpandedState(child, state);
        }

        /// <summary> Expands the nodes as noted; a node that was not noted takes the given state. </summary>
        protected void RestoreExpandedTable(TreeViewItem item, Dictionary<object, bool> state, bool isExpandedByDefault)
        {
            item.IsExpanded = item.Tag != null && state.TryGetValue(item.Tag, out var isExpanded) ? isExpanded : isExpandedByDefault;
            foreach (var child in item.Items.OfType<TreeViewItem>())
                RestoreExpandedTable(child, state, isExpandedByDefault);
        }

        protected TreeViewItem getNodeByObject(IObject obj)
        {
            if (_trv == null || obj == null)
                return null;
            // Depth-first search over every node, collapsed ones included. The first node whose
            // Tag is the very same object wins, so an equal but distinct object does not match.
            var stack = new Stack<TreeViewItem>(_trv.Items.OfType<TreeViewItem>());
            while (stack.Count > 0)
            {
                var item = stack.Pop();
                if (ReferenceEquals(item.Tag, obj))
                    return item;
                foreach (var child in item.Items.OfType<TreeViewItem>())
                    stack.Push(child);
            }
            return null;
        }

        public override void onCursorChanged()
        {
            base.onCursorChanged();
            if (_trv == null)
                return;
            if (!_trv.Dispatcher.CheckAccess())
            {
                _trv.Dispatcher.BeginInvoke(new Action(onCursorChanged));
                return;
            }
            // This is the same lock as in updateTree: selecting the node must not call
            // setCurrentObject again.
            _isChangeCursorLocked = true;
            try
            {
                selectNode(getCurrentObject());
            }
            finally
            {
                _isChangeCursorLocked = false;
            }
        }

        private void selectNode(IObject obj)
        {
            // When the object is null or has no node, the old selection is cleared, so the tree
            // does not keep showing a different object as selected.
            var node = getNodeByObject(obj);
            if (node != null)
            {
                // Every ancestor is expanded first so that the node can be brought into view.
                for (var parent = node.Parent as TreeViewItem; parent != null; parent = parent.Parent as TreeViewItem)
                    parent.IsExpanded = true;
                node.IsSelected = true;
                node.BringIntoView();
            }
            else if (_trv.SelectedItem is TreeViewItem selected)
                selected.IsSelected = false;
        }

        private void onSelectedItemChanged()
        {
            // Changes made while locked, and selections of a node whose Tag is not an IObject,
            // leave the current object alone.
            if (!_isChangeCursorLocked && _trv.SelectedItem is TreeViewItem item && item.Tag is IObject obj)
                setCurrentObject(obj);
        }

        /// <summary> A renamed object's node shows the new name. </summary>
        protected virtual void onObjectPropertyChanged(object args)
        {
            // The message may carry a property, whose object is taken, or the object itself.
            // Anything else is ignored.
            var obj = (args as IProperty)?.LinkedObject ?? args as IObject;
            if (_trv == null || obj == null)
                return;
            if (!_trv.Dispatcher.CheckAccess())
            {
                // The raw args are re-posted, so the object is worked out again on the UI thread.
                _trv.Dispatcher.BeginInvoke(new Action<object>(onObjectPropertyChanged), args);
                return;
            }
            var node = getNodeByObject(obj);
            // Only the found node's header changes, and only when the name differs, so other
            // property changes leave the tree alone.
            if (node != null && !Equals(node.Header, obj.getName()))
                node.Header = obj.getName();
        }

        /// <summary> Delete asks to delete the current object. </summary>
        protected virtual void _trvPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var obj = getCurrentObject();
            // Delete acts on the current object, not on the focused row. With no current object,
            // the key passes through.
            if (e.Key != Key.Delete || obj == null)
                return;
            MessageBus.sendQuery((int)CQueryType.DELETE_OBJECT, "Object", obj);
            // Marking the key handled stops the TreeView's own processing of Delete.
            e.Handled = true;
        }

        protected virtual bool CanDragObject(object dragObject)
        {
            // Subclasses override this to refuse objects that may not be dragged; here every
            // object may be.
            return true;
        }

        /// <summary> Dragging a node drags the current object (data format "telraraObjectFormat"). </summary>
        private void onPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            // This is the distance since the press. For example, pressed at (10,10) and now at
            // (12,20) gives (-2,-10). The drag can start once either axis exceeds the system's
            // minimum drag distance for that axis.
            var moved = _dragStart - e.GetPosition(null);
            var obj = getCurrentObject();
            // The move must also be over a node row rather than empty space, and there must be a
            // current object the subclass allows to drag.
            if ((Math.Abs(moved.X) <= SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) <= SystemParameters.MinimumVerticalDragDistance)
                || obj == null || !CanDragObject(obj) || !(e.OriginalSource is DependencyObject source) || !(_trv.ContainerFromElement(source) is TreeViewItem))
                return;
            // DoDragDrop runs until the drag ends. The payload is the current object under the
            // custom format name, offered only as a move.
            DragDrop.DoDragDrop(_trv, new DataObject("telraraObjectFormat", obj), DragDropEffects.Move);
        }
    }
}
