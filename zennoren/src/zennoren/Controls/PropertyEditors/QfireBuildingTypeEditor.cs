/*
 * Combo-box editor for an integer property. The list groups the entries of four QfireStatistics
 * tables under disabled grey bold headers, and each selectable item carries its value as an int in
 * Tag. Value reads and writes the linked property as an int. Assigning LinkedProperty rebinds the
 * control so that every derived getter is read again.
 */
using telrara.Buses;
using telrara.Controls.PropertyEditors;
using telrara.Objects;
using DotSpatial.Projections;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Zones;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace zennoren.Controls.PropertyEditors
{
    /// <summary>
    /// Interaction logic for QfireBuildingTypeEditor.xaml
    /// </summary>
    public partial class QfireBuildingTypeEditor : UserControl, IPropertyEditor
    {
        public QfireBuildingTypeEditor()
        {
            // DataContext is not set here but only when LinkedProperty is assigned, so the
            // bindings have no source until then.
            InitializeComponent();
        }

        /// <summary>
        /// Builds a new list of new items on every read.
        /// </summary>
        public List<ComboBoxItem> Items
        {
            get
            {
                var result = new List<ComboBoxItem>();
                var tables = new QfireStatDataTable[] {
                    QfireStatistics.GetTable1(),
                    QfireStatistics.GetTable2(),
                    QfireStatistics.GetTable3(),
                    QfireStatistics.GetTable4()
                };

                foreach(var table in tables)
                {
                    // Header rows are disabled and have no Tag, so they cannot be chosen and carry
                    // no value.
                    result.Add(new ComboBoxItem(){ Content = table.Caption, IsEnabled = false, FontWeight = FontWeights.Bold, Background = Brushes.LightGray});
                    foreach(var cc in table.Data)
                    {
                        // Tag holds the entry's value as an int, and the text comes from
                        // ToLocalizedString.
                        result.Add(new ComboBoxItem() { Content = cc.ToLocalizedString(), Tag = (int)cc });
                    }
                    
                }
                return result;
            }
        }

        private telrara.Objects.IProperty _linkedProperty;
        public IProperty LinkedProperty
        {
            get => _linkedProperty;
            set
            {
                _linkedProperty = value;
                // Nulling and then restoring DataContext makes every binding, Items included,
                // re-evaluate for the new property.
                DataContext = null;
                DataContext = this;
            }
        }

        public string PropertyName
        {
            get
            {
                return _linkedProperty == null ? string.Empty : _linkedProperty.DisplayName;
            }
        }

        public int Value
        {
            // Returns -1 when nothing is linked; otherwise the cast requires the stored object to
            // be a boxed int and throws if it is not.
            get => _linkedProperty == null ? -1 : (int)_linkedProperty.getValueAsObject();
            set
            {
                // onValueChangedByUser follows setValue whatever setValue returns; with no linked
                // property, neither call is made.
                _linkedProperty?.setValue(value);
                _linkedProperty?.onValueChangedByUser();
            }
        }

        public bool IsPropertyEnabled
        {
            get
            {
                return _linkedProperty != null && !_linkedProperty.IsReadOnly;
            }
        }

        public double WidthEditField
        {
            get
            {
                return _linkedProperty == null ? -1 : _linkedProperty.WidthEditField;
            }
        }

        public double MinWidthEditField
        {
            get
            {
                // Unlike WidthEditField, this falls back to 0 rather than -1.
                return _linkedProperty == null ? 0 : _linkedProperty.MinWidthEditField;
            }
        }

        public ToolTip PropertyToolTip
        {
            get
            {
                if (_linkedProperty != null && !string.IsNullOrWhiteSpace(_linkedProperty.ToolTip))
                {
                    var tip = new ToolTip();
                    tip.Content = _linkedProperty.ToolTip;
                    return tip;
                }
                else
                    return null;
            }
        }
    }
}
