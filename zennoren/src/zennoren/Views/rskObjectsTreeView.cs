/*
 * Shows the model's objects in a multi-select tree and handles selection, double-click and
 * drag-and-drop reordering. initialize registers the class names used to match nodes and
 * subscribes to a bus message. That message selects the nearest ancestor of an object whose class
 * is registered. createTreeViewItems builds view models recursively: it sorts them with a shared
 * comparer, grays disabled objects, restores expansion and adds link nodes under parametric
 * results. A drop reorders sibling objects through MoveOrderedObject inside one transaction and
 * then rebuilds the tree. Double-click asks the viewport to look at the selected object's entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telrara;
using telrara.Buses;
using telrara.Common;
using telrara.Helpers;
using telrara.Model;
using telrara.Objects;
using telrara.Utils.Tree;
using telrara.Views.TreeView;
using zennoren.Objects;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Zones;
using devDept.Eyeshot.Entities;

namespace zennoren.Views
{
	/// <summary>
	/// Вид класса <see cref="TreeView"/> для в промриск
	/// </summary>
	public class rskObjectsTreeView : CTreeViewMultiSelect
	{
		/// <summary>
		/// Сравниватель объектов дерева
		/// </summary>
		protected IComparer<CTreeItem> _objectComparer ;
		/// <summary>
		/// Инициализация созданного объекта
		/// </summary>
		public override void initialize()
		{
			base.initialize();
			addComponentName("trvObjects");
			// Context menus for this tree are requested through this query code.
			setCreateContextMenuQueryCode((int)zennoren.Info.ZennoRenQueryCode.CREATE_OBJECT_TREE_CONTEXT_MENU);

			// Names are matched against GetType().Name exactly, so a subclass is matched only if
			// its own short name is listed here.
			addClassName("CFactory");
			addClassName("CMapTerritoryManager");
			addClassName("CMapTerritory");
			addClassName("CZonesManager");
			addClassName("CFactoryZone");
			addClassName("CSubZone");
			addClassName("CIndustrialBuilding");
			addClassName("CBoundary");
			addClassName("CCivilianBuilding");
			addClassName("CCivilianSubZone");
			addClassName("CRoad");
			addClassName("CApparatesManager");
			addClassName("CCisternLiquid");
			addClassName("CTankFixedCoverLiquid");
			addClassName("CTankFloatCoverLiquid");
			addClassName("CFlexibleConnectionLiquid");
			addClassName("CPipelineLiquid");
			addClassName("CPumperLiquid");
			addClassName("CLiquidStation");
			addClassName("CLiquidStationSection");
			addClassName("CMagistralLiquid");
			addClassName("CCisternGas");
			addClassName("CTankSphericalGas");
			addClassName("CTankFixedCoverGas");
			addClassName("CFlexibleConnectionGas");
			addClassName("CPipelineGas");
			addClassName("CPumperGas");
			addClassName("CGasStation");
			addClassName("CGasStationSection");
			addClassName("CMagistralGas");
			addClassName("CTankDust");
			addClassName("COutdoorInstallationSolid");
			addClassName("CShield");
			addClassName("CSubstanceManager");
			addClassName("CSingleGas");
			addClassName("CMixtureGas");
			addClassName("CSingleLiquid");
			addClassName("CMixtureLiquid");
			addClassName("CSolid");
			addClassName("CDust");
			addClassName("CPeopleManager");
			addClassName("CPeopleGroup");
			addClassName("CPeopleZoneDistribution");
			addClassName("CRoadDistribution");
			addClassName("CResultsManager");
			addClassName("CPointResult");
			addClassName("CPolylineResult");
			addClassName("CParametricResult");

			// Other components send this message with an object; the handler turns it into a tree
			// selection.
			MessageBus.subscribeToMessage((int)zennoren.Info.ZennoRenMessageCode.SET_CURRENT_OBJECT_CORRECT_TREE_VIEW, OnSetCurrentObjectCorrectTreeView);
		}

		/// <summary>
		/// Привязка к объекту
		/// </summary>
		/// <param name="control">Передается объект <see cref="Control"/>, 
		///                       к которому привязывается класс объекта дерева</param>
		public override void linkWithControl(object control)
		{
			base.linkWithControl(control);

			// The double-click handler is attached only when the control is a MultiSelectTreeView
			// and _trv is set; linking again attaches it again.
			if (control is MultiSelectTreeView && _trv != null)
			{
				_trv.MouseDoubleClick += _trv_MouseDoubleClick;
			}
		}

		private void _trv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// With zero or several items selected, double-click does nothing; otherwise the item
			// must be a graphic object with an entity for the viewport message to be sent.
			if (_trv.SelectedItems.Count == 1)
			{
				var tvwItemModel = _trv.SelectedItems[0] as TreeItemViewModel;
				if (tvwItemModel == null)
					return;
				var objGraphic = tvwItemModel.Tag as IGraphicObject;
				if (objGraphic == null)
					return;
				var ent = objGraphic.GetEntity();
				if (ent == null)
					return;
				telrara.Buses.MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_LOOK_AT_ENTITY, ent);
			}
		}

		private void OnSetCurrentObjectCorrectTreeView( object obj )
		{
			var currObject = obj as IObject;
			if (currObject == null)
				return;
			// Climbs the parent chain until an object of a registered class is found. For example,
			// an unregistered child selects its nearest registered parent, and nothing is selected
			// if no ancestor is registered.
			while (currObject != null && !_classNames.Contains(currObject.GetType().Name))
				currObject = currObject.getParent();

			if (currObject == null)
				return;
			MessageBus.sendQuery((int)telrara.Data.CQueryType.SELECT_OBJECT, "Object", currObject);
		}


		/// <summary>
		/// Метод обработка события при изменении состояния свойства объекта
		/// </summary>
		/// <param name="args">Аргументы</param>
		protected override void onObjectPropertyChanged(object args)
		{
			base.onObjectPropertyChanged(args);
			var prop = args as IProperty;
			if (prop == null)
				return;
			// Only IsEnabled changes trigger ObjectListChanged, since the grayed state set in
			// createTreeViewItems depends on that property.
			if (prop.Name != "IsEnabled")
				return;
			MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
		}

		/// <summary> A substance's node shows its substance name. </summary>
		protected override string getNodeName(IObject obj)
		{
			// The same substance-name rule is applied to display names in createTreeViewItems.
			return obj is ISubstance substance ? substance.SubstanceName : base.getNodeName(obj);
		}

		/// <summary>
		/// Можно создать
		/// </summary>
		/// <returns>Возвращает true, что означает разрешение создания окна</returns>
		public override bool isCreatable()
		{
			return true;
		}

		//! Создание элементов дерева
		/*!
		\brief Создание элементов визуального представления дерева
		\param parentItem Объект дерева (из технологического кода), в котором реализуется интерфейс объекта <see cref="CTreeItem"/>
		\param parentViewItem Объект визуального представления записи объекта <see cref="TreeItemViewModel"/>
		\param expandedItems Список объектов, которые раскрыты в данный момент
		*/
		protected override void createTreeViewItems(CTreeItem parentItem, 
													TreeItemViewModel parentViewItem, 
													HashSet<object> expandedItems)
		{
			var treeItems = parentItem.getItems();

			try
			{
				// A failing comparer shows its message in a box and the build continues with the
				// list in whatever order Sort left it.
				treeItems.Sort(GetTreeNodeObjectComparer());
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}

			for (var i = 0; i < treeItems.Count; i++)
			{
				var treeItem = treeItems[i];

				var treeViewItem = new TreeItemViewModel(parentViewItem, false);
				parentViewItem.Children.Add(treeViewItem);

				treeViewItem.DisplayName = treeItem.LinkedObject is ISubstance substance ? substance.SubstanceName : treeItem.Header;
				// Tag is null when the linked object is not an IObject; double-click and drop
				// handling then skip the item.
				treeViewItem.Tag = treeItem.LinkedObject as IObject;

				var deactivatedObject = treeItem.LinkedObject as IDeactivatableObject;
				// Only objects implementing IDeactivatableObject can be grayed.
				if (deactivatedObject != null && !deactivatedObject.IsEnabled)
					treeViewItem.IsGrayed = true;

				// Link nodes are added before the recursive call, so they appear above the
				// object's regular children.
				AddItemsIfParametricResult(treeViewItem);

				if (treeItem.LinkedObject is IObject linkedObject)
				{
					// An empty set means no expansion state was saved, so each object's own
					// default is used; otherwise only objects in the set are expanded.
					if (!expandedItems.Any()) // в случае когда перерисовка дерева была вызвана с пустым списком развернутых узлов
						treeViewItem.SetExpandedState(linkedObject.IsTreeNodeExpandByDefault);
					else
						treeViewItem.SetExpandedState(expandedItems.Contains(linkedObject));
				}

				// Recursion depth equals tree depth, and each call sorts that level's items.
				createTreeViewItems(treeItem, treeViewItem, expandedItems);
			}
		}

		/// <summary>
		/// Добавление в дерево результатов ссылок на привязанные аппараты
		/// </summary>
		/// <param name="treeViewItem"></param>
		private void AddItemsIfParametricResult(TreeItemViewModel treeViewItem)
		{
			//преобразуем результат в необходимый вид
			var parameterResult = treeViewItem.Tag as zennoren.BaseClasses.Results.IParametricResult;
			// Only parametric results get extra child nodes.
			if (parameterResult == null)
				return;

			// берем только существующие аппараты в дереве, так как результат о привязке мог остаться 
			var existingApparates = from IObject linkedApp in parameterResult.ApparatesToGenerateReports.Values
									 where linkedApp?.getParent() != null
									 orderby linkedApp.Name
									 select linkedApp;

			//добавляем элементы
			foreach (var app in existingApparates)
			{
				// A new link wrapper is created and initialized for each rebuild; entries that are
				// null or whose parent is null are skipped, and the rest are sorted by Name.
				var tmpParamResApparateLink = new zennoren.BaseClasses.Results.CParametricResultApparateLink(app);
				tmpParamResApparateLink.initialize();

				var apparateViewItem = new TreeItemViewModel(treeViewItem, false)
				{
					DisplayName = app.Name,
					Tag = tmpParamResApparateLink
				};
				treeViewItem.Children.Add(apparateViewItem);
			}
		}

		//! Проверка возможности перетаскивания объекта
		/*! 
		\param drag_object Перетаскиваемый объект
		\return Если перетаскиваемый объект является наружной установкой, трубопроводом, группой людей,
				заправочной станцией, зоной, экраном или территорией карты, возвращается значение true,
				иначе возвращается значение false
		*/
		protected override bool CanDragObject(object drag_object)
		{

			// Only these kinds of object can start a drag; all others return false.
			if (drag_object is IOutdoorInstallation
				|| drag_object is IPipeline)
				return true;

			if (drag_object is zennoren.BaseClasses.People.IPeopleGroup)
				return true;

			if (drag_object is IFuelStation)
				return true;

			if (drag_object is IZone)
				return true;
			if (drag_object is IShield)
				return true;
			if (drag_object is IMapTerritory)
				return true;

			return false;
		}
		/// <summary>
		/// Действие при отпуске перетаскиваемого объекта
		/// </summary>
		/// <param name="sender">Объект, вызвавший событие</param>
		/// <param name="e">Аргументы события перетаскивания</param>
		protected override void onTrvDrop(object sender, DragEventArgs e)
		{
			// targetObject is the dragged object and sourceObject is the item it was dropped on,
			// which serves as the anchor for reordering.
			base.onTrvDrop(sender, e);
			var targetObject = e.Data.GetData("telraraObjectFormat") as telrara.Objects.IObject;
			if (targetObject == null)
				return;
			var parentItem = e.OriginalSource as FrameworkElement;
			if (parentItem == null)
				return;

			var treeviewItem = parentItem.DataContext as TreeItemViewModel;
			if (treeviewItem == null)
				return;

			var sourceObject = treeviewItem.Tag;
			if (sourceObject == null)
				return;

			var bottom_index_append = 0;
			// Dropping an object on itself changes nothing.
			if (targetObject == sourceObject)
				return;
			// A drop on the lower half means "after the anchor". If a sibling has the anchor's
			// Order + 1, the anchor moves to that sibling with offset 0. For example, dropping
			// below Order 3 inserts before the sibling with Order 4.
			if (treeviewItem.InsertSelectionMarkerPosition == System.Windows.VerticalAlignment.Bottom)
			{
				if (sourceObject.getParent() != null)
				{
					bottom_index_append = 1;
					var orderedSource = sourceObject as IOrderedObject;
					if (orderedSource != null)
					{
						var parent_objects = sourceObject.getParent().getChildsCast<IObject>();
						foreach (var item in parent_objects)
						{
							var orderedSibling = item as IOrderedObject;
							if (orderedSibling != null && orderedSource.Order + 1 == orderedSibling.Order)
							{
								sourceObject = item;
								bottom_index_append = 0;
								break;
							}
						}
					}
				}
			}
			// For a group, the ordered members are sorted by Order, then name, and reversed. Each
			// member is then inserted before the one placed just before it. With members c1, c2,
			// c3, the loop places c3, then c2 before it, then c1, so the ascending order is kept.
			if (targetObject is CGroupObject)
			{
				var group_children = new List<IObject>((targetObject as CGroupObject).getObjects());
				group_children.RemoveAll(x => !(x is telrara.Objects.IOrderedObject));
				group_children.Sort((a, b) =>
				{
					var a_order = ((telrara.Objects.IOrderedObject)a).Order;
					var b_order = ((telrara.Objects.IOrderedObject)b).Order;
					if (a_order == b_order)
					{
						return a.getName().CompareTo(b.getName());
					}
					if (a_order > b_order)
						return 1;
					else
						return -1;
				});
				group_children.Reverse();
			

				// Moves run inside one transaction and only when the model supports transactions;
				// otherwise nothing moves, but the tree is still rebuilt.
				var transactionModel = _model as ITransactionModel;
				if (transactionModel != null)
				{
					using (CStartTransactionModel.Transaction(transactionModel))
					{
						for (int i = 0; i < group_children.Count; i++)
						{
							this.MoveOrderedObject(sourceObject, group_children[i], bottom_index_append);
							sourceObject = group_children[i];
							bottom_index_append = 0;
						}
					}
				}
			}
			else
			{
				var transactionModel = _model as ITransactionModel;
				if (transactionModel != null)
				{
					using (CStartTransactionModel.Transaction(transactionModel))
					{
						this.MoveOrderedObject(sourceObject, targetObject, bottom_index_append);
					}
				}
			}

			// The whole tree is rebuilt to show the new order.
			update();
		}

		private void MoveOrderedObject(IObject destinationObject, IObject item, int bottom_index_append)
		{
			// Both objects must share a parent and implement IOrderedObject; otherwise nothing is
			// moved.
			if (destinationObject.getParent() != item.getParent())
			{
				return;
			}

			var targetObject = item as telrara.Objects.IOrderedObject;
			if (targetObject == null)
				return;

			var sourceObject = destinationObject as telrara.Objects.IOrderedObject;
			if (sourceObject == null)
				return;

			var objects = item.getParent().getChildsCast<telrara.Objects.IOrderedObject>();
			objects.Sort(new CCommonFunctions.DefaultOrderedObjectsComparer<telrara.Objects.IOrderedObject>());

			// With siblings [a,b,c,d], moving a onto c gives insert 2 and original 0. Removing a
			// leaves [b,c,d] and lowers insert to 1, so a lands before c: [b,a,c,d]. An offset of
			// 1 gives [b,c,a,d].
			var insert_index = objects.IndexOf(sourceObject);
			var orig_index = objects.IndexOf(targetObject);

			objects.Remove(targetObject);
			if (orig_index < insert_index)
				insert_index--;

			insert_index += bottom_index_append;
			// The index is clamped so that "after the last sibling" appends rather than throwing.
			insert_index = Math.Min(insert_index, objects.Count);

			objects.Insert(insert_index, targetObject);

			for (var i = 0; i < objects.Count; ++i)
			{
				// Every sibling is renumbered 1..n, unchanged ones included, and each Order
				// property gets a memento taken before it is overwritten.
				CPropertyHelper.SetMemento(objects[i].getProperty("Order"));
				objects[i].Order = i + 1;
			}
		}

		/// <summary>
		/// Получить сравниватель, который будет использован при сортировке объектов
		/// </summary>
		/// <returns>Сравниватель, который будет использован при сортировке объектов</returns>
		protected override IComparer<CTreeItem> GetTreeNodeObjectComparer()
		{
			// The comparer is created once and reused for all later sorts.
			if (_objectComparer == null)
				_objectComparer = new ZennoRenTreeNodeObjectComparer();
			return _objectComparer;
		}

		/// <summary>
		/// Действие при смене курсора
		/// </summary>
		public override void onCursorChanged()
		{
			IObject treeViewMainObject = base.getCurrentObject();
			IObject masterObject = rskIncidentsTreeView.GetCurrentMasterObject(treeViewMainObject);

			// Т.к. в деревео могут появиться новые пункты, когда выбравны, узнать является ли он мастером нельзя
			// Соответсвенно приходится проверять, является ли выбранный объект дочерним
			if (masterObject != null && treeViewMainObject != masterObject)
				return;

			base.onCursorChanged();
		}
	}
}
