/*
 * Models a hose that delivers liquid either by gravity or under pressure, and sizes its diameter
 * from the liquid's density and the height of the liquid column. initialize relabels the inherited
 * temperature properties and adds the supply method and overpressure properties, numbering the
 * property order in steps of 10. It then checks the diameter against the liquid's vapour pressure
 * or the required flow, and sets the bounding box before building the entities.
 * CreateDefaultSubstance gives the hose a liquid, creating one when the substance manager holds
 * none. UpdatePropertiesCondition shows Hliquid only for gravity feed and shows dP and Q only for
 * pressure feed.
 */
using telrara.Buses;
using telrara.Objects;
using devDept.Eyeshot.Entities;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses;
using System.Linq;
using zennoren.Properties;
using System.Collections.Generic;
using System;
using telrara.Executors;
using devDept.Geometry;
using devDept.Eyeshot.Translators;
using zennoren.Objects.Substance;

namespace zennoren.Objects
{
    class CFlexibleConnectionLiquid : CFlexibleConnection, IFlexibleConnectionLiquid
    {
        /// <summary>
        /// Overpressure in kPa used for pressure feed; it defaults to 100, and the property sets a
        /// minimum of 10.
        /// </summary>
        protected double _dP = 100;
        /// <summary>
        /// Stored as a pair of localized name and enum value so the combo box can show it; the hose
        /// defaults to gravity feed.
        /// </summary>
        protected KeyValuePair<string, int> _SupplyMethod = new KeyValuePair<string, int>(ESupplyMethod.ByGravity.ToLocalizedString(), (int)ESupplyMethod.ByGravity);

        public CFlexibleConnectionLiquid() : base()
        {
        }

