using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using telrara.Objects;

namespace telrara.Controls
{
    /// <summary>
    /// A table of numbers by number: the table in short and a "..." button that edits its rows in a
    /// grid (Key, Value, titled by the property's headers). OK commits the whole table.
    /// </summary>
    public class DictionaryDoublesPropertyEditor : TextButtonPropertyEditor
    {
        public class Row
        {
            public double Key { get; set; }
            public double Value { get; set; }
        }

        protected override void onButtonClick()
        {
            var property = LinkedProperty as CDictionaryDoublesProperty;
            if (property == null)
                return;
            var rows = new ObservableCollection<Row>((property.getValue() ?? new CloneableDictionary<double, double>())
                .OrderBy(p => p.Key).Select(p => new Row { Key = p.Key, Value = p.Value }));
            var grid = new DataGrid { ItemsSource = rows, AutoGenerateColumns = false, CanUserAddRows = true, CanUserDeleteRows = true };
            grid.Columns.Add(new DataGridTextColumn { Header = property.KeyHeader ?? "Key", Binding = new System.Windows.Data.Binding(nameof(Row.Key)) });
            grid.Columns.Add(new DataGridTextColumn { Header = property.ValueHeader ?? "Value", Binding = new System.Windows.Data.Binding(nameof(Row.Value)) });
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Right };
            var layout = new DockPanel();
            DockPanel.SetDock(ok, Dock.Bottom);
            layout.Children.Add(ok);
            layout.Children.Add(grid);
            var window = new Window
            {
                Title = property.Title ?? property.DisplayName, Content = layout, Width = 360, Height = 400,
                Owner = Window.GetWindow(this), WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            ok.Click += (s, e) =>
            {
                grid.CommitEdit(DataGridEditingUnit.Row, true);
                window.DialogResult = true;
            };
            if (window.ShowDialog() != true)
                return;
            var text = new StringBuilder();
            foreach (var row in rows.Where(r => r != null).GroupBy(r => r.Key).Select(g => g.Last()))
                text.Append(row.Key.ToString("R", CultureInfo.InvariantCulture)).Append('=').Append(row.Value.ToString("R", CultureInfo.InvariantCulture)).Append(';');
            commit(text.ToString());
        }
    }
}
