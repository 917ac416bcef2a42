/*
 * Describes key–value rows for a property list, each of which can be marked read-only.
 * LocalizedKey looks the key up in the application's resources and returns null when no string of
 * that name exists.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;

namespace zennoren.Controls.Dialogs
{
    public class DBProperty
    {
        public String Key { get; set; }
        public String Value { get; set; }
        public String LocalizedKey { get { return Properties.Resources.ResourceManager.GetString(Key); } }
        public bool IsReadOnly { get; set; }

        public DBProperty(String key, String val, bool is_read_only)
        {
            Key = key;
            Value = val;
            IsReadOnly = is_read_only;
        }
    }

    public class DBPropertyItemsSource:ObservableCollection< DBProperty>
    {
        public DBPropertyItemsSource()
        {
        }
    }
}
