/*
 * Compares each property's value in the project with candidate values from a database and lets the
 * user choose, per row, which direction to copy. ShowProperties builds the grid in code, and later
 * handlers find a row's controls by name ("cbInProject{i}", "lblToDo{i}") and by the integer Tag
 * on its StackPanel. Checking any box in a row unchecks the row's other boxes, so at most one
 * choice stays active per row. OK turns the choices into ResultToDo and leaves out rows with
 * nothing checked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telrara.Buses;
using DB_SQLITE.DBCols;

namespace zennoren.Controls.Dialogs
{
    public partial class SubstanceDbPropertiesDialog
    {
        /// <summary>
        /// A project-to-database entry is (NaN, project value, column), and a database-to-project
        /// entry is (chosen value, NaN, column). Cancel leaves this list null.
        /// </summary>
        public List<(double projectValue, double copyOfPJVal, DBCol dbCol)> ResultToDo { get; private set; }

        private readonly List<(string name, DBCol dbCol, double projectValue, double oldutilizeValue, List<double> dbValues)> properties;

        public SubstanceDbPropertiesDialog(string substanceName, List<(string name, DBCol dbCol, double projectValue, double oldutilizeValue, List<double> dbValues)> properties)
        {
            InitializeComponent();

            Resources["UIScale"] = ConfigBus.UIScale;

            lblSubstanceName.Content = substanceName;
            this.properties = properties;
            ShowProperties();

            Owner = ParameterBus.getParameter("MainWindow", default(Window));
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void ShowProperties()
        {
            for (var i = 0; i < properties.Count; i++)
            {
                var prop = properties[i];
                grdProps.RowDefinitions.Add(new RowDefinition());

                var label = new Label
                {
                    Content = prop.name,
                    Padding = new Thickness(5, 5, 20, 5)
                };
                // Property i goes into grid row i + 1, one row below its index.
                label.SetValue(Grid.RowProperty, i + 1);
                label.SetValue(Grid.ColumnProperty, 0);

                grdProps.Children.Add(label);

                // The project box is enabled only when the project has a value and the database
                // offers at least one value for that property.
                var cbInProject = new CheckBox
                {
                    Name = $"cbInProject{i}",
                    Content = double.IsNaN(prop.projectValue) ? "не задано" : prop.projectValue.ToString(),
                    IsEnabled = !double.IsNaN(prop.projectValue) && prop.dbValues.Any(),
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Padding = new Thickness(2, 0, 20, 0),
                    Tag = i
                };
                cbInProject.SetValue(Grid.RowProperty, i + 1);
                cbInProject.SetValue(Grid.ColumnProperty, 1);
                cbInProject.Checked += CbInProject_Checked;
                cbInProject.Unchecked += CheckBox_Unchecked;

                grdProps.Children.Add(cbInProject);

                var stackPanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Tag = i,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                stackPanel.SetValue(Grid.RowProperty, i + 1);
                stackPanel.SetValue(Grid.ColumnProperty, 2);

                // The set merges the old value with the database values and drops duplicates: an
                // old value of 2.5 with database values [2.5, 3.0] gives two boxes. A NaN coming
                // from dbValues still gets a box, but it is disabled.
                var dbValues = new HashSet<double>();
                if (!double.IsNaN(prop.oldutilizeValue))
                    dbValues.Add(prop.oldutilizeValue);
                dbValues.UnionWith(prop.dbValues);

                foreach (var val in dbValues)
                {
                    var cbInDb = new CheckBox
                    {
                        Content = double.IsNaN(val) ? "не задано" : val.ToString(),
                        IsEnabled = !double.IsNaN(val),
                        VerticalContentAlignment = VerticalAlignment.Center,
                        Padding = new Thickness(2, 0, 10, 0),
                        Tag = i,
                        DataContext = val
                    };
                    cbInDb.Checked += CbInDb_Checked;
                    cbInDb.Unchecked += CheckBox_Unchecked;
                    stackPanel.Children.Add(cbInDb);
                }

                grdProps.Children.Add(stackPanel);

                var lblToDo = new Label
                {
                    Name = $"lblToDo{i}",
                    Content = "Пропустить"
                };
                // Thickness is a struct, so the padding is copied, changed and assigned back;
                // changing the property's result directly would not compile.
                var lblToDoPadding = lblToDo.Padding;
                lblToDoPadding.Right = 10;
                lblToDo.Padding = lblToDoPadding;
                lblToDo.SetValue(Grid.RowProperty, i + 1);
                lblToDo.SetValue(Grid.ColumnProperty, 3);

                grdProps.Children.Add(lblToDo);
            }
        }

        private void CbInProject_Checked(object sender, RoutedEventArgs e)
        {
            var cbInProject = sender as CheckBox;

            var tag = (int) cbInProject.Tag;
            // The other boxes are unchecked first because each of them raises CheckBox_Unchecked,
            // which resets the label; setting the label afterwards keeps the new text.
            UncheckAllInDbCheckBoxes(tag);

            var valToWrite = properties[tag].projectValue;
            var lbl = LogicalTreeHelper.FindLogicalNode(grdProps, $"lblToDo{tag}") as Label;
            lbl.Content = $"Записать {valToWrite} в базу данных";
        }

        private void CbInDb_Checked(object sender, RoutedEventArgs e)
        {
            var cbInDb = sender as CheckBox;

            var tag = (int) cbInDb.Tag;
            var cbInProject = LogicalTreeHelper.FindLogicalNode(grdProps, $"cbInProject{tag}") as CheckBox;
            cbInProject.IsChecked = false;
            // The project box and sibling database boxes are unchecked before the label is
            // written, for the same reason, and the sender is excluded so it stays checked.
            UncheckAllInDbCheckBoxes(tag, cbInDb);

            var valToWrite = (double) cbInDb.DataContext;
            var lbl = LogicalTreeHelper.FindLogicalNode(grdProps, $"lblToDo{tag}") as Label;
            lbl.Content = $"Записать {valToWrite} в проект";
        }

        private void UncheckAllInDbCheckBoxes(int tag, CheckBox ignoredCheckBox = null)
        {
            // First throws if no panel has this tag, but ShowProperties creates exactly one panel
            // per row index.
            var panel = LogicalTreeHelper.GetChildren(grdProps).OfType<StackPanel>().First(sp => (int) sp.Tag == tag);
            var checkboxes = LogicalTreeHelper.GetChildren(panel).OfType<CheckBox>().Where(cb => cb != ignoredCheckBox);
            foreach (var cb in checkboxes)
                cb.IsChecked = false;
        }

        /// <summary>
        /// Shared by both kinds of box in a row, so any uncheck sets the row back to skip.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;

            var tag = (int) cb.Tag;
            var lbl = LogicalTreeHelper.FindLogicalNode(grdProps, $"lblToDo{tag}") as Label;
            lbl.Content = "Пропустить";
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ResultToDo = new List<(double projectValue, double copyOfPJVal, DBCol dbCol)>();
            for (var i = 0; i < properties.Count; i++)
            {
                var cbInProject = LogicalTreeHelper.FindLogicalNode(grdProps, $"cbInProject{i}") as CheckBox;
                // A checked project box takes precedence, and its row skips the database boxes.
                if (cbInProject.IsChecked == true)
                {
                    ResultToDo.Add((double.NaN, properties[i].projectValue, properties[i].dbCol));
                    continue;
                }

                var stackPanel = LogicalTreeHelper.GetChildren(grdProps).OfType<StackPanel>().First(sp => (int) sp.Tag == i);
                var checkBoxes = LogicalTreeHelper.GetChildren(stackPanel).OfType<CheckBox>();
                var chosenCheckBox = checkBoxes.FirstOrDefault(cb => cb.IsChecked == true);
                if (chosenCheckBox != null)
                    ResultToDo.Add(((double) chosenCheckBox.DataContext, double.NaN, properties[i].dbCol));
            }

            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
