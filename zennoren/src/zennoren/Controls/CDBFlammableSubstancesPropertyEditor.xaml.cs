/*
 * Lets the user pick the substance of the object behind a linked property from a combo box.
 * SubstancesList fills the box from the substance manager under the object's factory, listing only
 * substances of the same kind (gas, liquid or solid) as the current one, then a separator and a
 * "..." item. Picking a listed substance assigns it and notifies the "SubstanceName" property.
 * Picking "..." runs OpenDB, which opens the database selection dialog. Setting LinkedProperty
 * also hands OpenDB to a CDBFlammableSubstancesProperty so the property can open the dialog
 * itself, and Dispose takes that delegate back.
 */
using telrara;
using telrara.Common;
using telrara.Controls.PropertyEditors;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.Controls.Single.Dialogs;
using zennoren.Objects;
using zennoren.Objects.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace zennoren.Controls
{
    /// <summary>
    /// Логика взаимодействия для CDBFlammableSubstancesPropertyEditor.xaml
    /// </summary>
    public partial class CDBFlammableSubstancesPropertyEditor : UserControl, IPropertyEditor, IDisposable
    {
        public CDBFlammableSubstancesPropertyEditor()
        {
            InitializeComponent();
            // Bindings on this control resolve against its own properties, such as SubstancesList
            // and PropertyName.
            DataContext = this;
        }
        private IProperty _linkedProperty;

        /// <summary>
        /// A new list is built on each read. It is null when no property is linked or no substance
        /// manager is found. An object whose substance is neither gas, liquid nor solid, including
        /// a null substance, raises NotSupportedException. For example, a current IGas substance
        /// lists only the manager's gases, sorted by name.
        /// </summary>
        public List<Control> SubstancesList
        {
            get
            {
                if (_linkedProperty == null) return null;

                var apparate = _linkedProperty.LinkedObject as IObjectWithSubstance;
                // Each null-conditional step yields null when the object, its factory or the
                // manager is missing, so the pattern fails and the getter returns null.
                if (apparate?.getObject<IFactory>()?.getDirectChildCast<ISubstanceManager>() is ISubstanceManager sm)
                {
                    IEnumerable<ISubstance> childs;
                    if (apparate.Substance is IGas)
                        childs = sm.getChildsCast<IGas>();
                    else if (apparate.Substance is ILiquid)
                        childs = sm.getChildsCast<ILiquid>();
                    else if (apparate.Substance is ISolid)
                        childs = sm.getChildsCast<ISolid>();
                    else
                        throw new NotSupportedException();

                    // Tag carries the substance object so the selection handler can read it back,
                    // and Content shows only the name.
                    List<Control> res = childs.OrderBy(x => x.SubstanceName).Select(substance => new ComboBoxItem
                    {
                        Content = substance.SubstanceName,
                        Tag = substance
                    } as Control).ToList();
                    res.Add(new Separator());
                    // This item has no Tag. The selection handler therefore reads a null substance
                    // from it and treats it as the request to open the database dialog.
                    res.Add(new ComboBoxItem { Content = "..." });
                    return res;
                }
                return null;
            }

        }
        /// <summary>
        /// Null when no property is linked or the linked object does not implement
        /// IObjectWithSetSubstance.
        /// </summary>
        private IObjectWithSetSubstance Apparate => (_linkedProperty?.LinkedObject as IObjectWithSetSubstance);
        /// <summary>
        /// Shows the object's present substance once the combo box is loaded.
        /// </summary>
        private void cbSubstances_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ComboBox).SelectedValue = Apparate?.Substance;
        }
        private void cbSubstances_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only removes a selection carries nothing to apply.
            if (e.AddedItems.Count == 0) return;

            // A null result means the "..." item was picked.
            var newSubstance = (e.AddedItems[0] as ComboBoxItem).Tag as IBurnableSubstance;
            if(newSubstance != Apparate.Substance)
            {
                if (newSubstance != null)
                {
                    Apparate.Substance = newSubstance;
                    // Assigning the substance alone does not notify anyone, so the change is
                    // reported through the SubstanceName property as a user edit.
                    Apparate.getProperty("SubstanceName").onValueChangedByUser();
                }
                else
                {
                    // Kept as the fallback comparison value when no item was selected before
                    // "...".
                    var oldSubstance = Apparate.Substance;
                    OpenDB();

                    // RemovedItems[0], when present, is the item selected before "..." (else the substance
                    // held before the dialog); comparing its substance
                    // tells whether the dialog changed anything. If not, the previous item is
                    // reselected so "..." does not stay shown.
                    var newSelVal = e.RemovedItems.Count > 0 ? (e.RemovedItems[0] as ComboBoxItem)?.Tag : oldSubstance;
                    // The dialog replaced the substance, so the change is reported the same way as
                    // a direct pick.
                    if (Apparate.Substance != newSelVal)
                    {
                        Apparate.getProperty("SubstanceName").onValueChangedByUser();
                    }
                    else
                        (sender as ComboBox).SelectedValue = newSelVal;
                }
            }
        }
        public IProperty LinkedProperty
        {
            get
            {
                return _linkedProperty;
            }

            set
            {
                _linkedProperty = value;
                // Only this property type accepts the delegate, so other property types can never
                // open the dialog through this editor.
                if(_linkedProperty is CDBFlammableSubstancesProperty fsp)
                    fsp.OpenDBDelegate = OpenDB;
            }
        }
        /// <summary>
        /// Called from another thread, it re-queues itself on the UI thread and returns at once, so
        /// the substance changes later. The dialog receives the current substance's runtime type
        /// name and its name. It only assigns the result and does not notify SubstanceName, so
        /// callers report the change themselves. Any exception is shown in a message box instead of
        /// being thrown.
        /// </summary>
        private void OpenDB()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(OpenDB));
                return;
            }

            try
            {
                if (Apparate != null)
                {
                    // The substance is replaced only when the dialog returns true.
                    if (DBManagerSingleWindow.Show_dialog_for_select_substance(Apparate.Substance.GetType().Name, Apparate.Substance.SubstanceName, out IBurnableSubstance find_substance))
                    {
                        Apparate.Substance = find_substance;
                    }
                }
            }
            catch (Exception E)
            {
                MessageBox.Show(E.Message);
            }
        }

        public void Dispose()
        {
            // Clears the delegate so the property stops calling into this disposed editor.
            if(_linkedProperty is CDBFlammableSubstancesProperty fsp)
                fsp.OpenDBDelegate = null;
        }
        /// <summary>
        /// With no linked property, these fall back to an empty name, a disabled field and a width
        /// of -1.
        /// </summary>
        public string PropertyName => _linkedProperty == null ? string.Empty : _linkedProperty.DisplayName;

        public bool IsPropertyEnabled => _linkedProperty == null ? false : !_linkedProperty.IsReadOnly;

        public double WidthEditField => _linkedProperty == null ? -1 : _linkedProperty.WidthEditField;
    }
}
