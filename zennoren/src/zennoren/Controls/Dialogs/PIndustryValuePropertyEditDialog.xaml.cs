/*
 * Edits a people group's presence probability together with its days per year, hours per year and
 * hours per day. The four values are kept consistent through hours in year = probability × 8760.
 * The constructor clones the linked double property and the object's three sibling properties, so
 * typing changes only the copies. The string properties bound to the text boxes, also pushed by
 * the Enter-key handlers, recompute the other fields and raise PropertyChanged. The OK handler
 * writes each copy that differs back into the model in one transaction. The control must sit
 * directly in a Window, since its Parent is cast to Window throughout.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Controls;
using telrara.Model;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.People;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zennoren.Controls.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для PIndustryValuePropertyEditDialog.xaml
    /// </summary>
    public partial class PIndustryValuePropertyEditDialog : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Связанный объект. Свойства этого объект будут меняться при изменениие свойств диалогового окна и сохраняться в модели при закрытии диалового окна.
        /// </summary>
        private readonly telrara.Objects.IObject _linkedObject;

        /// <summary>
        /// Редактируемое свойство связанного объекта.
        /// </summary>
        private readonly telrara.Objects.CDoubleProperty _linkedProperty;

        /// <summary>
        /// Суммарное число часов в году
        /// </summary>
        private const double _totalHours = 8760.0;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is read into a local once, so it cannot turn null between the check and
            // the call if a subscriber detaches meanwhile.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #region Properties

        /// <summary>
        /// Копия свойства Probability связанного пользователя(PeopleGroup).
        /// </summary>
        private readonly CDoubleProperty _ProbabilityProperty = null;

        /// <summary>
        /// Копия свойства DaysInYear связанного пользователя(PeopleGroup).
        /// </summary>
        private readonly CDoubleProperty _DaysInYearProperty = null;

        /// <summary>
        /// Копия свойства HoursInYear связанного пользователя(PeopleGroup).
        /// </summary>
        private readonly CDoubleProperty _HoursInYearProperty = null;

        /// <summary>
        /// Копия свойства HoursInDay связанного пользователя(PeopleGroup).
        /// </summary>
        private readonly CDoubleProperty _HoursInDayProperty = null;

        #endregion

        /// <summary>
        /// Если установлено в true, то при выходе из полей, проверки пропускаются.
        /// </summary>
        private bool _skip_close = false;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="linkedObject"></param>
        /// <param name="linkedProperty"></param>
        public PIndustryValuePropertyEditDialog(IObject linkedObject, CDoubleProperty linkedProperty)
        {
            InitializeComponent();
            // The XAML bindings resolve against this control, so they reach the string properties
            // below rather than the model object.
            DataContext = this;
            
            // Stores the configured UI scale under the UIScale resource key, where the markup can
            // look it up.
            Resources["UIScale"] = ConfigBus.UIScale; 

            _linkedObject = linkedObject;
            _linkedProperty = linkedProperty;

            // копии свойств для изменений перед проверкой или отменой
            _ProbabilityProperty = _linkedProperty.Clone() as CDoubleProperty;
            // The linked object is expected to expose DaysInYear, HoursInYear and HoursInDay as
            // double properties; the setters below use these copies without null checks.
            _DaysInYearProperty = _linkedObject.getProperty("DaysInYear").Clone() as CDoubleProperty;
            _HoursInYearProperty = _linkedObject.getProperty("HoursInYear").Clone() as CDoubleProperty;
            _HoursInDayProperty = _linkedObject.getProperty("HoursInDay").Clone() as CDoubleProperty;

            // tooltip по умолчанию в зависимости от категории людей
            int peopleCategory = -1;
            // The category selects the default tooltip. A zone distribution buffer takes it from
            // its people group; anything else takes it from an IPeopleGroup reached through
            // getObjectCast. The value -1 means neither was found.
            var peopleGroup = linkedObject as CPeopleZoneDistributionBuffer;
            if (peopleGroup != null)
                peopleCategory = (int)peopleGroup.PeopleGroup.PeopleCategory;
            else
            {
                var peopleGroupBuffer = linkedObject?.getObjectCast<IPeopleGroup>();
                if (peopleGroupBuffer != null)
                    peopleCategory = (int)peopleGroupBuffer.PeopleCategory;
            }
            // A negative category hides the tooltip panel. Category 1 gets the text for buildings
            // by fire-hazard class, and every other category gets the text about a single worker's
            // presence.
            if (peopleCategory < 0)
                svToolTip.Visibility= System.Windows.Visibility.Collapsed;
            else if (peopleCategory == 1)
                tbToolTip.Text = "Для зданий класса функциональной пожарной опасности Ф1 – 1;\r\n" +
                    "для зданий классов функциональной пожарной опасности Ф2, Ф3, Ф4 и Ф5 – доля времени присутствия людей в соответствии с организационно-распорядительными документами для этих зданий;\r\n" +
                    "для прочих открытых территорий в общественно-деловой или рекреационных зонах определяется на основе времени нахождения в них людей, а при отсутствии сведений следует принимать равной 1.";
            else
                tbToolTip.Text = "Указывается вероятность присутствия конкретного работника (посетителя), а не режим работы предприятия. \n" +
                    "Вероятность присутствия работника на территории объекта обычно не превышает 0,25.";
        }

        /// <summary>
        /// Кнопка OK.
        /// </summary>
        /// <param name="sender">An object.</param>
        /// <param name="e">The e.</param>
        private void bntOK_Click(object sender, RoutedEventArgs e)
        {
            // с мететкой, что проверка после обновления свойства, срабатывают ошибки проверки, поэтому надо пропускать блок закрытия
            if (_skip_close)
                _skip_close = false;
            else
            {
                // родительское окно диалога
                var window = (Window)Parent;
                // Reached only when no setter rejected a value since the last click; marking the
                // event handled stops it from routing further.
                e.Handled = true;

                // Only the Probability box text is parsed here, and only as a gate: if it does not
                // parse, nothing is written and DialogResult is false. The values written come
                // from the copies, not from val.
                if (CCommonFunctions.TryStrToDouble(TbProbability.Text, out double val))
                {
                    // A group object may have no model of its own, so the model of its first child
                    // is used; with no children model stays null.
                    var model = _linkedObject.Model;

                    // получаем модель
                    if (model == null && _linkedObject is CGroupObject obj)
                        if (obj.getObjects().Length > 0)
                            model = obj.getObjects()[0].Model;

                    // заносим изменения в модель
                    var isChanged = false;
                    // The writes are made inside one transaction opened on the model. The clearing
                    // and the messages below run after it has been disposed.
                    using (CStartTransactionModel.Transaction(model))
                    {
                        // для каждого свойства проверяем, есть ли изменения. Если не совпадают, то заносим в модель изменения
                        var items = new System.Collections.Generic.Dictionary<IProperty, CDoubleProperty>
                        {
                            { _linkedProperty, _ProbabilityProperty },
                            { _linkedObject.getProperty("DaysInYear"), _DaysInYearProperty },
                            { _linkedObject.getProperty("HoursInYear"), _HoursInYearProperty },
                            { _linkedObject.getProperty("HoursInDay"), _HoursInDayProperty } };

                        // Each model property is paired with its edited copy. Comparing string
                        // forms means only properties whose text changed are parsed back, so an
                        // untouched dialog writes nothing.
                        foreach (var pr_val in items)
                        {
                            if (pr_val.Key.ToString() != pr_val.Value.ToString())
                            {
                                pr_val.Key.parseWithCheckSetMemento(pr_val.Value.ToString());
                                isChanged = true;
                            }
                        }
                    }
                    // DialogResult mirrors whether anything was written, so pressing OK without
                    // changes reports false, just like cancelling.
                    window.DialogResult = isChanged;
                    // After a change, the people manager under the model's first factory is
                    // cleared, then ModelChanged and CursorChanged are broadcast. With no model
                    // the clearing is skipped, but the messages still go out.
                    if (isChanged)
                    {
                        // удаляем буфер распределения людей
                        if (model != null)
                            model.getFirstObject<IFactory>()?.getDirectChildCast<IPeopleManager>()?.Clear();

                        MessageBus.sendMessage(MessageDefinitions.ModelChanged, this);
                        // актуализируем информацию об объекте, выбранном в результате деревьев
                        // выкидываем выделение, чтобы обновить информацию в таблице свойств
                        MessageBus.sendMessage(MessageDefinitions.CursorChanged, this);
                    }
                }
                else
                    window.DialogResult = false;
                window.Close();
            }
        }

        #region Properties
        /// <summary>
        /// Вероятность присутствия персонала на территории.
        /// </summary>
        public string Probability { get => (_ProbabilityProperty == null) ? string.Empty : _ProbabilityProperty.ToFormattedString(); 
            set
            {
                // Once the host window has a DialogResult it is closing, and bindings that still
                // push text at that point change nothing.
                if (((Window)Parent).DialogResult.HasValue) return;

                if (telrara.Common.CCommonFunctions.TryStrToDouble(value, out double val))
                {
                    // setValue returns false when the copy rejects the value. _skip_close then
                    // makes the next OK click only reset the flag instead of closing, and no other
                    // field is recalculated.
                    _skip_close = !_ProbabilityProperty.setValue(val);
                    if (!_skip_close)
                    {
                        // The value is read back from the copy rather than taken from the parsed
                        // number.
                        val = _ProbabilityProperty.getValue();
                        double days = _DaysInYearProperty.getValue();
                        // Hours in year = probability × 8760, so 0.5 gives 4380. The days count is
                        // kept unless that would need more than 24 hours per day.
                        double hoursInYear = val*_totalHours;
                        double hoursInDay = 0;
                        // With zero days, hours per day stays 0.
                        if (days > 0)
                        {
                            hoursInDay = hoursInYear / days;
                            // For example, 4380 hours over 150 days is 29.2 hours a day. Days then
                            // becomes ceil(4380 / 24) = 183 and hours per day 4380 / 183 ≈ 23.93,
                            // and DaysInYear is announced as well.
                            if (hoursInDay > 24)
                            {
                                days = Math.Ceiling(hoursInYear/24);
                                hoursInDay = hoursInYear / days;
                                _DaysInYearProperty.setValue(days);
                                OnPropertyChanged(nameof(DaysInYear));
                            }
                        }
                        _HoursInYearProperty.setValue(hoursInYear);
                        _HoursInDayProperty.setValue(hoursInDay);

                        // Both derived fields are announced so their text boxes reread the copies.
                        OnPropertyChanged(nameof(HoursInYear));
                        OnPropertyChanged(nameof(HoursInDay));
                    }
                }
            }
        }

        /// <summary>
        /// The getter returns an empty string while the copy is null. The setter keeps days fixed
        /// and derives hours in year and probability.
        /// </summary>
        public string HoursInDay
        {
            get
            {
                return (_HoursInDayProperty == null) ? string.Empty : _HoursInDayProperty.ToFormattedString();
            }
            set
            {
                if (((Window)Parent).DialogResult.HasValue) return;

                if (telrara.Common.CCommonFunctions.TryStrToDouble(value, out double val))
                {
                    _skip_close = !_HoursInDayProperty.setValue(val);
                    if (!_skip_close)
                    {
                        double days = _DaysInYearProperty.getValue();
                        // For example, 8 hours a day over 250 days gives 2000 hours in year and
                        // probability 2000 / 8760 ≈ 0.228.
                        double hoursInYear = val * days;
                        double probability = hoursInYear / _totalHours;

                        _HoursInYearProperty.setValue(hoursInYear);
                        _ProbabilityProperty.setValue(probability);

                        OnPropertyChanged(nameof(HoursInYear));
                        OnPropertyChanged(nameof(Probability));
                    }
                }
            }
        }

        public string DaysInYear
        {
            get
            {
                // Formatted with at most one decimal place and, unlike the other getters, read
                // without a null check on the copy.
                return _DaysInYearProperty.getValue().ToString("0.#");
            }
            set
            {
                if (((Window)Parent).DialogResult.HasValue) return;

                if (telrara.Common.CCommonFunctions.TryStrToDouble(value, out double val))
                {
                    _skip_close = !_DaysInYearProperty.setValue(val);
                    if (!_skip_close)
                    {
                        double hoursInDay = _HoursInDayProperty.getValue();
                        // Hours per day is kept and days changed: 200 days at 8 hours gives 1600
                        // hours and probability 1600 / 8760 ≈ 0.183.
                        double hoursInYear = val * hoursInDay;

                        double probability = hoursInYear / _totalHours;

                        _HoursInYearProperty.setValue(hoursInYear);
                        _ProbabilityProperty.setValue(probability);

                        OnPropertyChanged(nameof(HoursInYear));
                        OnPropertyChanged(nameof(Probability));
                    }
                }
            }
        }

        /// <summary>
        /// Days stay fixed; hours per day and probability follow from the typed hours in year.
        /// </summary>
        public string HoursInYear
        {
            get
            {
                return (_HoursInYearProperty == null) ? string.Empty : _HoursInYearProperty.ToFormattedString();
            }
            set
            {
                if (((Window)Parent).DialogResult.HasValue) return;

                if (telrara.Common.CCommonFunctions.TryStrToDouble(value, out double val))
                {
                    _skip_close = !_HoursInYearProperty.setValue(val);
                    if (!_skip_close)
                    {
                        double days = _DaysInYearProperty.getValue();
                        double hoursInDay = 0;
                        // Hours per day is derived only when days exceed 1 and is otherwise set to
                        // 0. For example, 2000 hours over 250 days gives 8 hours a day and
                        // probability 2000 / 8760 ≈ 0.228.
                        if (days > 1)
                        {
                            hoursInDay = val / days;
                        }

                        double probability = val / _totalHours;

                        _HoursInDayProperty.setValue(hoursInDay);
                        _ProbabilityProperty.setValue(probability);

                        OnPropertyChanged(nameof(HoursInDay));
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
        /// Enter pushes the box text into the matching property at once, so the dependent fields
        /// refresh without leaving the box; the three handlers below follow the same pattern.
        /// </summary>
        private void TbProbability_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            if (sender is TextBox tb)
            {
                this.Probability = tb.Text;
            }
        }
        private void TbHoursInDay_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            if (sender is TextBox tb)
            {
                this.HoursInDay = tb.Text;
            }
        }
        private void TbDaysInYear_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            if (sender is TextBox tb)
            {
                this.DaysInYear = tb.Text;
            }
        }
        private void TbHoursInYear_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            if (sender is TextBox tb)
            {
                this.HoursInYear = tb.Text;
            }
        }
    }
}
