/*
 * Base class for outdoor installations that hold a liquid, built on the vapour installation base.
 * After base initialization registers the shared properties, it hides FillRate and re-labels the
 * atmospheric-temperature flag and the temperature property. A user edit of either of those two
 * properties clears the events tree, including child objects, and sends message 30 on the bus.
 * CreateDefaultSubstance picks an existing liquid under the factory's substance manager, or
 * creates and registers a new one when there is none.
 */
using zennoren.BaseClasses;
using zennoren.Properties;
using telrara;
using telrara.Buses;
using telrara.Executors;
using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.Objects.Substance;
using System;
using System.Linq;

namespace zennoren.Objects
{
    /// <summary>
    /// Реализация базового класса для установок с жидкостью
    /// </summary>
    internal abstract class COutdoorInstallationLiquid : COutdoorInstallationVapor, ITechApparateLiquid
    {
        #region Constructors and Destructors
        /// <summary>
        /// Protected constructor of the class.
        /// </summary>
        protected COutdoorInstallationLiquid()
            : base()
        {
        }
        #endregion
        #region Methods

        public override void initialize()
        {
            // Must run first, because the vapour base registers FillRate, T_by_atm and t, which
            // are looked up below.
            base.initialize();
            // No null check here, so this relies on the vapour base having registered FillRate.
            getProperty("FillRate").IsVisible = false;
            var property = getProperty("T_by_atm");
            if (property != null)
            {
                property.ToolTip = Resources.LiquidT_by_atm;
                // This sets the user-change handler only; the base's OnChange handler on the same
                // property still updates whether t is read-only.
                property.OnChangedByUser = attr => { this.ClearEventsTreeWithChilds(); MessageBus.sendMessage(30, null); };
            }

            property = getProperty("t");
            if (property != null)
                {
                property.DisplayName = Resources.LiquidTemperature;
                // In the base, t has no user-change handler, so for liquids a temperature edit now
                // invalidates the events tree as well.
                property.OnChangedByUser = attr => { this.ClearEventsTreeWithChilds(); MessageBus.sendMessage(30, null); };
                }

        }

        public override void CreateDefaultSubstance()
        {
            var sm = _model.getFirstObject<IFactory>().getDirectChildCast<CSubstanceManager>();
            // Takes the liquid whose SubstanceName sorts first. For example, with "Benzene" and
            // "Acetone" present, "Acetone" is chosen.
            var res = sm.getChildsCast<CLiquid>().OrderBy(x => x.SubstanceName).FirstOrDefault();
            if (res == null)
            {
                // When the manager has no liquids, a CMixtureLiquid is created through a bus query
                // and read back from its "Object" parameter.
                var query = new CQuery((int)telrara.Data.CQueryType.CREATE_OBJECT, "ClassName", "CMixtureLiquid");
                MessageBus.sendQuery(query);
                res = query.getParameter<IObject>("Object") as CLiquid;
                res.SetDefaultSubstanceProperties();
                // Parenting the new liquid to the manager lets later calls find it instead of
                // creating another one.
                res.setParent(sm);
            }
            Substance = res;
        }

        public override string getDefaultName()
        {
            return Resources.OutdoorInstallationLiquid;
        }
        #endregion
        #region Properties

        public ILiquid Liquid
        {
            get
            {
                // Returns null when the current Substance does not implement ILiquid.
                return Substance as ILiquid;
            }
        }
        public virtual string ImageName
        {
            get { return "OutdoorInstallationLiquid.png"; }
        }

        public double PanSquare 
        {
            get
            {
            return _PanSquare;
            }
            set
            {
            // Writes the field directly rather than going through setPropertyValue, unlike the
            // setters in the vapour base.
            this._PanSquare = value;
            }

        }
        #endregion
        #region Data

        /// <summary>
        /// The default pan area is 100.
        /// </summary>
        protected double _PanSquare = 100;

        #endregion
    }
}
