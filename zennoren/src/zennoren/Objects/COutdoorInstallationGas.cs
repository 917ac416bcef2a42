/*
 * Gives outdoor gas equipment its editable calculation properties and keeps its gas state in step
 * with linked objects. initialize adds a pressure field and a gas-state combo box to the inherited
 * property set and moves several inherited properties into the 01_Calc category in a fixed order.
 * The effective gas state comes from the inlet object when that object is a gas apparatus, and
 * otherwise from the stored combo value. A change of state is copied to children that have a
 * GasState property, and attaching to a gas parent copies the parent's state. Fill-rate and
 * liquid-height fields are shown only for compressed gas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Objects;
using zennoren.BaseClasses;

using zennoren.BaseClasses.Apparates;
using zennoren.Objects.Substance;
using zennoren.Properties;
using telrara.Buses;
using zennoren.BaseClasses.Calculation;
using telrara.Executors;
namespace zennoren.Objects
{
        /// <summary>
    /// Газовое оборудование на открытом воздухе
    /// </summary>
    abstract class COutdoorInstallationGas : COutdoorInstallationVapor, ITechApparateGas
    {
        /// <summary>
        /// Backing field for the P property, which limits input to 103..26000; the default of 2020
        /// lies within that range.
        /// </summary>
        protected double _P = 2020;
        /// <summary>
        /// Stored as a localized label paired with the enum's integer value, the same shape as the
        /// combo box items, so the property can match it to one of them; defaults to compressed.
        /// </summary>
        protected KeyValuePair<string, int> _GasState = new KeyValuePair<string, int>(EGasStateExtensions.ToLocalizedString(EGasState.Compressed), (int)EGasState.Compressed);

        public COutdoorInstallationGas()
            : base()
        {
            // These values are set after the base constructor runs, so they replace whatever it
            // assigned: temperature is not taken from the atmosphere, and the fill rate starts at
            // 0.85.
            _T_by_atm = false;
            _FillRate = 0.85;
        }

        public override void initialize()
        {
            base.initialize();

            // Shared counter that gives consecutive Order values in this sequence:
            // IsUsingStandardEventsTree, P, GasState, T_by_atm, t. An inherited property that is
            // absent is skipped without using up a number.
            int order = 0;
            {
                IProperty prop = getProperty("IsUsingStandardEventsTree");
                if (prop != null)
                {
                    prop.Category = "01_Calc";
                    prop.Order = order++;
                }
            }

            #region Давление
            {
                CDoubleProperty prop = new CDoubleProperty("P", this, "_P")
                {
                    DisplayName = Resources.GasPressure,
                    ToolTip = Resources.GasPressureToolTip,
                    Category = "01_Calc",
                    Format = "0.#",
                    MeasureUnit = telrara.Properties.Resources.mukPa,
                    MinValue = 103,
                    MaxValue = 26000,
                    isAffectsTheResult = true,
                    isInReport = true,
                    Order = order++,
                };
                addProperty(prop);
            }
            #endregion

            #region Агрегатное состояние
            {
                CComboBoxProperty prop = new CComboBoxProperty("GasState", this, "_GasState")
                {
                    DisplayName = Resources.GasState,
                    Category = "01_Calc",
                    isInReport = true,
                    Order = order++,
                };
                prop.Items.Add(EGasStateExtensions.ToLocalizedString(EGasState.Compressed), (int)EGasState.Compressed);
                prop.Items.Add(EGasStateExtensions.ToLocalizedString(EGasState.Liquified), (int)EGasState.Liquified);
                // Runs on any change, including programmatic ones: the new value is written into
                // every child collected by getAllChildsCast that exposes a GasState property, then
                // visibility rules are reapplied with children included.
                prop.OnChange = _ =>
                {
                    var subs = new List<IObjectWithSubstance>();
                    getAllChildsCast(subs);
                    foreach (var s in subs)
                    {
                        var p = s.getProperty("GasState");
                        if (p != null)
                        {
                            p.setValue(_GasState);
                        }
                    }
                    UpdatePropertiesCondition(true);
                };
                // Only user edits cause recalculation side effects: the event trees of this object
                // and its children are cleared, and the model is flagged as changed.
                prop.OnChangedByUser = _ =>
                {
                    // GasState is read through its getter, so when a gas inlet is attached, the
                    // inlet's state decides whether the query is sent, not the value just chosen.
                    if (GasState == EGasState.Compressed)
                    {
                        MessageBus.sendQuery(new CQuery((int)zennoren.Info.ZennoRenQueryCode.CALC_NOR_VALUE, "Object", this));
                    }
                    IObjectWithSubstanceExtentions.ClearEventsTreeWithChilds(this);
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
                };
                addProperty(prop);
            }
            #endregion

            #region T_by_atm
            {
                IProperty prop = getProperty("T_by_atm");
                if (prop != null)
                {
                    prop.ToolTip = Resources.GasT_by_atm;
                    prop.Category = "01_Calc";
                    prop.Order = order++;
                }
            }
            #endregion

            #region Температура
            {
                IProperty prop = getProperty("t");
                if (prop != null)
                {
                    prop.DisplayName = Resources.GasTemperature;
                    prop.Category = "01_Calc";
                    prop.Order = order++;
                    // A manual temperature edit also requests the CALC_NOR_VALUE recalculation,
                    // but only for compressed gas.
                    prop.OnChangedByUser = _ =>
                    {
                        if (GasState == EGasState.Compressed)
                        {
                            MessageBus.sendQuery(new CQuery((int)zennoren.Info.ZennoRenQueryCode.CALC_NOR_VALUE, "Object", this));
                        }
                    };
                }

            }
            #endregion
        }

        /// <summary>
        /// Создать субстанцию по умолчанию
        /// </summary>
        public override void CreateDefaultSubstance()
        {
            // Picks the first gas by SubstanceName from the factory's substance manager. When none
            // exists, a CSingleGas is created through the message bus, given default properties
            // and added to that manager before it is assigned.
            var mgSubstances = _model.getFirstObject<IFactory>().getDirectChildCast<CSubstanceManager>();
            var gas = mgSubstances.getChildsCast<CGas>().OrderBy(x => x.SubstanceName).FirstOrDefault();
            if (gas == null)
            {
                var q = new CQuery((int)telrara.Data.CQueryType.CREATE_OBJECT, "ClassName", "CSingleGas");
                MessageBus.sendQuery(q);
                // The created object comes back in the query's Object parameter.
                gas = q.getParameter<IObject>("Object") as CGas;
                gas.SetDefaultSubstanceProperties();
                gas.setParent(mgSubstances);
            }
            Substance = gas;
        }

        public override string getDefaultName()
        {
            return Resources.OutdoorInstallationGas;
        }

        public IGas Gas
        {
            get
            {
                return Substance as IGas;
            }
        }
        public virtual string ImageName
        {
            get
            {
                return "OutdoorInstallationGas.png";
            }
        }

        public double P { get { return _P; } protected set { _P = value; } }

        /// <summary>
        /// The inlet's gas state takes priority, so a downstream object follows its source; the
        /// stored _GasState is used only when there is no gas inlet.
        /// </summary>
        public EGasState GasState
        {
            get
            {
                var inlet = Inlet?.getObjectCast<ITechApparateGas>();
                if (inlet != null)
                {
                    return inlet.GasState;
                }
                return (EGasState)_GasState.Value;
            }
            set
            {
                // Builds the label/value pair the combo box stores and assigns it through
                // setPropertyValue instead of writing the field directly.
                setPropertyValue("GasState", new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value));
            }
        }

        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            {
                var prop = getProperty("FillRate");
                if (prop != null)
                {
                    // Fill rate appears in the report only when it is below 1; the default of 0.85
                    // qualifies.
                    prop.IsVisible = GasState == EGasState.Compressed;
                    prop.isInReport = _FillRate < 1;
                }
            }
            {
                var prop = getProperty("Hliquid");
                if (prop !=null)
                    prop.IsVisible = GasState == EGasState.Compressed;
            }
            {
                var prop = getProperty("GasState");
                // The combo box is locked while a gas inlet exists, because the getter ignores the
                // stored value in that case.
                prop.IsReadOnly = Inlet?.getObjectCast<ITechApparateGas>() != null;
            }
            base.UpdatePropertiesCondition(bWithChilds);
        }

        public override void afterSetParent()
        {
            base.afterSetParent();

            var p = _parent as ITechApparateGas;
            if (p != null)
            {
                // When the stored state differs from the new parent's, every object with a
                // substance under the IFactory from getObjectCast has its events tree cleared
                // before the state is copied.
                if (_GasState.Value != (int)p.GasState)
                {
                    var r = getObjectCast<IFactory>();
                    if (r != null)
                    {
                        var l = new List<IObjectWithSubstance>();
                        r.getAllChildsCast(l);
                        l.ForEach(x => x.ClearEventsTree());
                    }
                }
                // Assigned through the property setter even when the value already matches.
                GasState = p.GasState;
            }
        }

    }
}
