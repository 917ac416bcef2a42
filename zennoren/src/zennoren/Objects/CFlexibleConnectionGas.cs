/*
 * Models a gas-carrying flexible connection that adds a gas pressure and a gas state (compressed
 * or liquefied) to the inherited flexible connection behaviour. initialize regroups and orders the
 * inherited properties and adds the gas-specific ones. A state change is pushed to child objects
 * and then refreshes property visibility, so FillRate is shown only for compressed gas. The
 * effective GasState comes from the inlet apparatus when one is attached, otherwise from the
 * stored combo value. CreateDefaultSubstance picks an existing gas or creates one through the
 * message bus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Objects;
using telrara.Executors;
using telrara.Buses;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Results;
using zennoren.Objects;
using zennoren.Objects.Substance;

namespace zennoren.Objects
{
    class CFlexibleConnectionGas : CFlexibleConnection, IFlexibleConnectionGas
    {
        /// <summary>
        /// Gas pressure in kPa, edited through the "P" property created in initialize, which
        /// enforces a minimum of 103.
        /// </summary>
        protected double _P = 2020;
        /// <summary>
        /// Holds the selected combo item as a localized label plus the enum value as an int;
        /// GasState casts the int back to EGasState.
        /// </summary>
        protected KeyValuePair<string, int> _GasState = new KeyValuePair<string, int>(EGasState.Compressed.ToLocalizedString(), (int)EGasState.Compressed);


        /// <summary>
        /// Gas defaults replace the base ones: temperature is not taken from the atmosphere, fill
        /// rate is 0.85, and diameter is 50.
        /// </summary>
        public CFlexibleConnectionGas() : base()
        {
            _T_by_atm = false;
            this._FillRate = 0.85;
            this._D = 50;
        }

        /// <summary>
        /// Base cleanup runs first; each scene entity is then disposed and removed only if it
        /// exists, and the field is nulled so a repeated call does nothing.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            if (_entity != null)
                EyeShotEntityHelper.DisposeAndRemove(_entity);
            _entity = null;
            if (_block_3DModel != null)
                EyeShotEntityHelper.DisposeAndRemove(_block_3DModel);
            _block_3DModel = null;
        }

        public override void initialize()
        {
            base.initialize();

            {
                IProperty prop = getProperty("Hliquid");
                if (prop != null)
                    prop.IsVisible = false;
            }

            // Each property that exists takes the next multiple of 10, so the order follows these
            // blocks. If IsUsingStandardEventsTree is absent, the counter is not advanced and P
            // gets 10 instead of 20.
            int order = 0;
            {
                IProperty prop = getProperty("IsUsingStandardEventsTree");
                if (prop != null)
                {
                    prop.Category = "01_Calc";
                    prop.Order = order += 10;
                }
            }

            {
                CDoubleProperty prop = new CDoubleProperty("P", this, "_P");
                prop.DisplayName = zennoren.Properties.Resources.GasPressure;
                prop.ToolTip = zennoren.Properties.Resources.GasPressureToolTip;
                prop.Category = "01_Calc";
                prop.Format = "0.#";
                prop.MeasureUnit = telrara.Properties.Resources.mukPa;
                prop.MinValue = 103;
                prop.isAffectsTheResult = true;
                prop.isInReport = true;
                prop.Order = order += 10;
                addProperty(prop);
            }

            {
                CComboBoxProperty prop = new CComboBoxProperty("GasState", this, "_GasState");
                prop.DisplayName = zennoren.Properties.Resources.GasState;
                prop.Category = "01_Calc";
                prop.isInReport = true;
                prop.Order = order += 10;
                prop.Items.Add(EGasState.Compressed.ToLocalizedString(), (int)EGasState.Compressed);
                prop.Items.Add(EGasState.Liquified.ToLocalizedString(), (int)EGasState.Liquified);

                // OnChange runs on any change and propagates the state to children;
                // OnChangedByUser runs only for user edits and clears the events tree.
                prop.OnChange = OnGasStateChanged;
                prop.OnChangedByUser = OnGasStateChangedByUser;


                addProperty(prop);
            }

            {
                IProperty prop = getProperty("T_by_atm");
                if (prop != null)
                {
                    prop.ToolTip = zennoren.Properties.Resources.GasT_by_atm;
                    prop.Category = "01_Calc";
                    prop.Order = order += 10;
                }
            }
            {
                IProperty prop = getProperty("t");
                if (prop != null)
                {
                    prop.DisplayName = zennoren.Properties.Resources.GasTemperature;
                    prop.Category = "01_Calc";
                    prop.Order = order += 10;
                }
            }
            {
                IProperty prop = getProperty("Q");
                if (prop != null)
                {
                    prop.Category = "10_Calc";
                    prop.Order = order += 10;
                }
            }
            {
                IProperty prop = getProperty("SwitchOffMethod");
                if (prop != null)
                {
                    prop.Category = "10_Calc";
                    prop.Order = order += 10;
                }
            }
            {
                IProperty prop = getProperty("SwitchOffTime");
                if (prop != null)
                {
                    prop.Category = "10_Calc";
                    prop.Order = order += 10;
                }
            }
            {
                IProperty prop = getProperty("SwitchOffTimeDict");
                if (prop != null)
                {
                    prop.Category = "10_Calc";
                    prop.Order = order += 10;
                }
            }

            // Moves the 3D model and colour properties under the identification category.
            foreach (IProperty prop in getProperties().Where(p => p.Category.Equals("01_3DModelAndColor")))
            {
                prop.Category = "00_Identification";
            }

            UpdateEntities();
        }

        /// <summary>
        /// Intentionally empty, so the bounding box never writes back into geometry properties for
        /// this object.
        /// </summary>
        protected override void UpdateGeomertyPropertyByBox(Point3D boxMin, Point3D boxMax)
        {

        }
        /// <summary>
        /// This connection reports zero radius and height.
        /// </summary>
        public override void GetRH(out double R, out double H)
        {
            R = 0;
            H = 0;
        }

        public override void CreateDefaultSubstance()
        {
            var subsManager = _model.getFirstObject<IFactory>().getDirectChildCast<CSubstanceManager>();
            // Picks the alphabetically first gas under the substance manager, so the default is
            // the same whatever order the children were added in.
            var sub = subsManager.getChildsCast<CGas>().OrderBy(x => x.SubstanceName).FirstOrDefault();
            if (sub == null)
            {
                // When no gas exists, a CSingleGas is created through a CREATE_OBJECT query, given
                // default properties and attached to the substance manager before it is assigned.
                CQuery query = new CQuery((int)telrara.Data.CQueryType.CREATE_OBJECT, "ClassName", "CSingleGas");
                MessageBus.sendQuery(query);
                sub = query.getParameter<IObject>("Object") as CGas;

                sub.SetDefaultSubstanceProperties();
                sub.setParent(subsManager);
            }

            Substance = sub;
        }

        //--------------------------------------
        public IGas Gas => Substance as IGas;

        public double P
        {
            get { return _P; }
            protected set { _P = value; }
        }
        
        public EGasState GasState
        {
            get
            {
                // A gas apparatus on the inlet overrides the locally stored state, so the property
                // value may differ from what GasState returns.
                if (Inlet?.getObjectCast<ITechApparateGas>() is ITechApparateGas inLet)
                    return inLet.GasState;

                return (EGasState)_GasState.Value;
            }
            set
            {
                // Goes through setPropertyValue rather than the field, so the property's change
                // handling can run.
                setPropertyValue("GasState", new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value));
            }
        }

        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            {
                base.UpdatePropertiesCondition(bWithChilds);
            }
            {
                IProperty prop = getProperty("FillRate");
                // Fill rate only matters for compressed gas, so it is hidden when GasState
                // (possibly inherited from the inlet) is Liquified.
                prop.IsVisible = (GasState == EGasState.Compressed);
            }

            MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged,this);
        }

        void OnGasStateChanged(object value)
        {
            // Copies this object's stored combo value to every child with substance that has a
            // GasState property, keeping the subtree consistent.
            foreach (var item in GetAllChildsCast<IObjectWithSubstance>())
            {
                IProperty prop = item.getProperty("GasState");
                if (prop != null)
                    prop.setValue(_GasState);
            }
            UpdatePropertiesCondition(true);
        }

        void OnGasStateChangedByUser(object value)
        {
            // A user-made state change makes the calculated events tree stale, so it is cleared
            // for this object and its children before the scene is redrawn.
            this.ClearEventsTreeWithChilds();
            MessageBus.sendMessage(telrara.Buses.MessageDefinitions.RedrawScene, null);
        }
    }
}
