/*
 * Drives multiple selection in a TreeView whose nodes are TreeItemViewModel objects, keeping the
 * selection only in each node's IsSelected flag. Presses and releases reported by
 * MultiSelectTreeViewItem go through onItemMouseDown and onItemMouseUp, which decide when click
 * runs. click copies the flags into a MultiSelector, applies its Ctrl/Shift rule over the visible
 * nodes, then writes the result back to every node. The item template and style are built in code
 * and bind text, graying, expansion and highlight to the view-model properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace telrara.Views.TreeView
{
    /// <summary>
    /// A TreeView over TreeItemViewModel nodes (its ItemsSource is the DataContext's Children) with
    /// multiple selection: the selected nodes are those whose IsSelected is set. A user click raises
    /// PreviewSelectionChanged (which may cancel it), then changes the selection after
    /// MultiSelector's rule and raises SelectionChanged.
    /// </summary>
    public class MultiSelectTreeView : System.Windows.Controls.TreeView
    {
        /// <summary>
        /// Only click uses this. Its Selected list is reloaded from the nodes' flags on each click,
        /// while its Anchor persists between clicks.
        /// </summary>
        private readonly MultiSelector<TreeItemViewModel> _selector = new MultiSelector<TreeItemViewModel>();
        /// <summary>
        /// Holds a press on an already-selected node of a group until the release decides whether
        /// it becomes a click.
        /// </summary>
        private TreeItemViewModel _pendingClick;

        public event EventHandler<PreviewSelectionChangedEventArgs> PreviewSelectionChanged;
        public event EventHandler SelectionChanged;

        public MultiSelectTreeView()
        {
            // The binding path is relative to DataContext, so the root nodes are the DataContext's
            // Children.
            SetBinding(ItemsSourceProperty, new Binding("Children"));
            ItemTemplate = createItemTemplate();
            ItemContainerStyle = createItemStyle();
        }

        /// <summary> The node last clicked into the selection. </summary>
        public object LastSelectedItem { get; private set; }

        /// <summary> The selected nodes, in display order. </summary>
        public IList SelectedItems => allNodes().Where(n => n.IsSelected).ToList();

        public void ClearSelection()
        {
            // Walks every node, collapsed ones too. It raises no SelectionChanged and keeps the
            // Shift anchor and LastSelectedItem.
            foreach (var node in allNodes())
                node.IsSelected = false;
        }

        /// <summary> Scrolls the node's row into view (its container must exist) and focuses it. </summary>
        public void FocusItem(object item, bool bringIntoView)
        {
            // Only generated containers are searched, so a node whose row was never built under a
            // collapsed parent yields nothing.
            var container = findContainer(this, item);
            if (container == null)
                return;
            if (bringIntoView)
                container.BringIntoView();
            container.Focus();
        }

        private IEnumerable<TreeItemViewModel> allNodes()
        {
            // Roots are pushed reversed, and children likewise, so nodes pop out in display
            // pre-order. For example, roots A and B, with A's children A1 and A2, yield A, A1, A2,
            // B.
            var stack = new Stack<TreeItemViewModel>(Items.OfType<TreeItemViewModel>().Reverse());
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                yield return node;
                foreach (var child in node.Children.Reverse())
                    stack.Push(child);
            }
        }

        /// <summary>
        /// Unlike allNodes, this descends only into expanded nodes, so a Shift range never covers
        /// rows hidden under a collapsed parent.
        /// </summary>
        private List<TreeItemViewModel> visibleNodes()
        {
            var result = new List<TreeItemViewModel>();
            void add(IEnumerable<TreeItemViewModel> nodes)
            {
                foreach (var node in nodes)
                {
                    result.Add(node);
                    if (node.IsExpanded)
                        add(node.Children);
                }
            }
            add(Items.OfType<TreeItemViewModel>());
            return result;
        }

        internal void onItemMouseDown(object item)
        {
            _pendingClick = null;
            if (!(item is TreeItemViewModel node))
                return;
            // A plain press on a node of a multiple selection waits for the release: it may start a drag of the whole group.
            if (node.IsSelected && Keyboard.Modifiers == ModifierKeys.None && allNodes().Count(n => n.IsSelected) > 1)
                _pendingClick = node;
            else
                click(node);
        }

        internal void onItemMouseUp(object item)
        {
            // The release completes the click only on the node that was pressed. A drag ending
            // elsewhere, or a release on another node, leaves the selection as it was.
            if (_pendingClick != null && ReferenceEquals(item, _pendingClick))
                click(_pendingClick);
            _pendingClick = null;
        }

        private void click(TreeItemViewModel node)
        {
            var args = new PreviewSelectionChangedEventArgs(node);
            PreviewSelectionChanged?.Invoke(this, args);
            // A cancel returns before anything changes, LastSelectedItem included.
            if (args.CancelAll)
                return;
            // The flags are the source of truth, since ClearSelection or outside code can change
            // them, so the selector is reloaded from them on every click.
            _selector.Selected.Clear();
            _selector.Selected.AddRange(allNodes().Where(n => n.IsSelected));
            // If the anchor has left the tree, for example after Children is replaced, the last
            // clicked node takes its place.
            if (_selector.Anchor == null || !allNodes().Contains(_selector.Anchor))
                _selector.Anchor = LastSelectedItem as TreeItemViewModel;
            // Shift uses the visible order. With visible rows A, B, C, D, anchor B and a Shift
            // click on D, the selection becomes B, C, D.
            _selector.click(node, (Keyboard.Modifiers & ModifierKeys.Control) != 0, (Keyboard.Modifiers & ModifierKeys.Shift) != 0, visibleNodes());
            foreach (var n in allNodes())
                n.IsSelected = _selector.Selected.Contains(n);
            // This is set even for a Shift click, which leaves the selector's anchor unchanged.
            LastSelectedItem = node;
            SelectionChanged?.Invoke(this, args);
        }

        private static TreeViewItem findContainer(ItemsControl parent, object item)
        {
            if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem direct)
                return direct;
            foreach (var child in parent.Items)
                if (parent.ItemContainerGenerator.ContainerFromItem(child) is TreeViewItem container && findContainer(container, item) is TreeViewItem found)
                    return found;
            return null;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every row is a MultiSelectTreeViewItem, so its mouse handlers route clicks here
            // instead of to TreeView's single selection.
            return new MultiSelectTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MultiSelectTreeViewItem;
        }

        /// <summary> The node's text, dimmed while IsGrayed. </summary>
        private static DataTemplate createItemTemplate()
        {
            var text = new FrameworkElementFactory(typeof(TextBlock), "text");
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(TreeItemViewModel.DisplayName)));
            var template = new HierarchicalDataTemplate(typeof(TreeItemViewModel))
            {
                ItemsSource = new Binding(nameof(TreeItemViewModel.Children)),
                VisualTree = text,
            };
            // The template names itself as its own ItemTemplate, so every depth uses it.
            template.ItemTemplate = template;
            var grayed = new DataTrigger { Binding = new Binding(nameof(TreeItemViewModel.IsGrayed)), Value = true };
            grayed.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Gray, "text"));
            template.Triggers.Add(grayed);
            return template;
        }

        /// <summary> Rows follow the nodes' IsExpanded; selected nodes are highlighted. </summary>
        private static Style createItemStyle()
        {
            var style = new Style(typeof(MultiSelectTreeViewItem));
            // The binding is TwoWay so that a user expanding a row writes IsExpanded back to the
            // node, which visibleNodes reads.
            style.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding(nameof(TreeItemViewModel.IsExpanded)) { Mode = BindingMode.TwoWay }));
            var selected = new DataTrigger { Binding = new Binding(nameof(TreeItemViewModel.IsSelected)), Value = true };
            // The highlight follows the node's IsSelected rather than TreeViewItem.IsSelected,
            // which click never sets.
            selected.Setters.Add(new Setter(Control.BackgroundProperty, SystemColors.HighlightBrush));
            selected.Setters.Add(new Setter(Control.ForegroundProperty, SystemColors.HighlightTextBrush));
            style.Triggers.Add(selected);
            return style;
        }
    }
}
