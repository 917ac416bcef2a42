/*
 * Models a gas filling station that builds on the fuel station and adds a pressure and a fuel pipe
 * inner diameter. When it accepts a pipeline, it creates a gas station section on that pipeline
 * and links the section back to the station. UpdatePropertiesCondition checks the apparatus of
 * each section: if any uses compressed gas, the flow property Q is shown and P and d are hidden;
 * otherwise the reverse.
 */
using devDept.Geometry;
using zennoren.Properties;
using telrara.Objects;
using telrara.Buses;
using System.Linq;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses;

namespace zennoren.Objects
{
    class CGasStation : CFuelStation, IGasStation
    {
        public override void initialize()
        {
            base.initialize();

            {
                // Both added properties start hidden; UpdatePropertiesCondition decides their
                // visibility from the connected sections.
                CDoubleProperty prop = new CDoubleProperty("P", this, "_P");
                prop.DisplayName = zennoren.Properties.Resources.GasPressure;
                prop.ToolTip = zennoren.Properties.Resources.GasPressureToolTip;
                prop.Category = "10_Calc";
                prop.Format = "0";
                prop.MeasureUnit = telrara.Properties.Resources.mukPa;
                prop.MinValue = 103;
                prop.isAffectsTheResult = true;
                prop.isInReport = true;
                prop.IsVisible = false;
                addProperty(prop);
            }
            {
                CDoubleProperty prop = new CDoubleProperty("d", this, "_d");
                prop.DisplayName = zennoren.Properties.Resources.FuelPipeInnerDiameter;
                prop.Category = "10_Calc";
                prop.Format = "0.###";
                prop.MeasureUnit = telrara.Properties.Resources.muMM;
                prop.MinValue = 12.5;
                prop.isAffectsTheResult = true;
                prop.isInReport = true;
                prop.IsVisible = false;
                addProperty(prop);
            }

            UpdateEntities();
        }


        public override string getDefaultName()
        {
            return Resources.GasStation;
        }

        public override string ImageName
        {
            get
            {
                return "GasStation.png";
            }
        }

        //-----------------------------------

        protected double _P = 2020;
        /// <summary>
        /// Inner pipe diameter in millimetres, with a minimum of 12.5 set on the "d" property.
        /// </summary>
        protected double _d = 19;



        public override void AcceptPipeline(IPipeline pipeline)
        {
            // The section is created on the pipeline and linked back to this station. If the
            // result is not an IFuelStationSection, nothing is linked.
            IFuelStationSection sec = zennoren.Utils.CreateObject("CGasStationSection", pipeline, null) as IFuelStationSection;
            if (sec != null)
                sec.Station = this;
        }

        public double P
        {
            get
            {
                return _P;
            }
            set
            {
                _P = value;
            }
        }

        public double d
        {
            get
            {
                return _d;
            }
            set
            {
                _d = value;
            }
        }


        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            // True if at least one section's apparatus is a gas apparatus in the Compressed state.
            // Sections with liquefied gas or with no gas apparatus do not count.
            bool bGasUsing = Sections.Any(x =>
            {
                if (x.getObjectCast<ITechApparateGas>() is ITechApparateGas gas)
                {
                    if (gas.GasState == EGasState.Compressed)
                        return true;
                }

                return false;
            });

            {
                IProperty prop = getProperty("Q");

                // Compressed gas is described by flow Q, while P and d are shown only when no
                // section has compressed gas. For example, one compressed section plus one
                // liquefied section still shows Q and hides P and d.
                if (prop != null)
                    prop.IsVisible = bGasUsing;
            }
            {
                IProperty prop = getProperty("P");

                if (prop != null)
                    prop.IsVisible = !bGasUsing;
            }
            {
                IProperty prop = getProperty("d");

                if (prop != null)
                    prop.IsVisible = !bGasUsing;
            }

            // The base update runs after the visibility choices above.
            base.UpdatePropertiesCondition(bWithChilds);
        }
    }
}
