/*
 * Edits a copy of a list of legend ranges, each with a color and an upper bound MaxLevel, together
 * with a smoothing flag. Ranges can be deleted, split in two, recolored or reset to defaults. OK
 * sorts the list by MaxLevel before setting DialogResult, and the caller then reads LegendRanges
 * and IsSmooth.
 */
using System;
using System.Windows;
using System.Collections.Generic;

namespace zennoren.Controls.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для LegendSettingsDialog.xaml
    /// </summary>
    public partial class LegendSettingsDialog : Window
    {
        private readonly telrara.Data.LegendRangesList defaultRanges;

        public telrara.Data.LegendRangesList LegendRanges { get; private set; }
        public bool IsSmooth { get; set; }

        public LegendSettingsDialog(telrara.Data.LegendRangesList legendRanges, bool isSmooth, telrara.Data.LegendRangesList defaultRanges)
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
            // Sorting ascending by upper bound hands the caller ordered ranges;
            // BtnSplitRange_Click also relies on list order, since it takes the previous range's
            // MaxLevel as a range's start.
            LegendRanges.Sort((r1, r2) => r1.MaxLevel.CompareTo(r2.MaxLevel));
            DialogResult = true;
        }

        private void BtnResetToDefaults_Click(object sender, RoutedEventArgs e)
        {
            // A fresh clone, so later edits do not change the default list itself; reassigning
            // ItemsSource makes the list view show it.
            LegendRanges = defaultRanges.Clone() as telrara.Data.LegendRangesList;
            LvRanges.ItemsSource = null;
            LvRanges.ItemsSource = LegendRanges;
        }

        private void Rectangle_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var rectangle = sender as System.Windows.Shapes.Rectangle;
            var range = rectangle.DataContext as telrara.Data.LegendRange;

            var colorDialog = new System.Windows.Forms.ColorDialog()
            {
                Color = System.Drawing.Color.FromArgb(range.Color.A, range.Color.R, range.Color.G, range.Color.B)
            };

            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                range.Color = System.Windows.Media.Color.FromArgb(colorDialog.Color.A, colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B);
            }
        }

        private void BtnDeleteRange_Click(object sender, RoutedEventArgs e)
        {
            // Delete never removes the last remaining range.
            if (LegendRanges.Count > 1 && LvRanges.SelectedItem is telrara.Data.LegendRange range)
            {
                LegendRanges.Remove(range);
                LvRanges.ItemsSource = null;
                LvRanges.ItemsSource = LegendRanges;
            }
        }

        private void BtnSplitRange_Click(object sender, RoutedEventArgs e)
        {
            var range = LvRanges.SelectedItem as telrara.Data.LegendRange;
            if (range == null) return;

            var index = LegendRanges.IndexOf(range);
            if (index >= 0)
            {
                // The first range starts at 0. Example: with the previous range ending at 10 and
                // the selected one at 30, a new range ending at 20 in the same color is inserted
                // before it; a first range ending at 8 is split at 4.
                double start = index == 0 ? 0 : LegendRanges[index - 1].MaxLevel;
                LegendRanges.Insert(index, new telrara.Data.LegendRange(range.Color, start + (range.MaxLevel - start) / 2));

                LvRanges.ItemsSource = null;
                LvRanges.ItemsSource = LegendRanges;
            }
        }
    }
}
