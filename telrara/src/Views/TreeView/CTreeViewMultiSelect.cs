/*
 * Shows the model's objects of chosen classes as a multi-select WPF tree and keeps the tree's
 * selection in step with the shared cursor in both directions. Bus messages drive the tree: a list
 * change rebuilds it while keeping which objects were expanded, a property change refreshes one
 * node, and a cursor change reselects nodes. A user selection becomes the cursor, either one
 * object or several wrapped in a group object. The _isChangeCursorLocked flag keeps selections
 * made by code from flowing back into the cursor. Drag and its insert marker only proceed over
 * siblings of the pressed node, and the drop itself, Delete and menu contents are handled by
 * subclasses and bus queries.
 */
using telrara.Buses;
using telrara.Executors;
using telrara.Objects;
using telrara.Utils;
using telrara.Utils.Tree;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TreeNodeObject = telrara.Utils.Tree.CTreeItem;

namespace telrara.Views.TreeView
{
    public abstract class CTreeViewMultiSelect : CCursorView
    {
        Color selectionBackgroundColor = (Color)ColorConverter.ConvertFromString("#74848C");
        /// <summary>
        /// Item that last received the insert marker during a drag, so the next DragOver, mouse
        /// move or empty-effect feedback can switch it off.
        /// </summary>
        MultiSelectTreeViewItem prev_treeViewItem = null;
        protected MultiSelectTreeView _trv = null;
        /// <summary>
        /// Class names whose objects fill the tree; subclasses add to it through addClassName,
        /// which only works after initialize has created the list.
        /// </summary>
        protected List<string> _classNames;

        CTreeBuilder _treeBuilder;
        /// <summary>
        /// Set while code rebuilds the tree or selects nodes itself; trvSelectedItemChanged ignores
        /// selection events while it is set, so those selections don't become cursor changes.
        /// </summary>
        protected bool _isChangeCursorLocked = false;
        private MultiSelector<TreeItemViewModel> _multiSelector;
        protected ContextMenu _contextMenu=null;
        /// <summary>
        /// Bus query sent to fill the context menu when it opens; only a positive value sends it,
        /// so the default -1 leaves the menu alone.
        /// </summary>
        int _createContextMenuQueryCode = -1;
        protected bool _isDragDropEnabled = true;

        /// <summary>
        /// Pointer position at the last left press, taken relative to the window root because
        /// GetPosition gets null; mouse moves are measured against it to detect a drag.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// View model under the last left press, or null when the press missed every item; while
        /// set, drag and marker only proceed over items with the same parent.
        /// </summary>
        private TreeItemViewModel _start_treeViewItem = null;
        /// <summary>
        /// Makes onCursorChanged keep the current selection instead of clearing it; _trv_MouseUp
        /// sets it for the length of one call.
        /// </summary>
        protected bool _lock_ClearSelection = false;
        public override void initialize()
        {
            // The collections are created before the subscriptions, so any message that arrives
            // afterwards finds them in place.
            base.initialize();
            _classNames = new List<string>();
            _treeBuilder = new CTreeBuilder();
            _multiSelector = new MultiSelector<TreeItemViewModel>();
            // The list message carries no payload; any change of the object list rebuilds the whole tree.
            MessageBus.subscribeToMessage(MessageDefinitions.ObjectListChanged, (object _) => { update(); });
            MessageBus.subscribeToMessage(MessageDefinitions.ObjectPropertyChanged, onObjectPropertyChanged);
            MessageBus.subscribeToMessage(MessageDefinitions.CursorChanged, onCursorChanged);
        }

