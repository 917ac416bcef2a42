/*
 * Builds the property panel for the current object and chooses an editor control for each
 * property. updateProperties clears the bar, takes the visible properties, groups them by category
 * in key order, sorts each group by Order, and places editors from getPropertyEditor into category
 * panels. When the running height of a panel would exceed the bar's height, a new column is
 * started. getPropertyEditor tries a custom editor type named in EditorType first, then checks
 * built-in property and value types, and falls back to a generic editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using zennoren.Objects;
using telrara;
using telrara.Objects;
using telrara.Controls.PropertyEditors;
using telrara.Views;

namespace zennoren.Views
{
	public class ObjectPropertiesView : CPropertyView
	{
		public override void initialize()
		{
			base.initialize();
			addComponentName( "pbrProperties" );
			addComponentName( "stpTopChartSettings" );
		}

		/// <summary>
		/// Создание окна разрешено
		/// </summary>
		/// <returns>Возвращает true</returns>
		public override bool isCreatable()
		{
			return true;
		}

		/// <summary>
		/// Получить графический редактор свойства
		/// </summary>
		/// <param name="property"><see cref="telrara.Objects.IProperty"/> свойства</param>
		/// <returns>Возвращает объект <see cref="UIElement"/> графическрого редактора</returns>
		protected override UIElement getPropertyEditor(IProperty property)
		{
			// Является ли свойство пользовательским 
			if(property.EditorType != null)
			{
				// The type name used for the assembly scan is the second comma-separated part of
				// EditorType, so a value without a comma throws IndexOutOfRangeException here.
				string assemblyEditorName = property.EditorType.Split(',')[1];
				UIElement tmpEditor = null;

				// Получение типа 
				Type assemblyEditorType = resolveEditorType(property.EditorType);
				// When resolveEditorType fails, every loaded assembly is searched and the first
				// match is used; if none matches, null is returned and the built-in editors below
				// are never tried.
				if(assemblyEditorType == null)
					foreach(var ass in AppDomain.CurrentDomain.GetAssemblies())
					{
						assemblyEditorType = ass.GetType(assemblyEditorName);
						if(assemblyEditorType != null) break;
					}

				// После получения типа
				if(assemblyEditorType != null)
					tmpEditor = (UIElement)Activator.CreateInstance(assemblyEditorType);

				// Вернуть редактор, созданный у свойтва
				return tmpEditor;
			}

			// Both bool and bool? get the same check-box style editor.
			if (property.ValueType == typeof(bool))
			{
				return new telrara.Controls.BoolPropertyEditor();
			}

			if (property.ValueType == typeof(bool?))
			{
				return new telrara.Controls.BoolPropertyEditor();
			}

			// Checks run top to bottom and the first match wins, so a property matching several
			// listed types gets the editor of the earliest check.
			if (property is telrara.Objects.CFilePathProperty)
			{
				return new telrara.Controls.FilePathPropertyEditor();
			}

			if (property is telrara.Objects.CListSelectProperty)
			{
				return new telrara.Controls.PropertyEditors.ComboBoxPropertyEditor();
			}

			if (property is telrara.Objects.CComboBoxMultiProperty)
			{
				return new telrara.Controls.PropertyEditors.ComboBoxMultiSelectPropertyEditor();
			}
			if (property is telrara.Objects.CComboBoxProperty)
			{
				return new telrara.Controls.PropertyEditors.ComboBoxPropertyEditor();
			}

			if (property is telrara.Objects.CComboBoxFileListProperty)
			{
				return new telrara.Controls.PropertyEditors.ComboBoxFileListPropertyEditor();
			}

			if (property is telrara.Objects.CStringListProperty)
			{
				return new telrara.Controls.PropertyEditors.StringListPropertyEditor();
			}

			if(property is telrara.Objects.CComboBoxLinkProperty )
			{
				return new telrara.Controls.PropertyEditors.ComboBoxLinkPropertyEditor();
			}

			if (property is telrara.Objects.CDictionaryDoublesProperty)
			{
				return new telrara.Controls.DictionaryDoublesPropertyEditor();
			}

			if (property is Objects.Properties.CDBFlammableSubstancesProperty)
			{
				return new Controls.CDBFlammableSubstancesPropertyEditor();
			}

			if (property is Objects.Properties.CMapBrowserProperty)
			{
				return new Controls.CMapBrowserPropertyEditor();
			}

			if (property is telrara.Objects.CColorProperty)
			{
				return new telrara.Controls.CColorPropertyEditor();
			}

			if (property is telrara.Objects.Properties.CDoublePropertyWithCalc)
			{
				return new telrara.Controls.CDoublePropertyWithCalcEditor();
			}

			// Any property not matched above gets the generic editor.
			return new telrara.Controls.PropertyEditor();
		}

		/// <summary>
		/// Обновить окно свойств
		/// </summary>
		protected override void updateProperties()
		{
			if (_propertyBar == null)
				return;

			// Calls from other threads re-post this method to the bar's dispatcher and return at
			// once, so the rebuild always happens later on the UI thread.
			if (!_propertyBar.Dispatcher.CheckAccess())
			{
				_propertyBar.Dispatcher.BeginInvoke((Action)updateProperties);
				return;
			}

			IObject currentObject = getCurrentObject();
			// The bar is cleared before the null check, so selecting nothing leaves an empty panel
			// instead of stale editors.
			_propertyBar.clear();
			if (currentObject == null) return;

			var properties = currentObject.getProperties();
			if(properties.Length == 0) return;

			// Hidden properties are dropped before grouping, so a category whose properties are
			// all hidden gets no panel.
			var groups = properties.Where( property => property.IsVisible ).GroupBy(property => property.Category).OrderBy(group => group.Key).ToArray();
			telrara.Controls.PropertyEditors.ICategoryPanel tmpPropertyCategoryController = null;
			for (var i = 0; i < groups.Length; ++i)
			{
				var group = groups[i];
				// Height is estimated, not measured: 15 for the header plus 35 per editor. With
				// ActualHeight 120 the totals run 50, 85, 120; the fourth editor gives 155 > 120,
				// so it opens a new column and the count resets to 50.
				var lastPanelHeight = 15.0;
				 var categoryPanel = getCategoryPanel();
				_propertyBar.addCategoryPanel(categoryPanel);
				var categoryPanelController = categoryPanel as telrara.Controls.PropertyEditors.ICategoryPanel;
				// Only the most recently created panel is remembered, and it is used after the
				// loop.
				if(categoryPanelController != null)
					tmpPropertyCategoryController = categoryPanelController;
				var userControl = categoryPanel as UserControl;
				// getCategoryPanel must return a UserControl or this line throws; continuation
				// panels created below do not get this height.
				userControl.Height = _propertyBar.ActualHeight;

				foreach (var property in group.OrderBy(property => property.Order))
				{
					var propertyEditor = getPropertyEditor(property);
					lastPanelHeight += 35;
					if (lastPanelHeight > _propertyBar.ActualHeight)
					{
						_propertyBar.AddVerticalLine();
						categoryPanel = getCategoryPanel();
						_propertyBar.addCategoryPanel(categoryPanel);
						categoryPanelController = categoryPanel as telrara.Controls.PropertyEditors.ICategoryPanel;
						if(categoryPanelController != null)
							tmpPropertyCategoryController = categoryPanelController;
						lastPanelHeight = 15 + 35;
					}

					// The editor is bound to its property before it is added, and only editors
					// implementing IPropertyEditor get a binding.
					if(propertyEditor is telrara.Controls.PropertyEditors.IPropertyEditor propertyEditorBase)
						propertyEditorBase.LinkedProperty = property;
					categoryPanelController?.addPropertyEditor(propertyEditor);
				}
				// Separators go between category groups only, not after the last one.
				if(i + 1 < groups.Length)
				{
					_propertyBar.AddVerticalLine();
				}
			}

			// The last panel's "border" element gets zero thickness, when it exists and is a
			// Border.
			if(tmpPropertyCategoryController != null)
			{
				if (tmpPropertyCategoryController is UserControl tmpPropertyCallRelatedPanel)
				{
					object tmpItem = tmpPropertyCallRelatedPanel.FindName("border");
					Border tmpPropertyBorder = null;
					if (tmpItem != null)
					{
						tmpPropertyBorder = tmpItem as Border;
					}
					if (tmpPropertyBorder != null)
					{
						tmpPropertyBorder.BorderThickness = new Thickness();
					}
				}
			}
				
			if (_additionalPanel != null)
			{
				// A WPF element can have only one parent, so the extra panel is first detached
				// from a Grid parent; any other kind of parent is left unchanged.
				if (_additionalPanel.Parent != _propertyBar)
				{
					var parent = _additionalPanel.Parent as Grid;
					if (parent != null) parent.Children.Remove(_additionalPanel);
				}

				_propertyBar.addCategoryPanel(_additionalPanel);
			}
		}
	}
}
