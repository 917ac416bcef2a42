namespace zennoren.Objects
{
    using System;
    using telrara;
    using telrara.Objects;
    using BaseClasses;
    using BaseClasses.Apparates;
    using BaseClasses.Calculation;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using Properties;

    /// <summary>
    /// Вещество.
    /// </summary>
    internal abstract class CSubstance : CObject, ISubstance
    {
        /// <summary>
        /// Инициализировать объект.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            // Hides the generic Name so the property grid shows only the read-only SubstanceName
            // in its place.
            getProperty("Name").IsVisible = false;

            // SubstanceName is read-only in the editor, so it can change only through code such as
            // SetDefaultSubstanceProperties.
            CStringProperty substance_name_prop = new CStringProperty(nameof(SubstanceName), this, nameof(_SubstanceName))
            {
                DisplayName = telrara.Properties.Resources.Name,
                IsReadOnly = true,
                Category = "00_Identification",
                MinWidthEditField = 350
            };
            addProperty(substance_name_prop);

            CStringProperty alias_prop = new CStringProperty(nameof(Alias), this, nameof(_Alias))
            {
                DisplayName = zennoren.Properties.Resources.Alias,
                Category = "00_Identification",
                MinWidthEditField = 350
            };
            addProperty(alias_prop);

            CStringProperty descr_prop = new CStringProperty(nameof(Description), this, nameof(_Description))
            {
                DisplayName = zennoren.Properties.Resources.Description,
                Category = "00_Identification",
                MinWidthEditField = 350,
                AcceptsReturn = true,
                isInReport = true
            };
            addProperty(descr_prop);
        }

        /// <summary>
        /// Получить парента указанного типа.
        /// </summary>
        public override IObject castToParent(IObject obj)
        {
            // Ignores obj and always resolves to the substance manager under the model's first
            // factory. It yields null when there is no model or no factory.
            return _model?.getFirstObject<BaseClasses.IFactory>()?.getDirectChildCast<ISubstanceManager>();
        }

        #region Свойства

        /// <summary>
        /// Имя вещества.
        /// Содержит наиболее общее название объекта отражающее назначение и характерные
        /// свойства. Имя создается по умолчанию на английском языке.
        /// </summary>
        public string SubstanceName { get { return _SubstanceName; } set { setPropertyValue(nameof(SubstanceName), value); } }

        /// <summary>
        /// Определяемое пользователем имя третьего уровня детализации. Применяется, в основном,
        /// для определения своих вещества с использованием официальных имен, принятых в
        /// документации с целью избежать путаницы.
        /// </summary>
        public string Alias { get { return _Alias; } set { setPropertyValue(nameof(Alias), value); } }

        /// <summary>
        /// Подробное описание характерных особенностей.
        /// </summary>
        public string Description { get { return _Description; } set { setPropertyValue(nameof(Description), value); } }

        #endregion //Свойства

        #region Переменные

        /// <summary>
        /// Имя вещества.
        /// Содержит наиболее общее название объекта отражающее назначение и характерные
        /// свойства. Имя создается по умолчанию на английском языке.
        /// </summary>
        protected string _SubstanceName = string.Empty;

        /// <summary>
        /// Определяемое пользователем имя третьего уровня детализации. Применяется, в основном,
        /// для определения своих вещества с использованием официальных имен, принятых в
        /// документации с целью избежать путаницы.
        /// </summary>
        protected string _Alias = string.Empty;

        /// <summary>
        /// Подробное описание характерных особенностей.
        /// </summary>
        protected string _Description = string.Empty;

        #endregion //Переменные

        #region Методы

        /// <summary>
        /// Сбросить глобальный признак использования показателей свойств к пустому состоянию.
        /// ClearUsedPropertiesFlag должен быть вызван перед расчетом показателей свойств.
        /// </summary>
        public void ClearUsedPropertiesFlag()
        {
            // Tag is an int flag: 0 means not used, 1 means used in the calculation. Properties
            // reset to 0 are left out of the report.
            foreach (IProperty prop in getProperties())
                prop.Tag = 0;

            // Name and description are flagged after the reset so they always stay in the report
            // whatever the calculation touches.
            getProperty(nameof(SubstanceName)).Tag = 1;
            getProperty(nameof(Description)).Tag = 1;
        }

        /// <summary>
        /// Отметить показатель свойства как "Используется в расчете" - значит показатель свойства
        /// отображается в отчете.
        /// </summary>
        protected void UseProperty(string propName)
        {
            // getProperty must find propName; an unknown name leads to an access on a null
            // property.
            getProperty(propName).Tag = 1;
        }

        /// <summary>
        /// Создает новый объект, клон текущего экземпляра.
        /// </summary>
        public override object Clone()
        {
            // Cloning a substance always throws. Derived classes have to override Clone if they
            // are to be copied.
            throw new ArgumentException();
        }

        /// <summary>
        /// Действия после установки парента.
        /// </summary>
        public override void afterSetParent()
        { }

        #endregion //Методы
    }
}
