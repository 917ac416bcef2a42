/*
 * Edits a road's Qim probability together with its traffic speed and vehicles per day, linked by p
 * = L / v / 86400 × N. Here L is the length of the linked zone, v is the speed turned into m/s by
 * × 1000 / 3600, and N is the daily count. L / v is the seconds one vehicle spends on the section,
 * and dividing by 86400 makes that a fraction of a day. Edits go to clones of the three
 * properties: changing probability recomputes the count, while changing speed or count recomputes
 * probability. OK writes back the copies that differ in one transaction.
 */
using zennoren.BaseClasses.Zones;
using telrara.Buses;
using telrara.Common;
using telrara.Model;
using telrara.Objects;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zennoren.Controls.Dialogs
{
    /// <summary>
    /// Диалоговое окно для автодорог
    /// </summary>
    public partial class RoadProbabilityDialog : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Связанный объект
        /// </summary>
        private IObject _linkedObject;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #region Properties

        /// <summary>
        /// Копия свойства Qim связанного объекта.
        /// </summary>
        private CDoubleProperty ProbabilityProperty = null;
        /// <summary>
        /// Копия свойства TrafficSpeed связанного объекта.
        /// </summary>
        private CDoubleProperty TrafficSpeedProperty = null;
        /// <summary>
        /// Копия свойства CountPerDay связанного объекта.
        /// </summary>
        private CDoubleProperty CountPerDayProperty = null;
        #endregion

        /// <summary>
        /// Clones Qim, TrafficSpeed and CountPerDay so edits stay local until OK; the object is
        /// expected to expose all three as double properties.
        /// </summary>
        public RoadProbabilityDialog(IObject linkedObject)
        {
            InitializeComponent();
            DataContext = this;

            Resources["UIScale"] = ConfigBus.UIScale;

            _linkedObject = linkedObject;

            ProbabilityProperty = _linkedObject.getProperty("Qim").Clone() as CDoubleProperty;
            TrafficSpeedProperty = _linkedObject.getProperty("TrafficSpeed").Clone() as CDoubleProperty;
            CountPerDayProperty = _linkedObject.getProperty("CountPerDay").Clone() as CDoubleProperty;
        }

        /// <summary>
        /// <para> Конструктор по умолчанию </para>
        /// </summary>
        public RoadProbabilityDialog()
        {
            // Without a linked object the copies stay null and no DataContext is set, so the
            // getters return empty strings.
            InitializeComponent();
            Resources["UIScale"] = ConfigBus.UIScale;
        }

        /// <summary>
        /// Нажатие кнопки ОК
        /// </summary>
        /// <param name="sender">An object.</param>
        /// <param name="e">The e.</param>
       private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            var window = (Window)Parent;
            // Only the probability box text is checked, as a gate; what is written comes from the
            // copies. If the text does not parse, the dialog closes with DialogResult false and
            // nothing is written.
            if (CCommonFunctions.TryStrToDouble(TextboxProbability.Text, out _))
            {
                IModel model = _linkedObject.Model;
                using (CStartTransactionModel.Transaction(model))
                {
                    IProperty prop = _linkedObject.getProperty("Qim");
                    // Qim is null-checked and, when written, also raises onValueChangedByUser.
                    // Speed and count are only parsed back when their text differs.
                    if (prop != null && prop.ToString() != ProbabilityProperty.ToString())
                    {
                        // записывем данные в модель
                        prop.parseWithCheckSetMemento(ProbabilityProperty.ToString());
                        prop.onValueChangedByUser();
                    }
                    if (_linkedObject.getProperty("TrafficSpeed").ToString() != TrafficSpeedProperty.ToString())
                        _linkedObject.getProperty("TrafficSpeed").parseWithCheckSetMemento(TrafficSpeedProperty.ToString());
                    if (_linkedObject.getProperty("CountPerDay").ToString() != CountPerDayProperty.ToString())
                        _linkedObject.getProperty("CountPerDay").parseWithCheckSetMemento(CountPerDayProperty.ToString());
                }
                // DialogResult is true whenever the probability text parsed, even if no property
                // changed.
                window.DialogResult = true;
            }
            else
                window.DialogResult = false;
            window.Close();
        }

        #region Properties
        /// <summary>
        /// Road length is read from the linked zone each time, in metres, as the label of the
        /// length field says; 0 while no road is linked, and then nothing is recomputed.
        /// </summary>
        private double _RoadLength { get => (_linkedObject.getPropertyValue<IObject>("LinkedZone") as IPolylineZone)?.Length ?? 0; }
        /// <summary>
        /// Длина участка дороги.
        /// </summary>
        public string Length => (_linkedObject == null) ? string.Empty : _RoadLength.ToString("0.#");


        /// <summary>
        /// The setter keeps the speed and recomputes the count. Nothing is recomputed when setValue
        /// rejects the value or the road length is 0.
        /// </summary>
        public string Probability { get => (ProbabilityProperty == null) ? string.Empty : ProbabilityProperty.ToFormattedString(); 
            set
                {
                    if (CCommonFunctions.TryStrToDouble(value, out double val))
                    {
                        if (ProbabilityProperty.setValue(val) && _RoadLength > 0)
                        {
                            double ms = TrafficSpeedProperty.getValue() * 1000 / 3600;
                            // count = p / (L / v / 86400). For example, L = 1000 m at 60 gives v ≈
                            // 16.67 m/s, or 60 s on the road, which is 1/1440 of a day; p = 0.5
                            // then gives 720 vehicles per day.
                            double count = val / (_RoadLength / ms / 86400);

                            CountPerDayProperty.setValue(count);
                            OnPropertyChanged(nameof(CountPerDay));
                        }
                    }
                }
            }

        /// <summary>
        /// The getter uses ToString rather than ToFormattedString. The setter keeps the count and
        /// recomputes probability.
        /// </summary>
        public string TrafficSpeed { get => (TrafficSpeedProperty == null) ? string.Empty : TrafficSpeedProperty.ToString(); 
                set
                {
                    if (CCommonFunctions.TryStrToDouble(value, out double val))
                    {
                        if (TrafficSpeedProperty.setValue(val) && _RoadLength > 0)
                        {
                            double ms = val * 1000 / 3600;
                            // For example, 1000 m at 60 gives 16.67 m/s, so 60 s; then 60 / 86400
                            // × 1440 vehicles = 1.0.
                            double p = _RoadLength / ms / 86400 * CountPerDayProperty.getValue();
                            ProbabilityProperty.setValue(p);
                            OnPropertyChanged(nameof(Probability));
                        }
                    }
                }
            }

        public string CountPerDay { get => (CountPerDayProperty == null) ? string.Empty : CountPerDayProperty.ToFormattedString();
            set
            {
                if (CCommonFunctions.TryStrToDouble(value, out double val))
                {
                    // The count setter likewise keeps the speed and recomputes probability with
                    // the same formula, using the typed count.
                    if (CountPerDayProperty.setValue(val) && _RoadLength > 0)
                    {
                        double ms = TrafficSpeedProperty.getValue() * 1000 / 3600;
                        double p = _RoadLength / ms / 86400 * val;
                        ProbabilityProperty.setValue(p);
                        OnPropertyChanged(nameof(Probability));
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets родительское окно.
        /// </summary>
        /// <value>родительское окно</value>
        public Window OwnerWindow { get; set; }

        /// <summary>
        /// Enter pushes the box text into the matching property at once so the dependent field
        /// refreshes; the speed and count handlers below do the same.
        /// </summary>
        private void TextboxProbability_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            if (sender is TextBox tb)
                this.Probability = tb.Text;
        }

        private void TextboxTrafficSpeed_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            if (sender is TextBox tb)
                this.TrafficSpeed = tb.Text;
        }

        private void TextboxCountPerDay_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            if (sender is TextBox tb)
                this.CountPerDay = tb.Text;
        }
    }
}