        /// <summary>
        /// Any control other than a MultiSelectTreeView is ignored and _trv stays null, so every
        /// handler that checks it does nothing. The context menu is attached here, so
        /// setCreateContextMenuQueryCode must run before this call for the tree to get a menu.
        /// </summary>
        public override void linkWithControl(object control)
        {
            if (control is MultiSelectTreeView)
            {
                _trv = control as MultiSelectTreeView;

                if (_trv == null) return;

                _trv.SelectionChanged += trvSelectedItemChanged;
                _trv.PreviewKeyDown += _trvPreviewKeyDown;
                _trv.PreviewMouseLeftButtonDown += trv_PreviewMouseLeftButtonDown;
                _trv.PreviewMouseMove += trv_PreviewMouseMove;
                _trv.MouseUp += _trv_MouseUp;
                // AllowDrop takes the flag's value only once, here; turning _isDragDropEnabled off
                // later still stops the drag handlers, because each of them checks the flag on
                // every call.
                _trv.AllowDrop = _isDragDropEnabled;
                _trv.Drop += trv_Drop;
                _trv.PreviewSelectionChanged += _trv_PreviewSelectionChanged;
                _trv.DragOver += _trv_DragOver;
                _trv.ContextMenuOpening += treeViewItem_ContextMenuOpening;
                _trv.ContextMenu=_contextMenu;
                _trv.MouseLeave += _trv_MouseLeave;
                _trv.GiveFeedback += _trv_GiveFeedback;
            }
        }
        private void _trv_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Hides the last insert marker whenever the drag feedback reports no allowed drop
            // effect.
            if (prev_treeViewItem != null)
                if (e.Effects == DragDropEffects.None) prev_treeViewItem.IsInsertSelectionMarker = false;
        }

        private void _trv_MouseLeave(object sender, MouseEventArgs e)
        {   
        }

        private void _trv_DragOver(object sender, DragEventArgs e)
        {
            // Each pass first removes the previous marker, then shows it again only over an item
            // that shares the pressed item's parent, so reordering is offered among siblings only.
            MultiSelectTreeViewItem item = FindAnchestor<MultiSelectTreeViewItem>((DependencyObject)e.OriginalSource);
            if (prev_treeViewItem != null)
                prev_treeViewItem.IsInsertSelectionMarker = false;
            if (item == null)
                return;
            TreeItemViewModel curItem = item.Header as TreeItemViewModel;

            if (_start_treeViewItem != null && curItem != null && _start_treeViewItem.Parent != curItem.Parent)
                return;

            item.IsInsertSelectionMarker = true;
            prev_treeViewItem = item;

            TreeItemViewModel tvmodel = item.Header as TreeItemViewModel;
            // Only items whose tag implements IOrderedObject get a top or bottom position; other
            // items show the marker with whatever position they already had.
            if (tvmodel != null && tvmodel.Tag is IOrderedObject)
            {
                // The upper half of the item puts the marker above it and the lower half puts it
                // below. For example, with ActualHeight 24, Y 10 gives Top and Y 15 gives Bottom.
                if (e.GetPosition(item).Y < item.ActualHeight / 2)
                {
                    tvmodel.InsertSelectionMarkerPosition = VerticalAlignment.Top;
                }
                else
                {
                    tvmodel.InsertSelectionMarkerPosition = VerticalAlignment.Bottom;
                }
                item.InsertSelectionMarkerPosition = tvmodel.InsertSelectionMarkerPosition;
            }


        }

