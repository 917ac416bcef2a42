/*
 * Edits four linked quantities of a model object: the "Qim" value, hours per day, days per year
 * and hours per year. Hours per year is kept equal to hours per day times days per year, and "Qim"
 * equal to hours per year divided by 8760. The constructor clones the four properties, so every
 * edit in the dialog touches only those copies. Each string property setter is reached through
 * bindings or the Enter handlers; it writes one copy, recomputes the others and raises
 * PropertyChanged for the ones it changed. OK parses the hours-per-year box, then writes back only
 * the changed values inside one model transaction.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using telrara.Model;
using telrara.Objects;

namespace zennoren.Controls.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для HoursInYearDialog.xaml
    /// </summary>
    public partial class HoursInYearDialog : UserControl, INotifyPropertyChanged
    {
        private readonly IObject _linkedObject;
        /// <summary>
        /// Hours in a 365-day year (365 × 24), used to convert between hours per year and the "Qim"
        /// fraction.
        /// </summary>
        private const double _totalHours = 8760.0;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        /// <summary>
        /// Working copies of the object's properties; they stay apart from the object until OK
        /// writes their text back.
        /// </summary>
        private readonly CDoubleProperty _ProbabilityProperty = null;
        private readonly CDoubleProperty _HoursInDayProperty = null;
        private readonly CDoubleProperty _DaysInYearProperty = null;
        private readonly CDoubleProperty _HoursInYearProperty = null;

        public HoursInYearDialog(IObject linkedObject)
        {
            InitializeComponent();
            Resources["UIScale"] = telrara.Buses.ConfigBus.UIScale;

            DataContext = this;
            _linkedObject = linkedObject;
            // Because these are clones, typing in the dialog changes nothing in the model until
            // OK, and cancelling just drops the copies.
            _ProbabilityProperty = _linkedObject.getProperty("Qim").Clone() as CDoubleProperty;
            _HoursInDayProperty = _linkedObject.getProperty("HoursInDay").Clone() as CDoubleProperty;
            _DaysInYearProperty = _linkedObject.getProperty("DaysInYear").Clone() as CDoubleProperty;
            _HoursInYearProperty = _linkedObject.getProperty("HoursInYear").Clone() as CDoubleProperty;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // The control must be the direct content of a Window, or this cast fails.
            Window parent = (Window)Parent;
            // The parse result of the hours-per-year box decides whether anything is committed; a
            // failed parse skips the write-back, but the window is still closed below.
            parent.DialogResult = _HoursInYearProperty.parse(TbHoursInYear.Text);
            if (parent.DialogResult == true)
            {
                IModel model = _linkedObject.Model;
                // All four writes go into one transaction on the object's model.
                using (CStartTransactionModel.Transaction(model))
                {
                    // Comparing string forms means only values that really changed are set again.
                    if(_linkedObject.getProperty("Qim").ToString() != _ProbabilityProperty.ToString())
                        _linkedObject.getProperty("Qim").parseWithCheckSetMemento(_ProbabilityProperty.ToString());
                    if(_linkedObject.getProperty("HoursInDay").ToString() != _HoursInDayProperty.ToString())
                        _linkedObject.getProperty("HoursInDay").parseWithCheckSetMemento(_HoursInDayProperty.ToString());
                    if(_linkedObject.getProperty("DaysInYear").ToString() != _DaysInYearProperty.ToString())
                        _linkedObject.getProperty("DaysInYear").parseWithCheckSetMemento(_DaysInYearProperty.ToString());
                    if(_linkedObject.getProperty("HoursInYear").ToString() != _HoursInYearProperty.ToString())
                        _linkedObject.getProperty("HoursInYear").parseWithCheckSetMemento(_HoursInYearProperty.ToString());
                }
            }
            parent.Close();
        }

        public string Probability
        {
            get
            {
                return _ProbabilityProperty == null ? string.Empty : _ProbabilityProperty.ToFormattedString();
            }
            set
            {
                // Text that does not parse as a number is ignored, and all four values stay as
                // they were.
                if (telrara.Common.CCommonFunctions.TryStrToDouble(value, out double prob))
                {
                    if (_ProbabilityProperty.setValue(prob))
                    {
                        // Example: 0.5 gives 0.5 × 8760 = 4380 hours per year, and with 365 days
                        // per year that is 4380 / 365 = 12 hours per day.
                        double hoursInYear = prob * _totalHours;
                        double daysInYear = _DaysInYearProperty.getValue();

                        // With no days per year set, a positive yearly total could not be spread
                        // over days, so 365 is filled in and announced before hours per day is
                        // computed.
                        if (hoursInYear > 0 && daysInYear == 0)
                        {
                            daysInYear = 365;
                            _DaysInYearProperty.setValue(daysInYear);
                            OnPropertyChanged("DaysInYear");
                        }

                        // When days per year is not positive, hours per day falls back to 0
                        // instead of dividing.
                        double hoursInDay = 0;
                        if (daysInYear > 0)
                            hoursInDay = hoursInYear / daysInYear;

                        _HoursInYearProperty.setValue(hoursInYear);
                        _HoursInDayProperty.setValue(hoursInDay);

                        OnPropertyChanged("HoursInYear");
                        OnPropertyChanged("HoursInDay");
                    }
                }
            }
        }

        public string HoursInDay
        {
            get
            {
                return _HoursInDayProperty == null ? string.Empty : _HoursInDayProperty.ToFormattedString();
            }
            set
            {
                if (telrara.Common.CCommonFunctions.TryStrToDouble(value, out double hoursInDay))
                {
                    if (_HoursInDayProperty.setValue(hoursInDay))
                    {
                        // Days per year is held fixed. Example: 8 hours per day over 250 days
                        // gives 2000 hours per year, and 2000 / 8760 ≈ 0.228.
                        double daysInYear = _DaysInYearProperty.getValue();
                        double hoursInYear = hoursInDay * daysInYear;
                        double prob = hoursInYear / _totalHours;

                        _HoursInYearProperty.setValue(hoursInYear);
                        _ProbabilityProperty.setValue(prob);

                        OnPropertyChanged("HoursInYear");
                        OnPropertyChanged("Probability");
                    }
                }
            }
        }

        public string DaysInYear
        {
            get
            {
                // Shown with at most one decimal, e.g. 250 as "250" and 250.5 as "250.5"; the
                // other three values use the property's own formatting.
                return _DaysInYearProperty == null ? string.Empty : _DaysInYearProperty.getValue().ToString("0.#");
            }
            set
            {
                if (telrara.Common.CCommonFunctions.TryStrToDouble(value, out double daysInYear))
                {
                    if (_DaysInYearProperty.setValue(daysInYear))
                    {
                        // Hours per day is held fixed and the yearly total and "Qim" follow from
                        // it; setting days per year to 0 makes both zero.
                        double hoursInDay = _HoursInDayProperty.getValue();
                        double hoursInYear = daysInYear * hoursInDay;
                        double prob = hoursInYear / _totalHours;

                        _HoursInYearProperty.setValue(hoursInYear);
                        _ProbabilityProperty.setValue(prob);

                        OnPropertyChanged("HoursInYear");
                        OnPropertyChanged("Probability");
                    }
                }
            }
        }

        public string HoursInYear
        {
            get
            {
                return _HoursInYearProperty == null ? string.Empty : _HoursInYearProperty.ToFormattedString();
            }
            set
            {
                // Unlike the other setters, this one parses through the property itself instead of
                // TryStrToDouble, so the property's own parsing rules apply.
                if (_HoursInYearProperty.parse(value))
                {
                    double hoursInYear = _HoursInYearProperty.getValue();
                    double daysInYear = _DaysInYearProperty.getValue();

                    // Same 365-day default as in Probability. Example: 2920 hours per year with no
                    // days set gives 2920 / 365 = 8 hours per day.
                    if (hoursInYear > 0 && daysInYear == 0)
                    {
                        daysInYear = 365;
                        _DaysInYearProperty.setValue(daysInYear);
                        OnPropertyChanged("DaysInYear");
                    }

                    double hoursInDay = 0;
                    if (daysInYear > 0)
                        hoursInDay = hoursInYear / daysInYear;

                    double prob = hoursInYear / _totalHours;

                    _HoursInDayProperty.setValue(hoursInDay);
                    _ProbabilityProperty.setValue(prob);

                    OnPropertyChanged("HoursInDay");
                    OnPropertyChanged("Probability");
                }
            }
        }

        /// <summary>
        /// Enter pushes the box's text through the Probability setter at once, so the dependent
        /// values recalculate and refresh on screen.
        /// </summary>
        private void TbProbability_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Enter)
                return;

            if (sender is TextBox textBox)
            {
                Probability = textBox.Text;
            }
        }

        /// <summary>
        /// Same as above, through the HoursInDay setter.
        /// </summary>
        private void TbHoursInDay_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Enter)
                return;

            if (sender is TextBox textBox)
            {
                HoursInDay = textBox.Text;
            }
        }

        /// <summary>
        /// Same as above, through the DaysInYear setter.
        /// </summary>
        private void TbDaysInYear_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Enter)
                return;

            if (sender is TextBox textBox)
            {
                DaysInYear = textBox.Text;
            }
        }

        /// <summary>
        /// Same as above, through the HoursInYear setter.
        /// </summary>
        private void TbHoursInYear_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Enter)
                return;

            if (sender is TextBox textBox)
            {
                HoursInYear = textBox.Text;
            }
        }
    }
}
