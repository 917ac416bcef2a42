/*
 * Dust substance object built on CBurnableSubstance. On initialize it registers four report
 * properties in the "01_Substance" category, each bound to a backing field by name through nameof.
 * The public getters call UseProperty before returning the field, and all but SensitivityClass
 * also call CheckProperty. Setters write the field directly. SetDefaultSubstanceProperties fills
 * in a preset value set, including fields inherited from the base class.
 */
using telrara.Objects;
using zennoren.Properties;
using System;

namespace zennoren.Objects
{
    [Serializable]
    class CDust : CBurnableSubstance, IDust
    {
        /// <summary>
        /// Дефолтное название пыли
        /// </summary>
        public const string DefaultDustName = "Мука гречишная";

        /// <summary>
        /// Stored as the int value of EDustSensitivityClass; the SensitivityClass property
        /// registered in initialize bounds it to ST1..ST4.
        /// </summary>
        protected int _SensitivityClass = (int)EDustSensitivityClass.ST1;

        /// <summary>
        /// Starts as NaN; SetDefaultSubstanceProperties replaces it with 1.
        /// </summary>
        protected double _CorrectBeta = double.NaN;

        public override string getDefaultName()
        {
            return "CDust";
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void initialize()
        {
            // Base properties are registered first, and the dust-specific ones are appended after
            // them.
            base.initialize();

            var nkpv = new CDoubleProperty("nkpv", this, nameof(_nkpv));
            nkpv.DisplayName = Resources.NKPV;
            nkpv.Category = "01_Substance";
            nkpv.isInReport = true;
            nkpv.Format = "0.#";
            nkpv.MinValue = 0.1;
            nkpv.MeasureUnit = telrara.Properties.Resources.mugPerM3;
            addProperty(nkpv);

            var SensitivityClass = new CIntProperty("SensitivityClass", this, nameof(_SensitivityClass));
            SensitivityClass.DisplayName = Resources.SensitivityClass;
            SensitivityClass.isInReport = true;
            SensitivityClass.Category = "01_Substance";
            // The enum bounds are cast to double to fit MinValue and MaxValue, giving an editable
            // range from ST1 to ST4 inclusive.
            SensitivityClass.MinValue = (double)EDustSensitivityClass.ST1;
            SensitivityClass.MaxValue = (double)EDustSensitivityClass.ST4;
            addProperty(SensitivityClass);

            var CorrectBeta = new CDoubleProperty("CorrectBeta", this, nameof(_CorrectBeta));
            CorrectBeta.DisplayName = Resources.CorrectBeta;
            CorrectBeta.isInReport = true;
            CorrectBeta.Category = "01_Substance";
            CorrectBeta.Format = "0.##";
            CorrectBeta.MinValue = 0.01;
            addProperty(CorrectBeta);

            var DustRo = new CDoubleProperty("DustRo", this, nameof(_DustRo));
            DustRo.DisplayName = Resources.DustRo;
            DustRo.isInReport = true;
            DustRo.Category = "01_Substance";
            DustRo.Format = "0.##";
            DustRo.MinValue = 1;
            DustRo.MeasureUnit = telrara.Properties.Resources.mugPerM3;
            addProperty(DustRo);
        }

        /// <summary>
        /// Both fields are bound by name to the nkpv and DustRo properties.
        /// SetDefaultSubstanceProperties does not set _DustRo, so it receives no default here.
        /// </summary>
        private double _nkpv, _DustRo;

        public double nkpv
        {
            get
            {
                UseProperty("nkpv");
                CheckProperty("nkpv");
                return _nkpv;
            }
            // The setters here and below assign the backing field without setPropertyValue, so the
            // MinValue and MaxValue bounds are not applied on this path.
            set => _nkpv = value;
        }

        public int SensitivityClass
        {
            get
            {
                // Unlike the other getters, this one does not call CheckProperty.
                UseProperty("SensitivityClass");
                return _SensitivityClass;
            }
            set => _SensitivityClass = value;
        }

        public double CorrectBeta
        {
            get
            {
                UseProperty("CorrectBeta");
                CheckProperty("CorrectBeta");
                return _CorrectBeta;
            }
            set => _CorrectBeta = value;
        }

        public double DustRo
        {
            get
            {
                UseProperty("DustRo");
                CheckProperty("DustRo");
                return _DustRo;
            }
            set => _DustRo = value;
        }

        /// <summary>
        /// Sets the object name and the substance name to the same default. It writes fields
        /// directly, including _H and _psi from the base class, and leaves _DustRo untouched.
        /// </summary>
        public override void SetDefaultSubstanceProperties()
        {
            _name = _SubstanceName = DefaultDustName;
            _H = 17;
            _psi = 0.008;
            _nkpv = 20;
            _SensitivityClass = (int)EDustSensitivityClass.ST1;
            _CorrectBeta = 1;
        }
    }
}
