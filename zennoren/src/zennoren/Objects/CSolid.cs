/*
 * Models a solid burnable substance whose average flame radiation intensity Ef comes from one of
 * two methods: a fixed value of 40 or a value the user enters. initialize limits the CalcEfMethod
 * choices to the solid and manual methods, selects the solid method, and then refreshes property
 * conditions. SetDefaultSubstanceProperties fills the name, H, psi and Ef with preset values.
 * GetEf reads the chosen method and returns either the fixed value or the stored _Ef.
 */
namespace zennoren.Objects
{
    using System;
    using telrara;
    using telrara.Objects;
    using telrara.Properties;
    using LaTeX;
    using System.Text;

    /// <summary>
    /// Твёрдое горючее вещество.
    /// </summary>
    internal class CSolid : CBurnableSubstance, ISolid
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public CSolid() { }

        public override string getDefaultName()
        {
            return "CSolid";
        }
        public override bool isCreatable() { return true; }

        /// <summary>
        /// SetDefaultSubstanceProperties writes this into both _name and _SubstanceName.
        /// </summary>
        public const string DefaultSolidName = "Хвойные древесные стройматериалы, штабель";

        /// <summary>
        /// Получить ссылку на иконку.
        /// </summary>
        public string ImageName { get { return "Solid.png"; } }

        /// <summary>
        /// Инициализировать объект.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            // The inherited item list is cleared, so only the two entries added below can be
            // chosen.
            CComboBoxProperty ef_prop = (CComboBoxProperty)getProperty("CalcEfMethod");
            ef_prop.Items.Clear();
            ef_prop.Items.Add(ECalcEfMethod.ceSolid.ToLocalizedString(), (int)ECalcEfMethod.ceSolid);
            ef_prop.Items.Add(ECalcEfMethod.ceManual.ToLocalizedString(), (int)ECalcEfMethod.ceManual);
            // Starts on the solid method, so GetEf returns 40 until the user switches to manual.
            _CalcEfMethod = new System.Collections.Generic.KeyValuePair<string, int>(ECalcEfMethod.ceSolid.ToLocalizedString(), (int)ECalcEfMethod.ceSolid);
            UpdatePropertiesCondition(false);
        }

        /// <summary>
        /// Задать установленные из документации значения характеристик веществ по умолчанию
        /// </summary>
        public override void SetDefaultSubstanceProperties()
        {
            _name = _SubstanceName = DefaultSolidName;
            _H = 13.8;
            _psi = 0.0063;
            _Ef = 40;
        }

        /// <summary>
        /// An unknown method throws ArgumentException, so new enum values need a case here.
        /// </summary>
        public double GetEf(StringBuilder log = null)
        {
            double res;
            switch (CalcEfMethod)
            {
                case ECalcEfMethod.ceSolid:
                    {
                        res = 40;
                        // Builds LaTeX text such as "40~\text{unit}", where the tilde joins the
                        // number and the unit.
                        string s = string.Format("{0}~\\text{{{1}}}", res, Resources.mukVattPerM2);
                        // The paragraph is written only when a log is passed.
                        log?.AddParagraph($"Среднеповерхностная интенсивность теплового излучения пламени принимается равной {s}.");
                        break;
                    }
                case ECalcEfMethod.ceManual:
                    {
                        // UseProperty is called for Ef only on this branch.
                        UseProperty("Ef");
                        res = _Ef;
                        break;
                    }
                default:
                    throw new ArgumentException();
            }

            return res;
        }
    }
}
