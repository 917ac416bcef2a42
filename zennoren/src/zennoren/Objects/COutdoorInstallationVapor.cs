/*
 * Base class for outdoor installations with gas or vapour, built on COutdoorInstallation.
 * Initialization registers V, Hliquid, FillRate, T_by_atm and t in category "10_Calc", each tied
 * to the protected field of matching name. The public setters go through setPropertyValue with the
 * same name strings, while the getters read the fields directly. While _T_by_atm is set, the
 * temperature follows the factory's T. Toggling that flag calls UpdatePropertiesCondition, which
 * makes t read-only so it can't be edited in that mode.
 */
using telrara;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses;
using telrara.Objects;
using zennoren.Properties;
using telrara.Buses;

namespace zennoren.Objects
{
    /// <summary>
    /// Реализация базового класса для объектов с газом/паром.
    /// </summary>
    internal abstract class COutdoorInstallationVapor : COutdoorInstallation, ITechApparateVapor
    {
        #region Constructors and Destructors
        /// <summary>
        /// Protected constructor of the class.
        /// </summary>
        protected COutdoorInstallationVapor()
            : base()
        {
        }
        #endregion
        #region Methods


        public override void initialize()
        {
            base.initialize();

            // The third argument must match the backing field name "_V". Renaming the field
            // without changing this string breaks the binding.
            CDoubleProperty prop = new CDoubleProperty("V",this,"_V");
            prop.DisplayName = Resources.Volume;
            prop.Category = "10_Calc";
            prop.Format = "0.#";
            prop.MeasureUnit = telrara.Properties.Resources.muM3;
            prop.MinValue = 0;
            prop.isAffectsTheResult = true;
            prop.isInReport = true;
            // Only a user edit of V clears this object's events tree and sends message 30 with
            // this object as sender. The tree of child objects is not cleared.
            prop.OnChangedByUser = attr => { this.ClearEventsTree(); MessageBus.sendMessage(30, this); };

            addProperty(prop);

            prop = new CDoubleProperty("Hliquid", this, "_Hliquid");
            prop.DisplayName = Resources.Hliquid;
            prop.ToolTip = Resources.HliquidToolTip;
            prop.Category = "10_Calc";
            prop.isInReport = true;
            prop.Format = "0.##";
            prop.MeasureUnit = telrara.Properties.Resources.muMeter;
            // Accepts values from 0.2 to 50 metres; the field default is 3.
            prop.MinValue = 0.2;
            prop.MaxValue = 50;
            prop.isAffectsTheResult = true;
            addProperty(prop);

            prop = new CDoubleProperty("FillRate", this, "_FillRate");
            prop.DisplayName = Resources.FillRate;
            prop.Category = "10_Calc";
            prop.Format = "0.##";
            // Accepts values from 0.05 to 1; the default of 1 means fully filled.
            prop.MinValue = 0.05;
            prop.MaxValue = 1;
            prop.isAffectsTheResult = true;
            prop.isInReport = true;
            addProperty(prop);


            var pT_by_atm = new CBoolProperty("T_by_atm", this,"_T_by_atm");
            pT_by_atm.DisplayName = Resources.T_by_atm;
            pT_by_atm.Category = "10_Calc";
            pT_by_atm.isAffectsTheResult = true;
            // Uses OnChange rather than OnChangedByUser, so the read-only state of t is
            // recalculated on any change of the flag.
            pT_by_atm.OnChange = attr => { UpdatePropertiesCondition(); };
            addProperty(pT_by_atm);

            // No DisplayName is set here; the liquid subclass supplies one. The allowed range is
            // -272 to 1000 degrees.
            prop = new CDoubleProperty("t", this, "_t");
            prop.Category = "10_Calc";
            prop.isInReport = true;
            prop.Format = "0.#";
            prop.MeasureUnit = telrara.Properties.Resources.muDegree;
            prop.MinValue = -272;
            prop.MaxValue = 1000;
            prop.isAffectsTheResult = true;
            addProperty(prop);

        }


        #endregion
        #region Properties

        public double V
        {
            get
            {
                return _V;
            }
            set
            {
                // Assigns through the property system by name instead of writing _V directly.
                setPropertyValue("V", value);
            }
        }

        public double Hliquid
        {
            get
            {
                return _Hliquid;
            }
            set
            {
                setPropertyValue("Hliquid", value);
            }
        }

        public double FillRate
        {
            get
            {
                return _FillRate;
            }
            set
            {
                setPropertyValue("FillRate", value);
            }
        }

        public virtual double t
        {
            get
            {
                // The getter also stores the factory value into _t. For example, with factory T of
                // 25, reading t returns 25 and leaves _t at 25, so clearing the flag later starts
                // editing from 25. Without a model or factory, the stored _t is returned.
                if (_T_by_atm)
                {
                    var factory = _model?.getFirstObject<IFactory>();
                    if (factory != null)
                        return _t = factory.T;
                }
                return _t;
            }
            set
            {
                setPropertyValue("t", value);
            }
        }

        public IVapor Vapor
        {
            get
            {
                // Returns null when Substance does not implement IVapor.
                return Substance as IVapor;
            }
        }

        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            // Reading t here syncs _t with the factory before the read-only state changes.
            _t = t;//обновить t из атм
            var pt = getProperty("t");
            if (pt != null)
                pt.IsReadOnly = _T_by_atm;
            // Base processing runs after this class has adjusted t.
            base.UpdatePropertiesCondition(bWithChilds);

        }

        #endregion
        #region Data
        /// <summary>
        /// Объем, м3
        /// </summary>
        protected double _V = 500;
        /// <summary>
        /// Высота слива, м
        /// </summary>
        protected double _Hliquid = 3;
        /// <summary>
        /// Степень заполнения
        /// </summary>
        protected double _FillRate = 1;

        /// <summary>
        /// Температура, °С
        /// </summary>
        protected double _t = 20;

        /// <summary>
        /// Температура взята из атмосферных условий
        /// </summary>
        protected bool _T_by_atm = true;
        #endregion
    }
}
