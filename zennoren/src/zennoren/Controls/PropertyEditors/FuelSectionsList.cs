/*
 * Section list for a fuel station. On load it rebuilds one button per section, each labelled with
 * its number from 1 and the section's substance name. Clicking a button moves the model cursor to
 * that section.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace zennoren.Controls.PropertyEditors
{
    /// <summary>
    /// Interaction logic for FuelSectionsList.xaml
    /// </summary>
    public partial class FuelSectionsList : UserControl, telrara.Controls.PropertyEditors.IPropertyEditor
    {
        public FuelSectionsList()
        {
            InitializeComponent();
            DataContext = this;
        }
        public telrara.Objects.IProperty LinkedProperty { get; set; }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // For a missing property, or an object that is not an IFuelStation, the panel is left
            // as it was.
            var obj = LinkedProperty?.LinkedObject;
            if(obj is zennoren.BaseClasses.Apparates.IFuelStation fuelStation)
            {
                // Cleared first so that a repeated Loaded event does not duplicate the buttons.
                spMain.Children.Clear();  
                if(fuelStation.Sections.Any())
                {
                    spMain.Children.Add(new Label() { Content = "Секции:", Padding = new Thickness(0) });
                    for (int i = 0; i < fuelStation.Sections.Count; i++)
                    {
                        // Held in a per-iteration local so that each click handler captures its
                        // own section.
                        var section = fuelStation.Sections[i];
                        var btn = new Button();
                        btn.Click += (sender_, e_) => { fuelStation.Model.Cursor.Object = section; };
                        // Example: the third section with no substance reads "3: ".
                        btn.Content = $"{i+1}: {section.Substance?.SubstanceName}";
                        btn.HorizontalContentAlignment = HorizontalAlignment.Left;
                        btn.Margin = new Thickness(0,5,0,0);
                        btn.Padding = new Thickness(2);
                        spMain.Children.Add(btn);
                    }
                }    
            }
        }
    }
}
