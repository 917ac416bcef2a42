/*
 * Edits a copy of a list of legend ranges and a smoothing flag, where each range's MaxLevel is
 * tied to the first range's MaxLevel plus its index. The add, delete and shift buttons change the
 * list and then rebuild all levels from the first range. Colors are picked in a Windows Forms
 * color dialog. OK only sets DialogResult; the caller reads LegendRanges and IsSmooth afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace zennoren.Controls.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для LegendLogSettingsDialog.xaml
    /// </summary>
    public partial class LegendLogSettingsDialog : Window
    {
        private readonly telrara.Data.LegendRangesList defaultRanges;
        public telrara.Data.LegendRangesList LegendRanges { get; private set; }
        public bool IsSmooth { get; set; }

        public LegendLogSettingsDialog(telrara.Data.LegendRangesList legendRanges, bool isSmooth, telrara.Data.LegendRangesList defaultRanges)
        {
            // Working on a clone leaves the caller's list unchanged if the dialog is cancelled.
            LegendRanges = legendRanges.Clone() as telrara.Data.LegendRangesList;
            IsSmooth = isSmooth;
            this.defaultRanges = defaultRanges;
            DataContext = this;
            InitializeComponent();
            Resources["UIScale"] = telrara.Buses.ConfigBus.UIScale;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtnResetToDefaults_Click(object sender, RoutedEventArgs e)
        {
            // A fresh clone, so later edits do not change the default list itself.
            LegendRanges = defaultRanges.Clone() as telrara.Data.LegendRangesList;
            // Clearing and reassigning ItemsSource makes the list view read the changed list
            // again.
            LvRanges.ItemsSource = null;
            LvRanges.ItemsSource = LegendRanges;
        }

        private void Rectangle_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var rectangle = sender as System.Windows.Shapes.Rectangle;
            var range = rectangle.DataContext as telrara.Data.LegendRange;

            // The range's WPF color is copied channel by channel into the Windows Forms color type
            // and back; cancelling the picker leaves the color as it was.
            var colorDialog = new System.Windows.Forms.ColorDialog()
            {
                Color = System.Drawing.Color.FromArgb(range.Color.A, range.Color.R, range.Color.G, range.Color.B)
            };

            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                range.Color = System.Windows.Media.Color.FromArgb(colorDialog.Color.A, colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B);
            }
        }

        private void BuildRangesByFirst()
        {
            // Example: with a first MaxLevel of -6, three ranges become -6, -5, -4; only the first
            // range's level survives a rebuild.
            for (int i = 1; i < LegendRanges.Count; i++)
                LegendRanges[i].MaxLevel = LegendRanges[0].MaxLevel + i;
        }

        private void BtnDeleteRange_Click(object sender, RoutedEventArgs e)
        {
            // Delete never removes the last range, since BuildRangesByFirst and BtnAddRange_Click
            // read LegendRanges[0].
            if (LegendRanges.Count > 1 && LvRanges.SelectedItem is telrara.Data.LegendRange range)
            {
                LegendRanges.Remove(range);
                BuildRangesByFirst();
                LvRanges.ItemsSource = null;
                LvRanges.ItemsSource = LegendRanges;
            }
        }

        private void BtnAddRange_Click(object sender, RoutedEventArgs e)
        {
            var range = LvRanges.SelectedItem as telrara.Data.LegendRange;
            if (range == null)
                range = LegendRanges[0];

            var index = LegendRanges.IndexOf(range);
            // A copy of the chosen range (the first one when nothing is selected) goes in before
            // it, one level lower. Placed before the first range, it becomes the new first, so -6,
            // -5, -4 turns into -7, -6, -5, -4. Placed elsewhere, the rebuild keeps the first
            // level and extends the top, giving -6, -5, -4, -3.
            LegendRanges.Insert(index, new telrara.Data.LegendRange(range.Color, range.MaxLevel - 1));
            BuildRangesByFirst();
            LvRanges.ItemsSource = null;
            LvRanges.ItemsSource = LegendRanges;
        }

        private void BtnPowerUpAll_Click(object sender, RoutedEventArgs e)
        {
            // Moves the whole scale up one level, because the rebuild shifts every range along
            // with the first.
            LegendRanges[0].MaxLevel += 1;
            BuildRangesByFirst();
            LvRanges.ItemsSource = null;
            LvRanges.ItemsSource = LegendRanges;
        }

        private void BtnPowerDownAll_Click(object sender, RoutedEventArgs e)
        {
            // Moves the whole scale down one level in the same way.
            LegendRanges[0].MaxLevel -= 1;
            BuildRangesByFirst();
            LvRanges.ItemsSource = null;
            LvRanges.ItemsSource = LegendRanges;
        }
    }
}
