using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zennoren.Controls.PropertyEditor
{
    /// <summary>
    /// Interaction logic for RoadProbabilityPropertyEditor.xaml
    /// </summary>
    public partial class RoadProbabilityPropertyEditor : UserControl, telrara.Controls.PropertyEditors.IPropertyEditor, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Setting this does not reset DataContext, so the bindings keep their current values until
        /// "Value" is raised.
        /// </summary>
        private telrara.Objects.IProperty _linkedProperty;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;



        protected virtual void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                System.ComponentModel.PropertyChangedEventArgs e = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        public RoadProbabilityPropertyEditor()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Uses _linkedProperty without a null check, so the button must only be reachable once
            // a property is linked.
            var window = new Window()
            {
                Title = "Свойство : " + _linkedProperty.DisplayName,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = telrara.Buses.ParameterBus.getParameter<Window>("MainWindow", null)
            };

            // Escape closes the tool window; ShowDialog then returns false and the value is not
            // refreshed.
            window.PreviewKeyUp += (snd, ev) =>
            {
                if (ev.Key == Key.Escape)
                {
                    ev.Handled = true;
                    window.Close();
                }
            };

            window.Content = new Dialogs.RoadProbabilityDialog(LinkedProperty.LinkedObject)
            {
                OwnerWindow = window
            };

            var result = window.ShowDialog();

            // Only a true dialog result refreshes the bound text through the "Value" notification.
            if (result.HasValue && result.Value)
            {
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Реагирует на нажатие клавиш внутри textBox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Событие нажатия клавиши</param>
        private void TxtValue_KeyDown(object sender, KeyEventArgs e)
        {
            // Writes only when the text differs, so pressing Return on unchanged text does not
            // recompute CountPerDay.
            if (e.Key==Key.Return && sender is TextBox tb && (Value != tb.Text) ) Value = tb.Text;
        }


        /// <summary>
        /// Реагирет на потерю фокуса вводимым значением
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Событие потери фокуса</param>
        private void TxtValue_LostFocus(object sender, RoutedEventArgs e)
        {
            // The same guard as Return, so leaving the field without an edit does not recompute
            // anything.
            if(Value != txtValue.Text) Value = txtValue.Text;
        }


        public telrara.Objects.IProperty LinkedProperty
        {
            get => _linkedProperty;
            set => _linkedProperty = value;
        }

        public string PropertyName
        {
            get => _linkedProperty == null ? string.Empty : _linkedProperty.DisplayName;
        }

        public ToolTip PropertyToolTip
        {
            get
            {
                if (_linkedProperty == null) return null;

                var tooltip = _linkedProperty.ToolTip;

                if (string.IsNullOrWhiteSpace(tooltip))
                {
                    return null;
                }
                return new ToolTip()
                { Content = tooltip };
                
            }
        }

        public string Value
        {
            get
            {
                return _linkedProperty == null ? string.Empty : _linkedProperty.ToFormattedString();
            }
            set
            {
                // The recalculation runs only when setValue reports success; a rejected input
                // changes nothing.
                if(_linkedProperty!=null && _linkedProperty.setValue(value))
                {
                    // CountPerDay is recomputed only if the owner has both a double TrafficSpeed
                    // and a double CountPerDay property.
                    var speedProp=_linkedProperty.LinkedObject.getProperty("TrafficSpeed") as telrara.Objects.CDoubleProperty;
                    if( speedProp!=null )
                    {
                        var countProp=_linkedProperty.LinkedObject.getProperty("CountPerDay") as telrara.Objects.CDoubleProperty;
                        var linkedZone = _linkedProperty.LinkedObject.getPropertyValue<telrara.Objects.IObject>("LinkedZone") as zennoren.BaseClasses.Zones.IPolylineZone;
                        if(countProp!=null && linkedZone!=null)
                        {
                            // CountPerDay = p / (L / v / 86400), where v is TrafficSpeed divided
                            // by 3.6 and L is the linked zone length, so L / v / 86400 is the
                            // transit time in days. Example: p = 1e-6, L = 1000, v = 36 → 10, time
                            // = 100 s ≈ 0.001157 days, result ≈ 8.64e-4. Nothing is recomputed if
                            // LinkedZone is not an IPolylineZone, and a zero length divides by
                            // zero.
                            double roadProbabilityPerKm = (double)_linkedProperty.getValueAsObject();
                            // Здесь единицы измерения скоростей не учитываются, но их учет не имеет значения, поскольку они в одинаковых единицах измерения
                            double roadLength = linkedZone.Length;
                            // Перевод скорости в м/с ( см. комментарий ниже  )
                            double speed = speedProp.getValue() * 1000.0 / 3600;
                            // Вычисление вероятности опасного события у объекта при заданной вероятности на 1 км. пути
                            double result = roadProbabilityPerKm / (roadLength/speed/ 86400);
                            // Спидометр показывает именно спидометровую скорость (значение ~20% больше истинной), но в данном случае истинную скорость рассчитать невозмижно, поэтому работаем именно со спидометровой
                            countProp.setValue(result);
                        }
                    }
                    // Called after the dependent CountPerDay is set, so listeners see both values
                    // already updated.
                    _linkedProperty.onValueChangedByUser();
                }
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
    }
}