        public override void initialize()
        {
            base.initialize();

            {
                (getProperty("T_by_atm")).then(p =>
                {
                    p.ToolTip = Resources.LiquidT_by_atm;
                    // Changing either temperature setting clears the events trees of this hose and
                    // its children, since the incidents depend on temperature.
                    p.OnChangedByUser = _ =>
                    {
                        this.ClearEventsTreeWithChilds();
                        MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
                    };
                });
                (getProperty("t")).then(p =>
                {
                    p.DisplayName = Resources.LiquidTemperature;
                    p.OnChangedByUser = _ =>
                    {
                        this.ClearEventsTreeWithChilds();
                        MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
                    };
                });

                // Order counter: SupplyMethod gets 10, Hliquid 20, dP 30, Q 40, and the three
                // switch-off properties 50, 60 and 70.
                int order = 0;

                var SupplyMethod = new CComboBoxProperty("SupplyMethod", this, "_SupplyMethod")
                {
                    DisplayName = Resources.SupplyMethod,
                    Category = "20_Calc",
                    Order = order += 10,
                    isAffectsTheResult = true,
                    isInReport = true,
                    Items = {
                        { ESupplyMethod.ByGravity.ToLocalizedString(), (int)ESupplyMethod.ByGravity },
                        { ESupplyMethod.ByPressure.ToLocalizedString(), (int)ESupplyMethod.ByPressure }
                    },
                    OnChange = (_) =>
                    {
                        UpdatePropertiesCondition();
                    },
                    OnChangedByUser = (_) =>
                    {
                        this.ClearEventsTree();
                        MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
                    }
                };
                addProperty(SupplyMethod);

                (getProperty("Hliquid")).then(p =>
                {
                    p.Category = "20_Calc";
                    p.Order = order += 10;
                });

                var dP = new CDoubleProperty("dP", this, "_dP")
                {
                    DisplayName = Resources.Overpressure,
                    Category = "20_Calc",
                    Order = order += 10,
                    Format = "0",
                    MeasureUnit = telrara.Properties.Resources.mukPa,
                    MinValue = 10.0,
                    isAffectsTheResult = true
                };
                addProperty(dP);

                //Переупорядочивание
                (getProperty("Q")).then(p =>
                {
                    p.Category = "20_Calc";
                    p.Order = order += 10;
                });
                (getProperty("SwitchOffMethod")).then(p => p.Order = order += 10);
                (getProperty("SwitchOffTime")).then(p => p.Order = order += 10);
                (getProperty("SwitchOffTimeDict")).then(p => p.Order = order += 10);

                // The 3D model override is removed only when Is3DModelAvailable is explicitly
                // false; a missing value is treated as available.
                ParameterBus.getParameter<bool?>("Is3DModelAvailable").then(b => { if (!(b ?? true)) delProperty("Override3DModel"); });
            }


            // Properties in the 3D model and colour category are moved into the identification
            // category.
            foreach (var p in getProperties().Where(p => p.Category.Equals("01_3DModelAndColor")))
                p.Category = "00_Identification";

            {
                double MinDiameter = 50;

                // For gravity feed, the current D is valid only when it is at least 50 mm and the
                // vapour pressure at temperature t exceeds the hydrostatic pressure plus 100 kPa.
                // For example, with a density of 1000, h = 2 and D = 50, np = 1000 × 9.81 × 2.05 /
                // 1e6 × 1000 ≈ 20.1 kPa, so GetPn(t) must exceed about 120.1. Otherwise D is set
                // to 75.
                if (SupplyMethod == ESupplyMethod.ByGravity && Liquid != null)
                {
                    double h = Hmax - Hatm;

                    Func<double, bool> Valid = (d) =>
                    {
                        double np = getMaxPressure(Liquid.Ro_liquid, d, h) * 1000;
                        return d >= MinDiameter && Liquid.GetPn(t) > (np + 100);
                    };

                    if (!Valid(D))
                        D = 75;
                }

                // The pressure here uses a fixed 25 mm term. With a density of 1000 and H = 2, p ≈
                // 19.87 kPa, so v ≈ 6.30 m/s. Then Q = 10 m3/h gives about 23.7 mm, which is
                // raised to the 50 mm floor, and D is only ever increased.
                if (this is IPointObject point && Liquid != null)
                {
                    double
                        Rmax = getMaxGabarite(),
                        H = Hmax - point.Location.Z,
                        p = getMaxPressure(Liquid.Ro_liquid, 50 / 2.0, H) * 1000,
                        d = Math.Max(MinDiameter, GetCylinderMinDiameter(Q, p));

                    if (d > D)
                        D = d;

                    // The box adds a 5 cm margin around the hose radius in x and z and runs in y
                    // from 0 to the full diameter plus the column height.
                    var newOrg = new Box(-Rmax - 0.05, 0, -Rmax - 0.05, Rmax + 0.05, 2 * Rmax + H, Rmax + 0.05);
                    Origin.SetValue(newOrg);
                }

                UpdateEntities();
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            // After the base teardown, the scene entity and the 3D model block are disposed and
            // both references are nulled.
            if (_entity != null) EyeShotEntityHelper.DisposeAndRemove(_entity); _entity = null;
            if (_block_3DModel != null) EyeShotEntityHelper.DisposeAndRemove(_block_3DModel); _block_3DModel = null;
        }

        /// <summary>
        /// Left empty, so editing the box in the scene does not change any hose property.
        /// </summary>
        protected override void UpdateGeomertyPropertyByBox(Point3D boxMin, Point3D boxMax)
        {
        }

        /// <summary>
        /// Reports zero radius and height to callers that expect a cylinder.
        /// </summary>
        public override void GetRH(out double R, out double H)
        {
            R = 0;
            H = 0;
        }


        public override void CreateDefaultSubstance()
        {
            // Expects the model to hold a factory that has a substance manager; the liquid that
            // comes first by substance name is chosen.
            var substancesManager = _model.getFirstObject<IFactory>().getDirectChildCast<CSubstanceManager>();

            // Если в менеджере нет ни одной жидкости, то создадим 
            var newSubstance = substancesManager.getChildsCast<CLiquid>()
                .OrderBy(x => x.SubstanceName)
                .FirstOrDefault();

            if (newSubstance == null)
            {
                // When the manager holds no liquid, a mixture liquid is created through the
                // CREATE_OBJECT query, given default properties and placed under the manager.
                CQuery query = new CQuery((int)telrara.Data.CQueryType.CREATE_OBJECT, "ClassName", nameof(CMixtureLiquid));
                MessageBus.sendQuery(query);

                newSubstance = query.getParameter<IObject>("Object") as CLiquid; newSubstance.SetDefaultSubstanceProperties();
                newSubstance.setParent(substancesManager);
            }

            Substance = newSubstance;

        }


        /// <summary>
        /// Null when the substance is not a liquid, in which case initialize skips both diameter
        /// checks.
        /// </summary>
        public ILiquid Liquid => Substance as ILiquid;

        /// <summary> Top of the liquid column that feeds the hose: its location plus the liquid level, m. </summary>
        private double Hmax => Location.Z + Hliquid;

        /// <summary> Height where the liquid leaves the hose into the open air: its location, m. </summary>
        private double Hatm => Location.Z;

        /// <summary> Largest half-size of the hose section: half its diameter D (mm), in m. </summary>
        private double getMaxGabarite() => D / 2000.0;

        /// <summary>
        /// Hydrostatic pressure at the bottom of a pipe of diameter d (mm) under a head h (m):
        /// p = rho * g * (h + d / 1000), in MPa (so that * 1000 gives kPa).
        /// </summary>
        private static double getMaxPressure(double rho, double d, double h) => rho * 9.81 * (h + d / 1000.0) / 1e6;

        /// <summary>
        /// Smallest diameter (mm) of a cylinder that passes the flow q (m3/h) at the pressure p (kPa):
        /// Bernoulli v = sqrt(2 p / rho), and q = v * pi * d^2 / 4, so d = sqrt(4 q / (pi v)).
        /// </summary>
        private double GetCylinderMinDiameter(double q, double p) => Math.Sqrt(4 * (q / 3600.0) / (Math.PI * Math.Sqrt(2 * p * 1000 / Liquid.Ro_liquid))) * 1000;

        /// <summary> Bounding box of the hose model, m (the smallest type that Origin needs). </summary>
        protected class Box
        {
            public Point3D Min = new Point3D(), Max = new Point3D();
            public Box() { }
            public Box(double x0, double y0, double z0, double x1, double y1, double z1) { Min = new Point3D(x0, y0, z0); Max = new Point3D(x1, y1, z1); }
            public void SetValue(Box box) { Min = box.Min; Max = box.Max; }
        }

        /// <summary> The hose's bounding box, set in initialize. </summary>
        protected Box Origin = new Box();

        public double dP
        {
            get => _dP;
            set => _dP = value;
        }

        public ESupplyMethod SupplyMethod
        {
            get => (ESupplyMethod)_SupplyMethod.Value;
            // The setter rebuilds the pair from the enum, so the stored display name always
            // matches the chosen value.
            set => _SupplyMethod = new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value);
        }



        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            base.UpdatePropertiesCondition(bWithChilds);

            getProperty("dP")?.then(p => p.IsVisible = SupplyMethod == ESupplyMethod.ByPressure);
            getProperty("Q")?.then(p => p.IsVisible = SupplyMethod == ESupplyMethod.ByPressure);
            getProperty("Hliquid")?.then(p => p.IsVisible = SupplyMethod == ESupplyMethod.ByGravity);

            // Fill rate appears in the report only when it is below 1. Unlike the cistern, this
            // override always broadcasts the property change.
            getProperty("FillRate")?.then(p => p.isInReport = _FillRate < 1);

            MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
        }
    }
}