        private void _trv_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Если пользователь отменил выбор рамкой, выбор узла 
            if (_trv.SelectedItems.Count == 0)
            {
                // Re-selects the cursor object's node. The lock keeps onCursorChanged from
                // clearing the selection again, and it is reset right after so later cursor
                // changes clear as usual.
                _trv.ClearSelection();
                _lock_ClearSelection = true;
                onCursorChanged();
                _lock_ClearSelection = false;
            }
        }
        private void _trv_PreviewSelectionChanged(object sender, PreviewSelectionChangedEventArgs e)
        {
            // Cancels the whole pending change when the pressed item is already selected among
            // several and a modifier other than Ctrl is held (Shift alone, for example), so the
            // multi-selection stays as it was.
            if (_start_treeViewItem != null && _start_treeViewItem.IsSelected && (_trv.SelectedItems.Count > 1 && Keyboard.Modifiers != ModifierKeys.None && (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control))
                e.CancelAll = true;
        }

        private void trv_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_isDragDropEnabled) return;
            lock (_trv)
            {
                // Start point and item are reset on every press. A press on empty space therefore
                // leaves _start_treeViewItem null, which lifts the sibling restriction for that
                // drag.
                _startPoint = e.GetPosition(null);
                _start_treeViewItem = null;
                MultiSelectTreeViewItem treeViewItem = FindAnchestor<MultiSelectTreeViewItem>((DependencyObject)e.OriginalSource);
                if (treeViewItem != null)
                {
                    _start_treeViewItem=treeViewItem.Header as TreeItemViewModel;
                }
            }
        }
        private void trv_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragDropEnabled) return;
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            Point mousePos = e.GetPosition(null);
            Vector diff = _startPoint - mousePos;

            // если данные перетаскиваются
            if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                // The drag carries the cursor object, which may be a group of several selected
                // objects, rather than just the item under the pointer.
                MultiSelectTreeViewItem treeViewItem = FindAnchestor<MultiSelectTreeViewItem>((DependencyObject)e.OriginalSource);
                if (prev_treeViewItem != null)
                    prev_treeViewItem.IsInsertSelectionMarker = false;
                if (treeViewItem == null)
                    return;
                TreeItemViewModel curItem = treeViewItem.Header as TreeItemViewModel;
                if (_start_treeViewItem != null && curItem != null && _start_treeViewItem.Parent != curItem.Parent)
                    return;

                object current_object = getCurrentObject();
                if (current_object != null)
                {
                    DataObject dragData = new DataObject("telraraObjectFormat", current_object);
                    DragDropEffects dragEffects = DragDropEffects.Move;
                    // A refused object still starts a drag, but with no allowed effect, so no
                    // target can accept it.
                    if (!CanDragObject(current_object))
                    {
                        dragEffects = DragDropEffects.None;
                    }
                    // DoDragDrop blocks until the drop completes or is cancelled.
                    DragDrop.DoDragDrop(treeViewItem, dragData, dragEffects);
                }
            }
        }
        private void trv_Drop(object sender, DragEventArgs e)
        {
            if (!_isDragDropEnabled) return;
            onTrvDrop(sender, e);
            // Marked handled after the subclass runs, so the bubbling Drop event stops here.
            e.Handled = true;
        }

        /// <summary>
        /// Subclasses return false to refuse dragging an object; the drag then runs with
        /// DragDropEffects.None.
        /// </summary>
        protected virtual bool CanDragObject(object drag_object)
        {
            return true;
        }
        protected virtual void onTrvDrop(object sender, DragEventArgs e)
        {

        }

        // находит предка correspondent для любого DependencyObject
        protected static T FindAnchestor<T>(DependencyObject current)
            where T : DependencyObject
        {
            // Returns current itself when it is already a T. GetParent throws for elements that
            // are not visuals, such as text content elements, and that case returns null instead
            // of an exception.
            do
            {
                if (current is T)
                {
                    return (T)current;
                }

                try
                {
                    current = VisualTreeHelper.GetParent(current);
                }
                catch
                {
                    return null;
                }
            }
            while (current != null);
            return null;
        }

        private void _trvPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Delete reaches the subclass hook; all other keys keep the tree's default
            // handling.
            if (e.Key == Key.Delete)
                do_trvPreviewKeyDown(sender, e);
        }
        protected virtual void do_trvPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The base leaves the key unhandled, so the tree processes Delete in its usual way.
            e.Handled = false;
        }
        /// <summary>
        /// Read live from the keyboard rather than from an event, with left and right keys both
        /// counting.
        /// </summary>
        private static bool IsCtrlPressed
        {
            get
            {
                return (
                         Keyboard.IsKeyDown(Key.LeftCtrl) ||
                         Keyboard.IsKeyDown(Key.RightCtrl)
                       );
            }
        }
        private static bool IsShiftPressed
        {
            get
            {
                return (
                         Keyboard.IsKeyDown(Key.LeftShift) ||
                         Keyboard.IsKeyDown(Key.RightShift)
                       );
            }
        }

        private void trvSelectedItemChanged(object sender, EventArgs e)
        {
            if (_isChangeCursorLocked) return;

            lock (this)
            {
                // A preview event names the item directly; other events fall back to
                // LastSelectedItem, and when neither gives an item nothing changes.
                PreviewSelectionChangedEventArgs ev = e as PreviewSelectionChangedEventArgs;

                TreeItemViewModel treeViewItem = null;
                if (ev != null)
                {
                    treeViewItem = ev.Item as TreeItemViewModel;
                }
                if (treeViewItem == null)
                    treeViewItem = _trv.LastSelectedItem as TreeItemViewModel;

                if (treeViewItem == null)
                    return;
                ChangeSelection(treeViewItem);

            }
        }
        /// <summary>
        /// The item itself isn't used: the new cursor is worked out from the whole current
        /// selection.
        /// </summary>
        private void ChangeSelection(TreeItemViewModel treeViewItem)
        {


            onSelectionChanged();
        }

        private void onSelectionChanged()
        {
            lock (_trv)
            {
                // An empty selection leaves the cursor untouched; _trv_MouseUp handles that case
                // by reselecting the cursor's node.
                if (_trv.SelectedItems == null || _trv.SelectedItems.Count == 0)
                    return;

                List<IObject> objList = new List<IObject>();
                IObject currObject = getCurrentObject();

                foreach (TreeItemViewModel item in _trv.SelectedItems)
                {
                    // Each tag is collected once, so several nodes linked to the same object count
                    // as one; nodes without an object are skipped.
                    if (item.Tag != null && !objList.Contains(item.Tag))
                        objList.Add(item.Tag as IObject);
                }
                if (objList.Count == 0)
                {
                    return;
                }

                IObject selectedObject = null;
                if (objList.Count == 1)
                {
                    selectedObject = objList[0];
                }
                else if (objList.Count > 1)
                {
                    // Example: with A selected, a Ctrl-click on B wraps A and B in a new group
                    // that becomes the cursor. A further Ctrl-click on C refills that same group
                    // with A, B and C in place. selectedObject then stays null, so neither
                    // DoSelectObject nor setCurrentObject runs.
                    CGroupObject gObj = currObject as CGroupObject;
                    if (gObj != null)
                    {
                        gObj.clear();

                        foreach (IObject obj in objList)
                        {
                            gObj.addObject(obj, false);
                        }
                        gObj.Update();
                    }
                    else
                    {
                        selectedObject = new CGroupObject(objList);
                    }
                }
                if (selectedObject != null)
                    SelectObject(selectedObject);

            }
        }

        /// <summary>
        /// Focuses only the first selected item, because the loop stops after one pass.
        /// </summary>
        private void ScrollToSelectedItem()
        {
            foreach (TreeItemViewModel item in _trv.SelectedItems)
            {
                _trv.FocusItem(item, true);
                break;
            }
        }

        /// <summary>
        /// DoSelectObject runs before the cursor is set, so a subclass sees the new object while
        /// the cursor still holds the old one.
        /// </summary>
        protected void SelectObject(IObject selectedObject)
        {
            if (selectedObject == null) return;
            DoSelectObject(selectedObject);
            setCurrentObject(selectedObject);
        }
        protected virtual void DoSelectObject(IObject selectedObject)
        {

        }

        private void ChangeSelectedState(TreeItemViewModel treeViewItem)
        {

        }

        private void Deselect(TreeItemViewModel treeViewItem)
        {

        }

        public override void update()
        {
            updateTree();
        }
        public override void onCursorChanged()
        {
            base.onCursorChanged();
            // Not linked to a tree control: nothing to select.
            if (_trv == null)
                return;
            IObject obj = getCurrentObject();

            // The lock spans both clearing and selecting, so the resulting selection events don't
            // loop back into the cursor. Groups skip the clear here because selectNode clears
            // before it selects their members.
            _isChangeCursorLocked = true;
            if (!_lock_ClearSelection && !(obj is CGroupObject))
                _trv.ClearSelection();
            selectNode(obj);
            _isChangeCursorLocked = false;
            ScrollToSelectedItem();
        }

        protected virtual void updateTree()
        {
            if (_trv == null)
                return;
            // Off the UI thread the rebuild is queued with BeginInvoke and this call returns at
            // once, so the tree is not yet rebuilt when the caller continues.
            if (!_trv.Dispatcher.CheckAccess())
            {
                _trv.Dispatcher.BeginInvoke(new Action(updateTree));
                return;
            }
            _isChangeCursorLocked = true;

            // Rebuild order: fetch objects of the listed classes, build nodes, build view models,
            // then reset the selection to the cursor object's node.
            List<string> cn_list = getClassNamesList();
            List<IObject> objList = _model.getObjectsByClassNames(cn_list);
            List<TreeNodeObject> items = _treeBuilder.createTree(objList);
            updateTreeItems(items);
            _trv.ClearSelection();
            selectNode(getCurrentObject());
            _isChangeCursorLocked = false;
        }
        /// <summary>
        /// Subclasses can override this to choose the classes on each call instead of using the
        /// list filled by addClassName.
        /// </summary>
        protected virtual List<string> getClassNamesList()
        {
            return _classNames;
        }

        /// <summary>
        /// Walks the whole subtree and keys expanded nodes by their linked object, so the state can
        /// be matched after new view models replace these.
        /// </summary>
        private void saveItemExpandedState(TreeItemViewModel item, HashSet<Object> expandedItems)
        {
            if (item == null) return;
            if (item.Tag != null && item.IsExpanded)
            {
                expandedItems.Add(item.Tag);
            }
            foreach(TreeItemViewModel i in item.Children)
            {
                saveItemExpandedState(i, expandedItems);
            }
        }
        private void updateTreeItems(List<TreeNodeObject> items)
        {
            if (_trv == null)
                return;
            if (!_trv.Dispatcher.CheckAccess())
            {
                _trv.Dispatcher.BeginInvoke(new Action<List<TreeNodeObject>>(updateTreeItems), items);
                return;
            }
            // Expansion is only saved while the cursor holds an object; otherwise the set stays
            // empty and every node falls back to its object's default.
            HashSet<Object> expandedItems = new HashSet<Object>();
            // сохранить состояние
            if (_model.Cursor.Object != null)
            {
                foreach (var i in _trv.Items)
                {
                    saveItemExpandedState((TreeItemViewModel)i, expandedItems);
                }
            }
            // создать дерево
            TreeItemViewModel root = createTreeItems(items, expandedItems);
            // заменить данные в дереве
            _trv.DataContext = root;
            // Replacing DataContext swaps the whole model at once; UpdateLayout then runs layout
            // synchronously before the caller selects a node.
            _trv.UpdateLayout();
        }

        protected virtual TreeItemViewModel createTreeItems(List<TreeNodeObject> items, HashSet<Object> expandedItems)
        {
            // The root only holds the top-level nodes and has no linked object.
            TreeItemViewModel root = new TreeItemViewModel(null, false)
            {
                DisplayName = "root"
            };
            // Top-level nodes keep the order the builder returned; only deeper levels are sorted,
            // in createTreeViewItems.
            for (int i = 0; i < items.Count; i++)
            {
                TreeNodeObject item = items[i];
                TreeItemViewModel viewItem = new TreeItemViewModel(root, false)
                {
                };
                root.Children.Add(viewItem);
                viewItem.DisplayName = item.Header;
                viewItem.Tag = item.LinkedObject as IObject;

                IObject obj = item.LinkedObject as IObject;
                if (obj != null)
                {
                    // An empty set means there is nothing to restore, so each node takes its
                    // object's IsTreeNodeExpandByDefault. Otherwise a node is expanded only if its
                    // object was expanded before. As a result, a tree whose nodes had all been
                    // collapsed returns to the defaults.
                    if (!expandedItems.Any())
                    {
                        viewItem.SetExpandedState(obj.IsTreeNodeExpandByDefault);
                    }
                    else
                    {
                        viewItem.SetExpandedState(expandedItems.Contains(obj));
                    }
                }
                createTreeViewItems(item, viewItem, expandedItems);
            }
            return root;
        }
        /// <summary>
        /// Same upward walk as FindAnchestor for one type, except that GetParent's exception for
        /// non-visual elements is not caught.
        /// </summary>
        static MultiSelectTreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            while (source != null && !(source is MultiSelectTreeViewItem))
                source = VisualTreeHelper.GetParent(source);
            return source as MultiSelectTreeViewItem;
        }

        private void treeViewItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            doTreeViewItem_ContextMenuOpening(sender, e);
        }
        protected virtual void doTreeViewItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Responders to the query fill the menu passed as Menu. If none added items, the event
            // is marked handled, which keeps an empty menu from opening.
            if (_createContextMenuQueryCode > 0)
            {
                CQuery query = new CQuery(_createContextMenuQueryCode);
                query.setParameter("Menu", _contextMenu);
                MessageBus.sendQuery(query);
                if (!_contextMenu.HasItems)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Subclasses override this to change how children are ordered under each node.
        /// </summary>
        protected virtual IComparer<TreeNodeObject> GetTreeNodeObjectComparer()
        {
            return new DefaultTreeNodeObjectComparer();
        }
        protected virtual void createTreeViewItems(TreeNodeObject parentItem, TreeItemViewModel parentViewItem, HashSet<Object> expandedItems)
        {
            List<TreeNodeObject> items = parentItem.getItems();

            try
            {
                // If the comparer throws, its message is shown and the items are still added in
                // whatever order the list was left.
                items.Sort(GetTreeNodeObjectComparer());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            for (int i = 0; i < items.Count; i++)
            {
                TreeNodeObject item = items[i];
                TreeItemViewModel viewItem = new TreeItemViewModel(parentViewItem, false)
                {
                };
                parentViewItem.Children.Add(viewItem);
                viewItem.DisplayName = item.Header;
                viewItem.Tag = item.LinkedObject as IObject;

                IObject obj = item.LinkedObject as IObject;
                if (obj != null)
                {
                    if (!expandedItems.Any())
                    {
                        viewItem.SetExpandedState(obj.IsTreeNodeExpandByDefault);
                    }
                    else
                    {
                        viewItem.SetExpandedState(expandedItems.Contains(obj));
                    }
                }
                createTreeViewItems(item, viewItem, expandedItems);
            }
        }


        protected void addClassName(String className)
        {
            // Duplicates are ignored, so each class appears in the object query only once.
            if (_classNames.Contains(className)) return;
            _classNames.Add(className);
        }
        void selectNode(IObject obj)
        {
            if (_trv == null)
                return;
            // Marshalled with BeginInvoke like updateTree, so a call from another thread selects
            // the node later, not before it returns.
            if (!_trv.Dispatcher.CheckAccess())
            {
                _trv.Dispatcher.BeginInvoke(new Action<IObject>(selectNode), obj);
                return;
            }
            List<IObject> objList = new List<IObject>();
            CGroupObject group = obj as CGroupObject;
            // For a group, the selection is cleared and every member that has a node is selected;
            // members without a node are skipped silently.
            if (group != null)
            {
                objList.AddRange(group.getObjects());
                _trv.ClearSelection();
            }
            else
            {
                objList.Add(obj);
            }

            foreach (IObject o in objList)
            {
                TreeItemViewModel item = getNodeByObject(o);
                if (item != null)
                {
                    item.IsSelected = true;
                }
            }
        }
        /// <summary>
        /// Searches the top-level items in turn, each depth-first, and returns the first match in
        /// that order, or null when no node carries the object.
        /// </summary>
        protected virtual TreeItemViewModel getNodeByObject(IObject obj)
        {
            if (_trv == null)
                return null;
            TreeItemViewModel item = null;
            foreach (object o in _trv.Items)
            {
                item = getNodeByObject((TreeItemViewModel)o, obj);
                if (item != null)
                    break;
            }

            return item;
        }
        protected virtual TreeItemViewModel getNodeByObject(TreeItemViewModel startNode, IObject obj)
        {
            TreeItemViewModel item = null;
            // Compares Tag with == and checks the node before its children.
            if (startNode.Tag == obj)
            {
                return startNode;
            }

            foreach (TreeItemViewModel node in startNode.Children)
            {
                item = getNodeByObject(node, obj);
                if (item != null)
                    break;
            }

            return item;
        }
        /// <summary> The text of the object's node, as the tree is built with it. </summary>
        protected virtual string getNodeName(IObject obj)
        {
            return obj.getName();
        }

        protected virtual void onObjectPropertyChanged(object args)
        {
            if (_trv == null)
                return;
            // The framework announces the changed property; an object may come as well. Of a
            // property, only Name and IsEnabled changes affect how a node looks.
            IProperty prop = args as IProperty;
            IObject obj = prop != null ? prop.LinkedObject : args as IObject;
            if (obj == null || (prop != null && prop.Name != "Name" && prop.Name != "IsEnabled"))
                return;
            // The filter runs before marshalling, so ignored changes never reach the UI thread.
            // Accepted ones are handled with Invoke, which waits until the update is done.
            if (!_trv.Dispatcher.CheckAccess())
            {
                _trv.Dispatcher.Invoke(new Action<object>(onObjectPropertyChanged), args);
                return;
            }

            TreeItemViewModel item = getNodeByObject(obj);

            if (item == null)
                return;
            // Text comes from getNodeName, so subclasses control it. Objects that can be
            // deactivated are also grayed when disabled; other objects keep their gray state.
            item.DisplayName = getNodeName(obj);
            {
                IDeactivatableObject deactivable_obj = obj as IDeactivatableObject;
                if (deactivable_obj != null)
                {
                    item.IsGrayed = !deactivable_obj.IsEnabled;
                }
            }
        }

        private void onCollapseItems(object args)
        {
            // Collapses every node, but only when args is this view's own tree, so the fallback
            // below always ends with _trv.
            if (_trv == null || _trv != args)
                return;
            if (!_trv.Dispatcher.CheckAccess())
            {
                _trv.Dispatcher.Invoke(new Action<object>(onCollapseItems), args);
                return;
            }
            MultiSelectTreeView tree = _trv;
            if (args != null)
            {
                MultiSelectTreeView trv = args as MultiSelectTreeView;
                if (trv!=null)
                    tree = trv;
            }
            
            foreach(TreeItemViewModel item in tree.Items)
            {
                expandItem(item, false);
            }

        }
        private void onExpandItems(object args)
        {
            // Expands every node, under the same rule that args must be this view's own tree.
            if (_trv == null || _trv!=args)
                return;
            if (!_trv.Dispatcher.CheckAccess())
            {
                _trv.Dispatcher.Invoke(new Action<object>(onExpandItems), args);
                return;
            }

            MultiSelectTreeView tree = _trv;
            if (args != null)
            {
                MultiSelectTreeView trv = args as MultiSelectTreeView;
                if (trv != null)
                    tree = trv;
            }

            foreach (TreeItemViewModel item in tree.Items)
            {
                expandItem(item, true);
            }
        }
        private void onExpandFromCurrentItems(object args)
        {
            // Expands the subtrees of the selected items, then passes args on to
            // onCursorChanged(object).
            if (_trv == null || _trv != args)
                return;
            if (!_trv.Dispatcher.CheckAccess())
            {
                _trv.Dispatcher.Invoke(new Action<object>(onExpandFromCurrentItems), args);
                return;
            }
            MultiSelectTreeView tree = _trv;
            if (args != null)
            {
                MultiSelectTreeView trv = args as MultiSelectTreeView;
                if (trv != null)
                    tree = trv;
            }
            foreach (TreeItemViewModel item in tree.SelectedItems)
            {
                expandItem(item, true);
            }

            onCursorChanged(args);
        }
        /// <summary>
        /// Expands every ancestor of the nodes linked to the given object, or to a group's members,
        /// so those nodes become visible; objects with no node are skipped. Example: for node C
        /// under B under A, B and then A are expanded, and the walk ends at the holder root.
        /// </summary>
        private void onCursorChanged(object args)
        {
            if (_trv == null)
                return;
            if (!_trv.Dispatcher.CheckAccess())
            {
                _trv.Dispatcher.Invoke(new Action<object>(onCursorChanged), args);
                return;
            }
            List<IObject> objList = new List<IObject>();
            CGroupObject group = args as CGroupObject;

            if (group != null)
            {
                objList.AddRange(group.getObjects());
            }
            else
            {
                IObject obj = args as IObject;
                if (obj != null)
                    objList.Add(obj);
            }
            List<TreeItemViewModel> itemList = new List<TreeItemViewModel>();
            foreach (IObject obj in objList)
            {
                TreeItemViewModel item = getNodeByObject(obj);
                if (item != null)
                    itemList.Add(item);
            }
            foreach (TreeItemViewModel item in itemList)
            {
                TreeItemViewModel curItem = item.Parent;
                while (curItem != null)
                {
                    if (!curItem.IsExpanded)
                        curItem.IsExpanded = true;
                    curItem = curItem.Parent;
                }
            }

        }
        private void expandItem(TreeItemViewModel item, bool isExpanded)
        {
            // Sets the state on the item and then, recursively, on its whole subtree.
            item.IsExpanded = isExpanded;
            foreach(TreeItemViewModel i in item.Children)
            {
                expandItem(i, isExpanded);
            }
        }
        protected void setCreateContextMenuQueryCode(int queryCode)
        {
            // Call this before linkWithControl: the menu is created here only once and is attached
            // to the tree there.
            _createContextMenuQueryCode = queryCode;
            if (_contextMenu == null)
                _contextMenu = new ContextMenu();
        }
    }

    /// <summary>
    /// Holds the difference between two selections as added and removed items.
    /// </summary>
    internal class SelectionChanges<T>
    {
        /// <summary>
        /// Private, so outside code builds instances through the list constructor or
        /// FromOldNewSelection.
        /// </summary>
        private SelectionChanges() { }

        public SelectionChanges(List<T> addedItems, List<T> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public static SelectionChanges<T> FromOldNewSelection(List<T> oldSelection, List<T> newSelection)
        {
            // Either list being null throws. Membership is tested with Contains, so the cost grows
            // with the product of the two sizes. Example: old [A, B] and new [B, C] give added [C]
            // and removed [A].
            if (oldSelection == null || newSelection == null)
                throw new ArgumentNullException();

            return new SelectionChanges<T>
            {
                AddedItems = newSelection.Where(c => !oldSelection.Contains(c)).ToList(),
                RemovedItems = oldSelection.Where(c => !newSelection.Contains(c)).ToList()
            };
        }

        public List<T> AddedItems { get; set; }

        public List<T> RemovedItems { get; set; }

        public List<T> ChangedItems
        {
            get
            {
                // Builds a new list on each read, added items first and then removed ones, so the
                // example above gives [C, A]. A null list set through the constructor makes
                // AddRange throw.
                List<T> tmp = new List<T>();
                tmp.AddRange(AddedItems);
                tmp.AddRange(RemovedItems);
                return tmp;
            }
        }
    }
}
