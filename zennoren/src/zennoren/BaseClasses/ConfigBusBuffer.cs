/*
 * Holds an editable copy of the application settings. Field initialisers read each value from
 * ConfigBus when the object is built. initialize registers most fields as named properties, using
 * the ConfigBus keys as names. Save writes the option groups, every registered property and the
 * four fuel-station values back to ConfigBus, then refreshes the autosave timer and sends the
 * selected-colour message. GridStep and UpdateAutoSaveTimer work on ConfigBus directly instead of
 * on a field. The object also lists .obj model files from a library folder, caching each list
 * until UpdateLibrary3DModelsFiles clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using static System.Math;
using System.Runtime.CompilerServices;
using System.Windows.Media;

using telrara;
using telrara.Buses;
using telrara.Common;
using telrara.Data;
using telrara.Helpers;
using telrara.Model;
using telrara.Objects;

using devDept.Eyeshot;

using zennoren.BaseClasses.ConfigBusBuffers; namespace zennoren.BaseClasses
{
    /// <summary>
    /// Changes made through the properties stay in this object's fields, and ConfigBus sees them
    /// only when Save runs. GridStep is the exception: it writes through at once.
    /// </summary>
    public class ConfigBusBuffer : telrara.Objects.CObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Compares with object.Equals, so assigning 5 over 5 returns false and raises nothing.
        /// Assigning 5 over 6 stores the value, raises the event with the caller's member name and
        /// returns true.
        /// </summary>
        public virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (object.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // When nothing is subscribed, no event is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public override void initialize()
        {
            base.initialize();
            // Removing Name and NumericID keeps them out of the getProperties loop in Save, so
            // they are never written to ConfigBus.
            base.removeProperty("Name");
            base.removeProperty("NumericID");
            _name = telrara.Properties.Resources.DefaultValues;
            //----------------------------------------------------
            var prop = new CBoolProperty("IsCheckUpdatesEnabled", this, "_IsCheckUpdatesEnabled");
            // Of the properties added here, only this one and HoursInYear get a DisplayName.
            prop.DisplayName = telrara.Properties.Resources.IsCheckUpdatesEnabled;
            base.addProperty(prop);
            // Each first argument is the ConfigBus key that Save writes under. Each third argument
            // matches the name of a field of this class, which was filled from the same key.
            base.addProperty(new CBoolProperty("IsDisabledIntrumentByEscape", this, "_IsDisabledIntrumentByEscape"));
            base.addProperty(new CBoolProperty("IsHideUnderGroundApparates", this, "_IsHideUnderGroundApparates"));
            //----------------------------------------------------
            base.addProperty(new CIntProperty("RendererType", this, "_RendererType"));
            // ScreenshotPath reads and writes this folder through the property system, not through
            // the field.
            base.addProperty(new CStringListProperty("ScreenshotFolder", this, "_ScreenshotFolder"));
            // The ScreenshotSize setter clamps to the range 1 to 10000, so 0 becomes 1 and 20000
            // becomes 10000; the field initialiser applies the same clamp.
            base.addProperty(new CIntProperty("ScreenshotSize", this, "_ScreenshotSize"));
            base.addProperty(new CBoolProperty("OpenFolderAfterCreateScreenshot", this, "_OpenFolderAfterCreateScreenshot"));
            //----------------------------------------------------
            base.addProperty(new CBoolProperty("IsAutoSaveEveryEnabled", this, "_IsAutoSaveEveryEnabled"));
            // Save writes these two keys before UpdateAutoSaveTimer reads them back from
            // ConfigBus, so a new interval takes effect in the same call.
            base.addProperty(new CIntProperty("AutoSaveEveryIntervalMinutes", this, "_AutoSaveEveryIntervalMinutes"));
            //----------------------------------------------------
            base.addProperty(new CProperty<CObjectColorList>("ObjectColors", this, "_ObjectColors"));
            // Цвет выделенного объекта
            base.addProperty(new CColorProperty("SelectedObjectColor", this, "_SelectedObjectColorInt"));
            // Цвет линий ребер редактируемого контура
            base.addProperty(new CColorProperty("EditVertexWireframeColor", this, "EditVertexWireframeColorInt"));
            //----------------------------------------------------
            base.addProperty(new CProperty<LegendRangesList>("FireLegendRanges", this, "FireLegendRanges"));
            // The legend ranges and the smooth flags bind to public fields whose names have no
            // leading underscore.
            base.addProperty(new CProperty<LegendRangesList>("ExplosionLegendRanges", this, "ExplosionLegendRanges"));
            base.addProperty(new CProperty<LegendRangesList>("FlashLegendRanges", this, "FlashLegendRanges"));
            base.addProperty(new CProperty<LegendRangesList>("DangerLegendRanges", this, "DangerLegendRanges"));
            base.addProperty(new CProperty<LegendRangesList>("PotentialRiskLegendRanges", this, "PotentialRiskLegendRanges"));
            base.addProperty(new CProperty<LegendRangesList>("PersonalRiskLegendRanges", this, "PersonalRiskLegendRanges"));
            // cглаживать
            base.addProperty(new CBoolProperty("IsFireLegendSmooth", this, "IsFireLegendSmooth"));
            base.addProperty(new CBoolProperty("IsExplosionLegendSmooth", this, "IsExplosionLegendSmooth"));
            base.addProperty(new CBoolProperty("IsFlashLegendSmooth", this, "IsFlashLegendSmooth"));
            base.addProperty(new CBoolProperty("IsDangerLegendSmooth", this, "IsDangerLegendSmooth"));
            base.addProperty(new CBoolProperty("IsPotentialRiskLegendSmooth", this, "IsPotentialRiskLegendSmooth"));
            base.addProperty(new CBoolProperty("IsPersonalRiskLegendSmooth", this, "IsPersonalRiskLegendSmooth"));
            //========================================================================
            var propDoubleQim = new CDoubleProperty("Qim", this, "_Qim");
            // "0.#####" shows up to five decimals, so 0.22557 appears in full and 0.5 as "0.5".
            // The range is set to 0 through 1.
            propDoubleQim.Format = "0.#####";
            propDoubleQim.MinValue = 0;
            propDoubleQim.MaxValue = 1;
            base.addProperty(propDoubleQim);
            //
            var propDoubleHoursInDay = new CDoubleProperty("HoursInDay", this, "_HoursInDay");
            // Shows at most one decimal, within 0 to 24 hours.
            propDoubleHoursInDay.Format = "0.#";
            propDoubleHoursInDay.MinValue = 0;
            propDoubleHoursInDay.MaxValue = 24;
            base.addProperty(propDoubleHoursInDay);
            //
            var propDoubleDaysInYear = new CDoubleProperty("DaysInYear", this, "_DaysInYear");
            // Shows at most one decimal, within 0 to 365 days.
            propDoubleDaysInYear.Format = "0.#";
            propDoubleDaysInYear.MinValue = 0;
            propDoubleDaysInYear.MaxValue = 365;
            base.addProperty(propDoubleDaysInYear);
            //
            var propDoubleQ = new CDoubleProperty("HoursInYear", this, "_HoursInYear");
            propDoubleQ.DisplayName = "Вероятность присутствия людей";
            // Unlike the other properties, this one names a custom editor type by string.
            propDoubleQ.EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.HoursInYearPropertyEditor";
            propDoubleQ.Format = "0.#";
            propDoubleQ.MinValue = 0;
            // The upper limit is 365 × 24 = 8760. The default of 1976 equals the DaysInYear
            // default of 247 times the HoursInDay default of 8.
            propDoubleQ.MaxValue = 365 * 24;
            base.addProperty(propDoubleQ);
            //========================================================================
            // модели резервуаров
            base.addProperty(new CStringProperty("CCisternLiquid_3DModel", this, "_CCisternLiquid_3DModel_file"));
            // The model file settings default to the NoValue resource text, and Save turns that
            // placeholder into an empty string before writing.
            base.addProperty(new CStringProperty("CTankFixedCoverLiquid_3DModel", this, "_CTankFixedCoverLiquid_3DModel_file"));
            base.addProperty(new CStringProperty("CTankFloatCoverLiquid_3DModel", this, "_CTankFloatCoverLiquid_3DModel_file"));

            base.addProperty(new CStringProperty("CLiquidStation_3DModel", this, "_CLiquidStation_3DModel_file"));

            base.addProperty(new CStringProperty("CCisternGas_3DModel", this, "_CCisternGas_3DModel_file"));
            base.addProperty(new CStringProperty("CTankSphericalGas_3DModel", this, "_CTankSphericalGas_3DModel_file"));
            base.addProperty(new CStringProperty("CTankFixedCoverGas_3DModel", this, "_CTankFixedCoverGas_3DModel_file"));

            base.addProperty(new CStringProperty("CGasStation_3DModel", this, "_CGasStation_3DModel_file"));

            // The fuel-station section is kept in a separate object that isn't added with
            // addProperty. FuelStationSectionDefaultValues exposes it, and Save writes its four
            // values under their own keys.
            fuelStationSection = new CFuelStationSection_FakeObject();
            // Initialised here so its values exist before Save reads them.
            fuelStationSection.initialize();

            //========================================================================
            base.addProperty(new CBoolProperty("IsParallelTasksCalculation", this, "_IsParallelTasksCalculation"));

            //
            UpdateAutoSaveTimer();
        }

        // модели резервуаров
        public string CCisternLiquid_3DModel { get => _CCisternLiquid_3DModel_file; set => setPropertyValue("CCisternLiquid_3DModel", value); }
        /// <summary>
        /// Getters read the backing field directly. Setters go through setPropertyValue with the
        /// registered name, so every change passes through the property added in initialize.
        /// </summary>
        public string CTankFixedCoverLiquid_3DModel { get => _CTankFixedCoverLiquid_3DModel_file; set => setPropertyValue("CTankFixedCoverLiquid_3DModel", value); }
        public string CTankFloatCoverLiquid_3DModel { get => _CTankFloatCoverLiquid_3DModel_file; set => setPropertyValue("CTankFloatCoverLiquid_3DModel", value); }
        public string CLiquidStation_3DModel { get => _CLiquidStation_3DModel_file; set => setPropertyValue("CLiquidStation_3DModel", value); }
        public string CCisternGas_3DModel { get => _CCisternGas_3DModel_file; set => setPropertyValue("CCisternGas_3DModel", value); }
        public string CTankSphericalGas_3DModel { get => _CTankSphericalGas_3DModel_file; set => setPropertyValue("CTankSphericalGas_3DModel", value); }
        public string CTankFixedCoverGas_3DModel { get => _CTankFixedCoverGas_3DModel_file; set => setPropertyValue("CTankFixedCoverGas_3DModel", value); }
        public string CGasStation_3DModel { get => _CGasStation_3DModel_file; set => setPropertyValue("CGasStation_3DModel", value); }

        /// <summary>
        /// Взять актуальные модели с библиотеки
        /// </summary>
        public void UpdateLibrary3DModelsFiles()
        {
            // Clearing the three caches makes the next read of each list scan the library folder
            // again.
            _LibraryHorizontal3DModels = null;
            _LibraryVertical3DModels = null;
            _LibraryOther3DModels = null;
        }

        /// <summary>
        /// Горизонтальные модели аппаратов из библиотеки
        /// </summary>
        public List<string> LibraryHorizontal3DModels
        {
            get
            {
                // Built on first read and reused until UpdateLibrary3DModelsFiles runs. Only .obj
                // files in Apparates for which Utils.GetCylinderType returns 0 are included.
                if (_LibraryHorizontal3DModels == null)
                    _LibraryHorizontal3DModels = LoadLibrary3DModels("Apparates", file => Utils.GetCylinderType(file.FullName) == 0);
                return _LibraryHorizontal3DModels;
            }
        }
        /// <summary>
        /// Вертикальные модели аппаратов из библиотеки
        /// </summary>
        public List<string> LibraryVertical3DModels
        {
            get
            {
                // Uses the same folder but takes files of cylinder type 1. A file with any other
                // result appears in neither list.
                if (_LibraryVertical3DModels == null)
                    _LibraryVertical3DModels = LoadLibrary3DModels("Apparates", file => Utils.GetCylinderType(file.FullName) == 1);
                return _LibraryVertical3DModels;
            }
        }
        /// <summary>
        /// Прочие модели из библиотеки
        /// </summary>
        public List<string> LibraryOther3DModels
        {
            get
            {
                // Every .obj file in the Other subfolder is accepted.
                if (_LibraryOther3DModels == null)
                    _LibraryOther3DModels = LoadLibrary3DModels("Other", file => true);
                return _LibraryOther3DModels;
            }
        }
        private static List<string> LoadLibrary3DModels(string subFolder, Predicate<FileInfo> filter)
        {
            // NoValue comes first, so even without a folder or files the list offers one choice,
            // and it matches the default of the model file settings.
            var models = new List<string> { telrara.Properties.Resources.NoValue };
            // The ConfigBus setting takes priority, and ParameterBus supplies the folder when
            // ConfigBus has none.
            string libraryFolder = ConfigBus.getParameter<string>("Library3DModelsFolder", ParameterBus.getParameter<string>("Library3DModelsFolder"));
            string folder = Path.Combine(libraryFolder, subFolder);
            // A missing subfolder leaves only the NoValue entry.
            if (Directory.Exists(folder))
            {
                // Only the top level is searched, and only bare file names such as "tank.obj" are
                // kept, without the folder.
                foreach (FileInfo file in new DirectoryInfo(folder).GetFiles("*.obj", SearchOption.TopDirectoryOnly))
                {
                    if (filter(file))
                        models.Add(file.Name);
                }
            }
            return models;
        }

        /// <summary>
        /// Сохранить параметры
        /// </summary>
        public void Save()
        {
            // The three option groups save themselves before this object's own properties are
            // written.
            Common.Save();
            Report.Save();
            StoredInProject.Save();

            foreach (IProperty property in getProperties())
            {
                // Model file settings that still hold the NoValue placeholder are set to an empty
                // string, so the placeholder text isn't written as a file name.
                if (property.Name.Contains("_3DModel")
                    && property is CStringProperty stringProperty
                    && stringProperty.getValue() == telrara.Properties.Resources.NoValue)
                {
                    stringProperty.setValue("");
                }
            }
            // Each setParameter call rewrites the settings file, so this loop writes the file once
            // per registered property.
            foreach (IProperty property in getProperties())
                ConfigBus.setParameter(property.Name, property.getValueAsObject());

            // These values aren't registered properties, so they are written under explicit keys.
            ConfigBus.setParameter("Qim_FuelStationSection", Qim_FuelStationSection);
            ConfigBus.setParameter("HoursInDay_FuelStationSection", HoursInDay_FuelStationSection);
            ConfigBus.setParameter("DaysInYear_FuelStationSection", DaysInYear_FuelStationSection);
            ConfigBus.setParameter("HoursInYear_FuelStationSection", HoursInYear_FuelStationSection);

            var model = ParameterBus.getParameter<IModel>("Model");
            // Runs after the writes above because UpdateAutoSaveTimer reads the autosave values
            // from ConfigBus, not from the fields.
            if (model != null)
                UpdateAutoSaveTimer();

            // Sent on every Save, whether or not the selected colour changed.
            MessageBus.sendMessage((int)zennoren.Info.ZennoRenQueryCode.UPDATE_SELECTED_COLOR_OBJECT, null);
        }

        private void UpdateAutoSaveTimer()
        {
            var model = ParameterBus.getParameter<IModel>("Model");
            // initialize also calls this method, and without a Model in ParameterBus nothing
            // happens.
            if (model == null)
                return;

            // When no file exists under the project name, including an empty name, canWrite stays
            // true.
            string projectFileName = ParameterBus.getParameter<string>("ProjectFileName", string.Empty);
            bool canWrite = true;
            if (File.Exists(projectFileName))
                canWrite = Utils.HasFolderWritePermission(new FileInfo(projectFileName).DirectoryName);

            // Passes 0 when the project folder can't be written or autosave is off. Otherwise it
            // passes the stored interval, 10 by default; for example, enabled with 15 gives
            // SetTimeAutoSaveProject(15).
            if (!canWrite || !ConfigBus.getParameter<bool>("IsAutoSaveEveryEnabled", true))
                model.SetTimeAutoSaveProject(0);
            else
                model.SetTimeAutoSaveProject(ConfigBus.getParameter<int>("AutoSaveEveryIntervalMinutes", 10));
        }

        /// <summary>
        /// Field initialisers run when the object is built, so ConfigBus.load must have run first
        /// for stored values to be seen. Otherwise every field takes its default.
        /// </summary>
        private string _CCisternLiquid_3DModel_file = ConfigBus.getParameter<string>("CCisternLiquid_3DModel", telrara.Properties.Resources.NoValue);
        private string _CTankFixedCoverLiquid_3DModel_file = ConfigBus.getParameter<string>("CTankFixedCoverLiquid_3DModel", telrara.Properties.Resources.NoValue);
        private string _CTankFloatCoverLiquid_3DModel_file = ConfigBus.getParameter<string>("CTankFloatCoverLiquid_3DModel", telrara.Properties.Resources.NoValue);
        private string _CLiquidStation_3DModel_file = ConfigBus.getParameter<string>("CLiquidStation_3DModel", telrara.Properties.Resources.NoValue);
        private string _CCisternGas_3DModel_file = ConfigBus.getParameter<string>("CCisternGas_3DModel", telrara.Properties.Resources.NoValue);
        private string _CTankSphericalGas_3DModel_file = ConfigBus.getParameter<string>("CTankSphericalGas_3DModel", telrara.Properties.Resources.NoValue);
        private string _CTankFixedCoverGas_3DModel_file = ConfigBus.getParameter<string>("CTankFixedCoverGas_3DModel", telrara.Properties.Resources.NoValue);
        private string _CGasStation_3DModel_file = ConfigBus.getParameter<string>("CGasStation_3DModel", telrara.Properties.Resources.NoValue);
        /// <summary>
        /// Null means the list hasn't been scanned yet; the list properties fill these fields on
        /// first read.
        /// </summary>
        private List<string> _LibraryHorizontal3DModels = null;
        private List<string> _LibraryVertical3DModels = null;
        private List<string> _LibraryOther3DModels = null;

        public bool isCanClose = true;

        #region Обшие
        // true по умолчанию, Управляет проверкой обновлений при старте приложения
        protected bool _IsCheckUpdatesEnabled = ConfigBus.getParameter<bool>("IsCheckUpdatesEnabled", true);
        /// <summary>
        /// Plain get and set with no change notification. The value reaches ConfigBus only through
        /// the registered property when Save runs.
        /// </summary>
        public bool IsCheckUpdatesEnabled { get { return _IsCheckUpdatesEnabled; } set { _IsCheckUpdatesEnabled = value; } }

        /// <summary>
        /// Option: Отменять действия по клавише Esc
        /// False by default
        /// </summary>
        protected bool _IsDisabledIntrumentByEscape = ConfigBus.getParameter<bool>("IsDisabledIntrumentByEscape", false);
        public bool IsDisabledIntrumentByEscape { get { return _IsDisabledIntrumentByEscape; } set { _IsDisabledIntrumentByEscape = value; } }

        protected bool _IsHideUnderGroundApparates = ConfigBus.getParameter<bool>("IsHideUnderGroundApparates", false);
        public bool IsHideUnderGroundApparates { get { return _IsHideUnderGroundApparates; } set { _IsHideUnderGroundApparates = value; } }
        #endregion
        #region Автосохранение
        /// <summary>
        /// Option: Автоматически сохранять проект по Таймеру
        /// True by default
        /// </summary>
        protected bool _IsAutoSaveEveryEnabled = ConfigBus.getParameter<bool>("IsAutoSaveEveryEnabled", true);
        public bool IsAutoSaveEveryEnabled { get { return _IsAutoSaveEveryEnabled; } set { _IsAutoSaveEveryEnabled = value; } }
        /// <summary>
        /// Option: Интервал времени в минутах для автоматического сохранения проекта по таймеру
        /// 10 by default
        /// </summary>
        protected int _AutoSaveEveryIntervalMinutes = ConfigBus.getParameter<int>("AutoSaveEveryIntervalMinutes", 10);
        public int AutoSaveEveryIntervalMinutes { get { return _AutoSaveEveryIntervalMinutes; } set { _AutoSaveEveryIntervalMinutes = value; } }
        #endregion
        #region Отрисовка
        /// <summary>
        /// Тип Вывода
        /// </summary>
        public rendererType[] RendererTypes { get; } = { rendererType.OpenGL, rendererType.Direct3D, rendererType.Native };
        /// <summary>
        /// Kept as an int to match the CIntProperty registered under RendererType. The default is
        /// the enum value of OpenGL.
        /// </summary>
        private int _RendererType = ConfigBus.getParameter<int>("RendererType", (int)rendererType.OpenGL);
        /// <summary>
        /// Casts between the enum and the stored int, so an int with no matching member still comes
        /// back as a rendererType value.
        /// </summary>
        public rendererType RendererType { get { return (rendererType)_RendererType; } set { _RendererType = (int)value; } }
        #endregion
        #region Хранится в проекте
        /// <summary>
        /// Параметры Помещения
        /// </summary>
        public OptionsGroupStoredInProject StoredInProject { get; } = new OptionsGroupStoredInProject();
        /// <summary>
        /// Усредненные по помещению показатели качества организации пром. вентиляции, применительно к расчетам ОВПФ производств, обращающих СУГ
        /// </summary>
        protected double _Qim = ConfigBus.getParameter<double>("Qim", 0.22557d);
        /// <summary>
        /// Среднее время присутствия работников в помещении с обращением пожаровзрывоопасных газов (в сутки)
        /// </summary>
        protected double _HoursInDay = ConfigBus.getParameter<double>("HoursInDay", 8.0d);
        /// <summary>
        /// Суммарное время присутствия определяется для каждого сезона и всего года из расчета продолжительности года
        /// </summary>
        protected double _DaysInYear = ConfigBus.getParameter<double>("DaysInYear", 247.0d);
        /// <summary>
        /// Суммарное время присутствия определяется для каждого сезона и всего года из расчета продолжительности сезона
        /// </summary>
        protected double _HoursInYear = ConfigBus.getParameter<double>("HoursInYear", 1976.0d);
        #endregion

        /// <summary>
        /// Параметры при расчете плана мероприятий
        /// </summary>
        protected bool _IsParallelTasksCalculation = ConfigBus.getParameter<bool>("IsParallelTasksCalculation", true);

        /// <summary>
        /// Параметры
        /// </summary>
        public CommonOptions Common { get; } = new CommonOptions();
        /// <summary>
        /// Параметры отчетов
        /// </summary>
        public ReportOptions Report { get; } = new ReportOptions();

        #region Скриншот
        /// <summary>
        /// путь к папке со скриншотами
        /// </summary>
        /// <remarks>без слеша на конце</remarks>
        private string _ScreenshotFolder = ConfigBus.getParameter<string>("ScreenshotFolder", string.Empty);
        /// <summary>
        /// Максимальный размер скриншота
        /// default: 2048
        /// </summary>
        private int _ScreenshotSize = Max(1, Min(ConfigBus.getParameter<int>("ScreenshotSize", 2048), 10000));
        /// <summary>
        /// Открывать ли папку со скриншотами
        /// default: false
        /// </summary>
        private bool _OpenFolderAfterCreateScreenshot = ConfigBus.getParameter<bool>("OpenFolderAfterCreateScreenshot", false);
        #endregion
        #region Цвета объектов

        /// <summary>
        /// Список цветов объектов по умолчанию (меняются при смене темы?)
        /// </summary>
        private CObjectColorList _ObjectColors = new CObjectColorList(ConfigBus.getParameter("ObjectColors", new CObjectColorList()));

        /// <summary>
        /// Цвет выделенного объекта
        /// </summary>
        private int _SelectedObjectColorInt = ConfigBus.getParameter("SelectedObjectColor", System.Drawing.Color.Lime.ToArgb());
        /// <summary>
        /// The brush is built once from the stored colour. Later changes to SelectedObjectColor do
        /// not update it unless its Color is set too, as in ResetSelectedObjectColorToDefaultValue.
        /// A SolidColorBrush made on first read (the settings dialog), so the buffer loads without WPF.
        /// </summary>
        private object _SelectedObjectColorBrush;
        /// <summary>
        /// Цвет линий ребер редактируемого контура
        /// </summary>
        public int EditVertexWireframeColorInt = ConfigBus.getParameter("EditVertexWireframeColor", System.Drawing.Color.Orange.ToArgb());
        #endregion

        #region Legends settings
        /// <summary>
        /// When the key is absent, the list comes from LegendDefaultSettings. initialize binds
        /// these public fields by name, and Save writes them.
        /// </summary>
        public LegendRangesList FireLegendRanges = ConfigBus.getParameter<LegendRangesList>("FireLegendRanges", LegendDefaultSettings.FireLegendRanges);
        public LegendRangesList ExplosionLegendRanges = ConfigBus.getParameter<LegendRangesList>("ExplosionLegendRanges", LegendDefaultSettings.ExplosionLegendRanges);
        public LegendRangesList FlashLegendRanges = ConfigBus.getParameter<LegendRangesList>("FlashLegendRanges", LegendDefaultSettings.FlashLegendRanges);
        public LegendRangesList DangerLegendRanges = ConfigBus.getParameter<LegendRangesList>("DangerLegendRanges", LegendDefaultSettings.DangerLegendRanges);
        public LegendRangesList PotentialRiskLegendRanges = ConfigBus.getParameter<LegendRangesList>("PotentialRiskLegendRanges", LegendDefaultSettings.PotentialRiskLegendRanges);
        public LegendRangesList PersonalRiskLegendRanges = ConfigBus.getParameter<LegendRangesList>("PersonalRiskLegendRanges", LegendDefaultSettings.PersonalRiskLegendRanges);

        /// <summary>
        /// When the key is absent, the smooth flags default to the LegendDefaultSettings values.
        /// </summary>
        public bool IsFireLegendSmooth = ConfigBus.getParameter<bool>("IsFireLegendSmooth", LegendDefaultSettings.IsFireLegendSmooth);
        public bool IsExplosionLegendSmooth = ConfigBus.getParameter<bool>("IsExplosionLegendSmooth", LegendDefaultSettings.IsExplosionLegendSmooth);
        public bool IsFlashLegendSmooth = ConfigBus.getParameter<bool>("IsFlashLegendSmooth", LegendDefaultSettings.IsFlashLegendSmooth);
        public bool IsDangerLegendSmooth = ConfigBus.getParameter<bool>("IsDangerLegendSmooth", LegendDefaultSettings.IsDangerLegendSmooth);
        public bool IsPotentialRiskLegendSmooth = ConfigBus.getParameter<bool>("IsPotentialRiskLegendSmooth", LegendDefaultSettings.IsPotentialRiskLegendSmooth);
        public bool IsPersonalRiskLegendSmooth = ConfigBus.getParameter<bool>("IsPersonalRiskLegendSmooth", LegendDefaultSettings.IsPersonalRiskLegendSmooth);
        #endregion

        /// <summary>
        /// параметры сечения автозаправочной станции
        /// для передачи в свойства в окне "Опции"
        /// </summary>
        private CFuelStationSection_FakeObject fuelStationSection;

        /// <summary>
        /// Параметры сечения автозаправочной станции
        /// </summary>
        public IObject FuelStationSectionDefaultValues { get => fuelStationSection; }

        /// <summary>
        /// Усредненные по автозаправочной станции показатели качества организации пром. вентиляции, применительно к расчетам ОВПФ производств, обращающих нефепродукты
        /// </summary>
        private double Qim_FuelStationSection { get => fuelStationSection.Qim; }
        /// <summary>
        /// Суточное время присутствия работников на предупредительной автозаправочной станции в сутки
        /// </summary>
        private double HoursInDay_FuelStationSection { get => fuelStationSection.HoursInDay; }
        /// <summary>
        /// Суточное время присутствия работников на предупредительной автозаправочной станции в день
        /// </summary>
        private double DaysInYear_FuelStationSection { get => fuelStationSection.DaysInYear; }
        /// <summary>
        /// Суточное время присутствия работников на предупредительной автозаправочной станции в год
        /// </summary>
        private double HoursInYear_FuelStationSection { get => fuelStationSection.HoursInYear; }

        /// <summary>
        /// Параметры при расчете плана мероприятий
        /// </summary>
        public bool IsParallelTasksCalculation { get => _IsParallelTasksCalculation; set { if (value) _IsParallelTasksCalculation = value; } }
        /// <summary>
        /// Параметры при расчете плана мероприятий
        /// </summary>
        public bool IsSingleTaskCalculation { get { return !_IsParallelTasksCalculation; } set { if (value) _IsParallelTasksCalculation = !value; } }

        /// <summary>
        /// Шаг сетки при расчетах
        /// default: 5 m
        /// </summary>
        public string GridStep
        {
            get
            {
                // GridStep has no field and reads ConfigBus on every get. The value is clamped to
                // 0.001 through 10000 before formatting, so a stored 0 shows as 0.001 and 20000 as
                // 10000.
                var value = ConfigBus.getParameter<double>("GridStep", 5.0d);
                value = Min(Max(value, 0.001d), 10000.0d);
                return CCommonFunctions.ToDoubleString(value, "");
            }
            set
            {
                // Text that doesn't parse becomes 5.0, and the same clamp then applies; for
                // example, "abc" stores 5 and a parsed -3 stores 0.001.
                if (!CCommonFunctions.TryStrToDouble(value, out double dValue))
                    dValue = 5.0d;
                dValue = Min(Max(dValue, 0.001d), 10000.0d);

                // Writes straight to ConfigBus, which rewrites the settings file at once, and then
                // sends the grid-change message.
                ConfigBus.setParameter("GridStep", dValue);
                MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_GRID_CHANGE, null);
            }
        }

        /// <summary>
        /// путь к папке со скриншотами
        /// </summary>
        /// <remarks>без слеша на конце</remarks>
        public string ScreenshotPath { get => getPropertyValue<string>("ScreenshotFolder"); set => setPropertyValue("ScreenshotFolder", value); }
        /// <summary>
        /// Максимальный размер скриншота
        /// default: 2048
        /// </summary>
        public int ScreenshotSize { get => _ScreenshotSize; set => setPropertyValue("ScreenshotSize", Max(1, Min(value, 10000))); }
        /// <summary>
        /// Открывать ли папку со скриншотами
        /// default: false
        /// </summary>
        public bool OpenFolderAfterCreateScreenshot { get => _OpenFolderAfterCreateScreenshot; set => setPropertyValue("OpenFolderAfterCreateScreenshot", value); }

        /// <summary>
        /// Список цветов объектов по умолчанию (меняются при смене темы?)
        /// </summary>
        public IEnumerable<ColorInfo> ObjectColors
        {
            get
            {
                // Returns the list object itself, not a copy.
                return _ObjectColors;
            }
            set
            {
                // The setter replaces the contents of the same list object instead of swapping the
                // reference, so every holder of the list sees the new colours.
                _ObjectColors.Clear();
                _ObjectColors.AddRange(value);
            }
        }
        /// <summary>
        /// Adds a default colour for each object type missing from the list and overwrites the
        /// colour of each type already present, matching on ColorName. Entries that have no default
        /// are left as they are.
        /// </summary>
        internal void ResetObjectColorsToDefaultValues()
        {
            // A null list is replaced by an empty one, which is stored in ConfigBus before the
            // defaults are filled in.
            if (_ObjectColors == null)
            {
                _ObjectColors = new CObjectColorList();
                ConfigBus.setParameter("ObjectColors", _ObjectColors);
            }
            foreach (KeyValuePair<string, int> kvp in GetDefaultObjectColors())
            {
                var objColor = _ObjectColors.Find(
                    o =>
                    {
                        return o.ColorName == kvp.Key;
                    });
                // Each ARGB int is turned into a WPF colour with ColorHelper.ToColorWMC.
                var color = ColorHelper.ToColorWMC(kvp.Value);
                if (objColor == null)
                    _ObjectColors.Add(new ColorInfo(kvp.Key, color));
                else
                {
                    // An existing entry is updated in place and keeps its position in the list.
                    objColor.Color = color;

                }

            }
        }
        /// <summary>
        /// Цвет выделенного объекта
        /// </summary>
        public SolidColorBrush SelectedObjectColorBrush { get { return (SolidColorBrush)(_SelectedObjectColorBrush ?? (_SelectedObjectColorBrush = new SolidColorBrush() { Color = ColorHelper.ToColorWMC(_SelectedObjectColorInt) })); } }
        /// <summary>
        /// Unlike SelectedObjectColorBrush, a new brush is built on every read from the current
        /// int, so it always follows EditVertexWireframeColorInt.
        /// </summary>
        public SolidColorBrush EditVertexWireframeColorBrush { get { return new SolidColorBrush() { Color = ColorHelper.ToColorWMC(EditVertexWireframeColorInt) }; } }
        /// <summary>
        /// Builds a new list on each call, so callers may change it freely. Most keys ending in Gas
        /// map to Moccasin and most ending in Liquid map to LightSteelBlue.
        /// </summary>
        public static List<KeyValuePair<string, int>> GetDefaultObjectColors()
        {
            List<KeyValuePair<string, int>> listDefaultObjectColors = new List<KeyValuePair<string, int>>()
            {
                //  Цвет СУГ объектов по умолчанию (меняются при смене темы)
                #region Цвет СУГ объектов по умолчанию
                new KeyValuePair<string, int>("CFlexibleConnectionGas", System.Drawing.Color.Moccasin.ToArgb()),
                new KeyValuePair<string, int>("CFlexibleConnectionLiquid", System.Drawing.Color.AliceBlue.ToArgb()),

                new KeyValuePair<string, int>("CTankFixedCoverGas", System.Drawing.Color.Moccasin.ToArgb()),
                new KeyValuePair<string, int>("CTankFixedCoverLiquid", System.Drawing.Color.LightSteelBlue.ToArgb()),
                new KeyValuePair<string, int>("CTankFloatCoverLiquid", System.Drawing.Color.LightSteelBlue.ToArgb()),
                new KeyValuePair<string, int>("CTankSphericalGas", System.Drawing.Color.Moccasin.ToArgb()),

                new KeyValuePair<string, int>("CCisternGas", System.Drawing.Color.Moccasin.ToArgb()),
                new KeyValuePair<string, int>("CCisternLiquid", System.Drawing.Color.LightSteelBlue.ToArgb()),

                new KeyValuePair<string, int>("CPumperLiquid", System.Drawing.Color.LightSteelBlue.ToArgb()),
                new KeyValuePair<string, int>("CPumperGas", System.Drawing.Color.Moccasin.ToArgb()),
                new KeyValuePair<string, int>("COutdoorInstallationSolid", System.Drawing.Color.Olive.ToArgb()),

                new KeyValuePair<string, int>("CGasStation", System.Drawing.Color.Thistle.ToArgb()),
                new KeyValuePair<string, int>("CLiquidStation", System.Drawing.Color.Thistle.ToArgb()),

                new KeyValuePair<string, int>("CPipelineGas", System.Drawing.Color.Moccasin.ToArgb()),
                new KeyValuePair<string, int>("CPipelineLiquid", System.Drawing.Color.LightSteelBlue.ToArgb()),

                new KeyValuePair<string, int>("CMagistralGas", System.Drawing.Color.Moccasin.ToArgb()),
                new KeyValuePair<string, int>("CMagistralLiquid", System.Drawing.Color.LightSteelBlue.ToArgb()),

                new KeyValuePair<string, int>("CShield", System.Drawing.Color.Coral.ToArgb()),

                new KeyValuePair<string, int>("CCivilianBuilding", System.Drawing.Color.LightSeaGreen.ToArgb()),
                new KeyValuePair<string, int>("CCivilianSubZone", System.Drawing.Color.LightSeaGreen.ToArgb()),

                new KeyValuePair<string, int>("CBoundary", System.Drawing.Color.DarkGoldenrod.ToArgb()),
                new KeyValuePair<string, int>("CFactoryZone", System.Drawing.Color.DarkGray.ToArgb()),
                new KeyValuePair<string, int>("CIndustrialBuilding", System.Drawing.Color.Moccasin.ToArgb()),
                new KeyValuePair<string, int>("CSubZone", System.Drawing.Color.DarkGray.ToArgb()),
                new KeyValuePair<string, int>("CRoad", System.Drawing.Color.DarkGray.ToArgb()),

                new KeyValuePair<string, int>("CPointResult", System.Drawing.Color.Violet.ToArgb()),
                new KeyValuePair<string, int>("CPolylineResult", System.Drawing.Color.Violet.ToArgb()),
                #endregion
            };

            return listDefaultObjectColors;
        }
        internal void ResetSelectedObjectColorToDefaultValue()
        {
            // Goes through setPropertyValue so the registered SelectedObjectColor property
            // receives Lime as an ARGB int.
            setPropertyValue("SelectedObjectColor", System.Drawing.Color.Lime.ToArgb());
            // Reading SelectedObjectColorBrush here first builds the brush if it hasn't been read
            // yet.
            SelectedObjectColorBrush.Color = ColorHelper.ToColorWMC(System.Drawing.Color.Lime.ToArgb());
        }

    }
}
