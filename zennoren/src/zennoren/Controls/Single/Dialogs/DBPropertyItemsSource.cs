/*
 * Bindable collection of DBProperty rows, with no behavior added.
 */
using System.Collections.ObjectModel;

namespace zennoren.Controls.Single.Dialogs
{
    public class DBPropertyItemsSource : ObservableCollection<DBProperty>
    {

    }
}
