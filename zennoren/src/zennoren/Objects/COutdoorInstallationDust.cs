/*
 * Models an outdoor installation that holds combustible dust. It adds three editable properties to
 * the base installation: dust mass, dispersion and a flag saying the dust data is known.
 * initialize registers each property against its backing field by name, so the property system
 * reads and writes those fields directly. CreateDefaultSubstance binds a dust substance, reusing
 * one from the factory's substance manager or creating one there through the message bus.
 */
using telrara.Common;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.Objects.Incidents;
using zennoren.Objects.Substance;
using System;
using System.Linq;
using telrara.Executors;
using telrara.Buses;
namespace zennoren.Objects
{
    /// <summary>
    /// Наружная установка с пылью
    /// </summary>
    internal abstract class COutdoorInstallationDust : COutdoorInstallation, ITechApparateDust
    {
        /// <summary>
        /// Масса пыли , кг
        /// </summary>
        protected double _Mdust = 50;

        /// <summary>
        /// Дисперсия , мкм
        /// </summary>
        protected double _Disp = 300;

        /// <summary>
        /// Загрузка стандартных свойств
        /// </summary>
        public override void initialize()
        {
            base.initialize();
            // Dust mass must be at least 0, goes into the report and is marked as affecting the
            // result; the dispersion property below has none of the last two flags.
            var mdust = new CDoubleProperty(nameof(Mdust), this, nameof(_Mdust)) { DisplayName = zennoren.Properties.Resources.MdustLong, Category = "10_Calc", isInReport = true, Format = "0.###", MeasureUnit = telrara.Properties.Resources.muKg, MinValue = 0, isAffectsTheResult = true };
            addProperty(mdust);
            var disp = new CDoubleProperty(nameof(Disp), this, nameof(_Disp)) { DisplayName = zennoren.Properties.Resources.DustDispersion, Category = "10_Calc", Format = "0.#", MeasureUnit = telrara.Properties.Resources.mumkm, MinValue = 0 };
            addProperty(disp);
            // When the user changes this flag, UpdatePropertiesCondition runs so that properties
            // depending on it can refresh their state.
            var vdustIsKnown = new CBoolProperty(nameof(VdustIsKnown), this, nameof(_VdustIsKnown)) { DisplayName = zennoren.Properties.Resources.VdustIsKnown, ToolTip = zennoren.Properties.Resources.VdustIsKnownToolTip, Category = "10_Calc", isAffectsTheResult = true, OnChangedByUser = OnVdustIsKnownChangedByUser };
            addProperty(vdustIsKnown);
        }

        public override string getDefaultName()
        {
            return zennoren.Properties.Resources.OutdoorInstallationDust;
        }

        public override void CreateDefaultSubstance()
        {
            var manager = _model.getFirstObject<IFactory>().getDirectChildCast<CSubstanceManager>();
            // Ordering by SubstanceName makes the choice repeatable: with dusts named "A" and "B"
            // in the manager, "A" is always bound.
            var substance = manager.getChildsCast<CDust>().OrderBy(x => x.SubstanceName).FirstOrDefault();
            if (substance == null)
            {
                // A CREATE_OBJECT query asks the bus for a new object of the named class; the
                // created object comes back in the query's "Object" parameter once sendQuery
                // returns.
                var query = new CQuery((int)telrara.Data.CQueryType.CREATE_OBJECT, "ClassName", "CDust");
                MessageBus.sendQuery(query);
                substance = query.getParameter<IObject>("Object") as CDust;
                // Defaults are filled in before the substance is attached to the manager.
                substance.SetDefaultSubstanceProperties();
                substance.setParent(manager);
            }
            // Runs for both a found and a newly created substance.
            Substance = substance;
        }
        /// <summary>
        /// Масса пыли, участвующей в горении, кг
        /// </summary>
        public double Mdust { get { return _Mdust; } }
        /// <summary>
        /// Дисперсия, мкм
        /// </summary>
        public double Disp { get { return _Disp; } }
        /// <summary>
        /// Пыль
        /// </summary>
        public IDust Dust { get { return Substance as IDust; } }

        #region ITechApparateDust
        /// <summary>
        /// Признак того, что информация о горючей пыли известна
        /// </summary>
        protected bool _VdustIsKnown;

        /// <summary>
        /// Признак того, что информация о горючей пыли известна
        /// </summary>
        public bool VdustIsKnown { get { return _VdustIsKnown; } }

        /// <summary>
        /// Handler for user edits of VdustIsKnown; its argument is ignored.
        /// </summary>
        void OnVdustIsKnownChangedByUser(object _) { UpdatePropertiesCondition(); }
        #endregion

        /// <summary>
        /// Only forwards to the base implementation; this is the method the VdustIsKnown handler
        /// calls.
        /// </summary>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            base.UpdatePropertiesCondition(bWithChilds);
        }
    }
}
