/*
 * Shows an incident tree for the substance-bearing object behind the current selection: incidents,
 * their danger events, calculation tasks and dangers. The tree panel is hidden whenever no master
 * object with incidents resolves. For each master object name it remembers which nodes were
 * expanded and which node was selected. updateTree saves this from the outgoing tree and restores
 * it when that object returns, painting the remembered selection in a ghost colour.
 * onCursorChanged rebuilds only when the master object changes, and the Delete key routes deletion
 * through a query, then clears factory results and broadcasts redraw and model-changed.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using telrara.Buses;
using telrara.Executors;
using telrara.Helpers;
using telrara.Objects;
using telrara.Utils.Tree;
using telrara.Views.TreeView;

using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Objects;


namespace zennoren.Views
{
	public class rskIncidentsTreeView : CTreeView
	{
		/// <summary>
		/// Both maps are keyed by the master object's getName, so objects with the same name share
		/// expansion and selection memory.
		/// </summary>
		private Dictionary<string, Dictionary<object, bool>> _expanded_nodes = new Dictionary<string, Dictionary<object, bool>>();
		private Dictionary<string, object> _selected_nodes = new Dictionary<string, object>();
		private Color _ghostSelectColor = Colors.SeaShell;

		/// <summary>
		/// The master object whose tree is currently shown, compared by reference.
		/// </summary>
		private IObject _lastViewedObject = null;
		/// <summary>
		/// Height of the panel's fourth row before it was collapsed; it starts at 1* if nothing was
		/// captured.
		/// </summary>
		private GridLength _lastTrvHeight = new GridLength(1, GridUnitType.Star);

		public override void initialize()
		{
			base.initialize();

			addComponentName("trvIncidents");

			// Replaces the base view's comparer with one that compares tree items by their linked
			// objects.
			_objectComparer = new ZennoRenTreeNodeObjectComparer();

			MessageBus.subscribeToMessage(MessageDefinitions.ProjectLoaded, (obj) => { update(); });
		}

		public override bool isCreatable()
		{
			return true;
		}

		protected override bool CanDragObject(object drag_object)
		{
			return false;
		}
		public override void linkWithControl(object control)
		{
			base.linkWithControl(control);
			// Focusing the tree clears its selection through _trv_GotFocus.
			if (_trv != null)
			{
				_trv.GotFocus += _trv_GotFocus;
			}
		}

		/// <summary>
		/// Returns null for null, groups and substances. Otherwise it returns the object's
		/// IObjectWithSubstance, but only when that has at least one direct IIncident child.
		/// GraphicModelView uses the same rule for highlighting.
		/// </summary>
		public static IObject GetCurrentMasterObject(IObject current)
		{
			IObject current_master_object = current;
			if (current_master_object != null)
			{
				if (current_master_object is CGroupObject)
				{
					current_master_object = null;
				}
				else if (current_master_object is ISubstance)
				{
					current_master_object = null;
				}
				else
				{
					current_master_object = current_master_object.getObjectCast<IObjectWithSubstance>();
					if (current_master_object == null || !current_master_object.getChildsCast<IIncident>().Any())
					{
						current_master_object = null;
					}
				}
			}
			return current_master_object;
		}

		public override void onCursorChanged()
		{
			base.onCursorChanged();

			IObject current_object = GetCurrentMasterObject(getCurrentObject());
			SetControlVisibility(current_object != null);

			// When the new current object has a node in this tree, the remembered ghost selection
			// is painted white and forgotten, so the real selection replaces it.
			if (_lastViewedObject != null)
			{
				string name = _lastViewedObject.getName();
				if (_selected_nodes.ContainsKey(name))
				{
					IObject io = _selected_nodes[name] as IObject;
					if (getNodeByObject(getCurrentObject()) != null)
					{
						SetBackgroundColor(io, Colors.White);
						_selected_nodes.Remove(name);
					}
				}
			}

			// base.update runs only when the master object changes, so moving between nodes of the
			// same tree keeps it intact.
			if (current_object != _lastViewedObject)
			{
				base.update();
				_lastViewedObject = current_object;
			}
		}

		public override void update()
		{
			base.update();
			SetControlVisibility(GetCurrentMasterObject(getCurrentObject()) != null);
		}

		/// <summary>
		/// Does nothing without a MainWindow parameter and marshals asynchronously with BeginInvoke
		/// when off its thread. Hiding collapses the tree's parent grid and sets the grandparent
		/// grid's row 3 to zero height. That grandparent must have at least four rows.
		/// </summary>
		private void SetControlVisibility(bool isVisible)
		{
			Window mw = ParameterBus.getParameter<Window>("MainWindow");

			if (mw == null)
			{
				return;
			}

			if (!mw.Dispatcher.CheckAccess())
			{
				mw.Dispatcher.BeginInvoke(new Action<bool>(SetControlVisibility), new object[] { isVisible });
				return;
			}

			if (!isVisible)
			{
				Grid trvContainer = _trv.Parent as Grid;
				if (trvContainer != null)
				{
					trvContainer.Visibility = Visibility.Collapsed;
					Grid drhPannel = trvContainer.Parent as Grid;
					if (drhPannel != null)
					{
						// Only a non-zero height is remembered, so hiding twice does not overwrite
						// the saved height with 0.
						if (!drhPannel.RowDefinitions[3].Height.Equals(new GridLength(0)))
						{
							_lastTrvHeight = drhPannel.RowDefinitions[3].Height;
						}

						drhPannel.RowDefinitions[3].Height = new GridLength(0); ;
					}
				}
			}
			else
			{
				Grid trvContainer = _trv.Parent as Grid;
				// Restores the row height only if the container was not already visible.
				if (trvContainer != null && trvContainer.Visibility != Visibility.Visible)
				{
					trvContainer.Visibility = Visibility.Visible;
					Grid drhPannel = trvContainer.Parent as Grid;
					if (drhPannel != null)
					{
						drhPannel.RowDefinitions[3].Height = _lastTrvHeight;
					}
				}
			}
		}

		/// <summary>
		/// Builds the new items first, then saves the old tree's expansion and selection under
		/// _lastViewedObject's name. It loads the saved state for the new master, swaps
		/// ItemsSource, then applies ghost colour and expansion. _isChangeCursorLocked stays true
		/// for the whole rebuild.
		/// </summary>
		protected override void updateTree()
		{
			if (_trv == null)
			{
				return;
			}

			if (!_trv.Dispatcher.CheckAccess())
			{
				_trv.Dispatcher.BeginInvoke(new Action(this.updateTree));
				return;
			}

			_isChangeCursorLocked = true;
			// CreateTree
			List<CTreeItem> treeitems;
			// Items come from any substance owner, even one without incidents, which then yields
			// an empty list.
			if (getCurrentObject()?.getObjectCast<IObjectWithSubstance>() is IObjectWithSubstance mobject)
			{
				treeitems = CreateTree(mobject);
			}
			else
			{
				treeitems = new List<CTreeItem>();
			}

			// SaveState
			IObject selected = null;
			Dictionary<object, bool> prev_st = new Dictionary<object, bool>();

			if (_lastViewedObject != null)
			{
				string name = _lastViewedObject.getName();

				Dictionary<object, bool> exp_nodes = new Dictionary<object, bool>();
				foreach (TreeViewItem item in _trv.Items)
				{
					saveItemExpandedState(item, exp_nodes);
				}
				_expanded_nodes[name] = exp_nodes;

				TreeViewItem selItem = _trv.SelectedItem as TreeViewItem;
				if (selItem != null)
				{
					var linkedObj = selItem.Tag as IObject;
					if (linkedObj != null)
					{
						selected = linkedObj;
					}
				}
				// A name keeps its last remembered selection when nothing is selected now.
				// selected is cleared so the old tree's choice does not carry over to the new
				// object.
				if (selected != null)
				{
					_selected_nodes[name] = selected;
					selected = null;
				}
			}

			IObject currObj = GetCurrentMasterObject(getCurrentObject());
			if (currObj != null)
			{
				string name = currObj.getName();

				if (_expanded_nodes.ContainsKey(name))
				{
					prev_st = _expanded_nodes[name];
				}

				if (_selected_nodes.ContainsKey(name))
				{
					selected = _selected_nodes[name] as IObject;
				}
			}

			List<TreeViewItem> items = createTreeItems(treeitems);
			_trv.ItemsSource = items;

			// SelectState
			if (selected != null)
			{
				SetBackgroundColor(selected, _ghostSelectColor);
			}

			foreach (TreeViewItem item in items)
			{
				RestoreExpandedTable(item, prev_st, true);
			}

			_isChangeCursorLocked = false;
		}

		/// <summary>
		/// Builds four levels: direct IIncident children, then every IDangerEvent found anywhere
		/// beneath each incident by getAllChildsCast. Below those come the direct ICalcTask
		/// children and, under each task, its direct IDanger children. For example, one incident
		/// with two danger events, each holding one task with three dangers, gives 1 + 2 + 2 + 6 =
		/// 11 items.
		/// </summary>
		protected List<CTreeItem> CreateTree(IObjectWithSubstance objectWithSubstance)
		{
			List<CTreeItem> result = new List<CTreeItem>();

			foreach (IIncident inc in objectWithSubstance.getChildsCast<IIncident>())
			{
				CTreeItem incItem = new CTreeItem(inc.getName(), inc);
				result.Add(incItem);

				List<IDangerEvent> de_lst = new List<IDangerEvent>();
				inc.getAllChildsCast(de_lst);

				foreach (IDangerEvent de in de_lst)
				{
					CTreeItem deItem = new CTreeItem(de.getName(), de);
					incItem.addItem(deItem);

					foreach (ICalcTask ct in de.getChildsCast<ICalcTask>())
					{
						CTreeItem ctItem = new CTreeItem(ct.getName(), ct);
						deItem.addItem(ctItem);

						foreach (IDanger d in ct.getChildsCast<IDanger>())
						{
							CTreeItem dItem = new CTreeItem(d.getName(), d);
							ctItem.addItem(dItem);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Does nothing when the object has no node, and creates a brush only when the colour
		/// actually differs.
		/// </summary>
		protected void SetBackgroundColor(IObject obj, Color color)
		{
			TreeViewItem item = getNodeByObject(obj);
			if (item != null)
			{
				SolidColorBrush brush = item.Background as SolidColorBrush;
				if (brush == null || brush.Color != color)
				{
					item.Background = new SolidColorBrush(color);
				}
			}
		}

		private void _trv_GotFocus(object sender, RoutedEventArgs e)
		{
			TreeViewItem item = _trv.SelectedItem as TreeViewItem;
			if (item != null && item.IsSelected)
			{
				item.IsSelected = false;
			}
		}

		/// <summary>
		/// Only Delete is handled. It stops for no current object, for objects the user may not
		/// delete, and for non-owners whose substance owner uses the standard events tree. The
		/// query shows a confirmation dialog and moves the cursor afterwards. The first IFactory's
		/// results are then cleared, redraw and model-changed are broadcast, and focus returns to
		/// the tree.
		/// </summary>
		protected override void _trvPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Delete)
			{
				IObject current_object = getCurrentObject();
				if (current_object == null)
				{
					return;
				}

				if (!current_object.isCanBeDeletedByUser())
				{
					return;
				}

				if (!(current_object is IObjectWithSubstance))
				{
					var objWithSubstance = current_object.getObjectCast<IObjectWithSubstance>();
					if (objWithSubstance != null && objWithSubstance.IsUsingStandardEventsTree)
					{
						return;
					}
				}

				CQuery query = new CQuery((int)telrara.Data.CQueryType.DELETE_OBJECT, "Object", current_object);
				query.setParameter("IsShowQueryDialog", true);
				query.setParameter("IsChangeCursorAfterDeleting", true);
				MessageBus.sendQuery(query);

				((ICalculatingObject)_model.getFirstObject<IFactory>()).Clear();
				MessageBus.sendMessage(MessageDefinitions.RedrawScene);

				MessageBus.sendMessage(MessageDefinitions.ModelChanged);

				_trv.Focus();
				e.Handled = true;
			}
		}
	}

	// Utilityes ...
	public class ZennoRenTreeNodeObjectComparer : IComparer<CTreeItem>
	{
		private readonly ZennoRenObjectComparer zennoRenObjectComparer = new ZennoRenObjectComparer();

		/// <summary>
		/// Identical references, including two nulls, compare equal, and a lone null sorts first.
		/// Otherwise the linked objects are compared as IObject, and a linked object that is not an
		/// IObject is passed as null.
		/// </summary>
		public int Compare(CTreeItem x, CTreeItem y)
		{
			if (x == y)
			{
				return 0;
			}

			if (x == null)
			{
				return -1;
			}

			if (y == null)
			{
				return 1;
			}

			return zennoRenObjectComparer.Compare(x.LinkedObject as IObject, y.LinkedObject as IObject);
		}
	}
}
