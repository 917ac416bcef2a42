/*
 * Lets the user build a list of apparatus objects by moving entries from a searchable source list
 * into a selected list. The constructor seeds SelectedApparates from the property's current values
 * and fills the source list with the objects the factory's apparatus manager returns. Search text
 * and the option boxes only hide or show source entries. Add and Remove change SelectedApparates,
 * and every change rebuilds the selected list box from it. After the dialog closes with
 * DialogResult true, the caller reads SelectedApparates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telrara.Buses;
using telrara.Objects;
using zennoren.Objects;

namespace zennoren.Controls.Dialogs
{
    public partial class SelectApparatesDialog
    {
        /// <summary>
        /// Holds the chosen objects. UpdateSelectedApparatesList replaces it with a new filtered
        /// and sorted list, so a caller must read it after closing rather than keep an earlier
        /// reference.
        /// </summary>
        public List<IObjectWithSubstance> SelectedApparates;

        public SelectApparatesDialog(CComboBoxMultiProperty property)
        {
            InitializeComponent();
            DataContext = this;

            SelectedApparates = property.getValue().Values.Cast<IObjectWithSubstance>().ToList();

            // Any missing link in the chain, whether the model, the factory or the manager, yields
            // null, and the source list then stays empty.
            var apparatesManager = property.LinkedObject?.Model?.getFirstObject<BaseClasses.IFactory>()?.getDirectChildCast<BaseClasses.Apparates.IApparatesManager>();
            if (apparatesManager != null)
            {
                var techLines = apparatesManager.GetApparatesByTechnologicalLines();
                foreach (var apparate in techLines)
                    lstBoxApparates.Items.Add(new ListBoxItem { Content = apparate.Name, Tag = apparate });
            }

            btnAdd.IsEnabled = IsBtnAddEnabled;
            btnRemove.IsEnabled = IsBtnRemoveEnabled;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Resources["UIScale"] = ConfigBus.UIScale;

            UpdateApparatesList();
            UpdateSelectedApparatesList();

            tbSearchText.Focus();
        }

        private void UpdateApparatesList()
        {
            var searchPattern = tbSearchText.Text;

            // With the case-sensitive box unchecked, a search for "pump" matches "Main Pump" as a
            // substring; with whole-word checked, it matches only a name that equals "pump" in
            // full.
            var comparisonType = cbIsCaseSensitive.IsChecked == true ? StringComparison.InvariantCulture : StringComparison.InvariantCultureIgnoreCase;
            System.Func<string, bool> substanceMatchFilter =
                string.IsNullOrWhiteSpace(searchPattern) ? (System.Func<string, bool>)(objName => true) :
                (cbIsWholeWord.IsChecked == true ? (System.Func<string, bool>)(objName => string.Equals(objName, searchPattern, comparisonType)) :
                    (objName => objName.IndexOf(searchPattern, comparisonType) >= 0));

            // Entries that do not match are collapsed rather than removed, so their Tag objects
            // stay available when the filter widens again.
            foreach (ListBoxItem item in lstBoxApparates.Items)
                if (item.Tag is IObject obj)
                    item.Visibility = substanceMatchFilter(obj.Name) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UpdateSelectedApparatesList()
        {
            lstBoxApparatesSelected.Items.Clear();

            // Null entries and objects with no parent are dropped before sorting by name, so
            // apparatus objects detached from the model disappear from the result.
            SelectedApparates =
                SelectedApparates
                .Where(x => x != null && x.getParent() != null)
                .OrderBy(x => x.Name)
                .ToList();

            foreach (var apparate in SelectedApparates)
                lstBoxApparatesSelected.Items.Add(new ListBoxItem { Content = apparate.Name, Tag = apparate });
        }

        /// <summary>
        /// Add is allowed only for a source item whose object is not already selected, which keeps
        /// SelectedApparates free of duplicates.
        /// </summary>
        private bool IsBtnAddEnabled
        {
            get
            {
                var selectedItem = lstBoxApparates.SelectedItem as ListBoxItem;
                return
                    selectedItem != null &&
                    selectedItem.Tag is IObject obj &&
                    !SelectedApparates.Contains(obj);
            }
        }

        private bool IsBtnRemoveEnabled
        {
            get
            {
                var selectedItem = lstBoxApparatesSelected.SelectedItem as ListBoxItem;
                return
                    selectedItem != null &&
                    selectedItem.Tag is IObject obj;
            }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = lstBoxApparates.SelectedItem as ListBoxItem;
            // The Tag must be an IObjectWithSubstance to be added. After adding, the same source
            // item is now a duplicate, so Add is disabled at once.
            if (selectedItem != null && selectedItem.Tag is IObjectWithSubstance obj)
            {
                SelectedApparates.Add(obj);
                UpdateSelectedApparatesList();
                btnAdd.IsEnabled = false;
            }
        }

        private void lstBoxApparates_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click reuses the Add path only when the button is enabled, so it cannot add a
            // duplicate.
            if (btnAdd.IsEnabled)
                BtnAdd_Click(sender, e);
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = lstBoxApparatesSelected.SelectedItem as ListBoxItem;
            if (selectedItem != null && selectedItem.Tag is IObjectWithSubstance obj)
            {
                SelectedApparates.Remove(obj);
                UpdateSelectedApparatesList();
                // The rebuild clears the selected list box, so re-evaluating the property leaves
                // Remove disabled until the user selects again.
                btnRemove.IsEnabled = IsBtnRemoveEnabled;
            }
        }

        private void lstBoxApparates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnAdd.IsEnabled = IsBtnAddEnabled;
        }

        private void lstBoxApparatesSelected_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnRemove.IsEnabled = IsBtnRemoveEnabled;
        }

        private void cbIsWholeWord_Click(object sender, RoutedEventArgs e)
        {
            // The handler ignores its event arguments, so passing null only re-runs the filter and
            // refreshes the button states.
            tbSearchText_TextChanged(sender, null);
        }

        private void tbSearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateApparatesList();
            btnAdd.IsEnabled = IsBtnAddEnabled;
            btnRemove.IsEnabled = IsBtnRemoveEnabled;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
