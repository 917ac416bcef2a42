/*
 * A bindable list that filters itself in place. SaveItems records the current items as the full
 * set. ApplyFilter rebuilds the visible items from that record and raises a single Reset
 * notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace zennoren.Controls.Single.Dialogs
{
    public class DBNamesItemsSource : ObservableCollection<DBName>
    {
        private readonly List<DBName> _all_items = new List<DBName>();
        public void ApplyFilter(string filterName)
        {
            // Editing the protected Items list directly raises no per-item events. The one Reset
            // below then refreshes bound views once.
            Items.Clear();
            // A row matches when the filter text occurs, ignoring case, in its Name or Alias. An
            // empty filter restores every saved item.
            if (filterName.Length > 0)
            {
                foreach (var v in _all_items)
                    if ((v.GetByName("Name").IndexOf(filterName, 0, System.StringComparison.CurrentCultureIgnoreCase) >= 0) ||
                        (v.GetByName("Alias").IndexOf(filterName, 0, System.StringComparison.CurrentCultureIgnoreCase) >= 0))
                        Items.Add(v);
            }
            else
            {
                ((List<DBName>)Items).AddRange(_all_items);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        public void SaveItems() 
        {
            _all_items.Clear();
            _all_items.AddRange(Items);
        }
    }
}
