using telrara.Buses;
using telrara.Objects;
using devDept.Eyeshot.Entities;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Technology;
using zennoren.BaseClasses;
using System.Linq;
using zennoren.Properties;
using System.Collections.Generic;
using System;
using telrara.Executors;
using devDept.Geometry;
using devDept.Eyeshot.Translators;
using zennoren.BaseClasses.Extentions;
using zennoren.Objects.Substance;

namespace zennoren.Objects
{
    /// <summary>
    /// Flexible hose that moves liquid either by height difference or by overpressure dP, in kPa.
    /// </summary>
    class CFlexibleConnectionLiquid : CFlexibleConnection, IFlexibleConnectionLiquid
    {
        protected double _dP = 100;
        protected KeyValuePair<string, int> _SupplyMethod = new KeyValuePair<string, int>(ESupplyMethod.ByHeight.ToLocalizedString(), (int)ESupplyMethod.ByHeight);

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
                    p.OnChangedByUser = _ =>
                    {
                        this.ClearEventsTreeWithChilds();
                        MessageBus.sendMessage(MessageBus.Messages.REFRESH_INCIDENT_EVENTS);
                    };
                });
                (getProperty("t")).then(p =>
                {
                    p.DisplayName = Resources.LiquidTemperature;
                    p.OnChangedByUser = _ =>
                    {
                        this.ClearEventsTreeWithChilds();
                        MessageBus.sendMessage(MessageBus.Messages.REFRESH_INCIDENT_EVENTS);
                    };
                });

                // Each reordered property takes the next step of 10, so their listed order sets
                // the display order.
                int order = 0;

                var SupplyMethod = new CComboBoxProperty("SupplyMethod", this, "_SupplyMethod")
                {
                    DisplayName = Resources.SupplyMethod,
                    Category = "20_Calc",
                    Order = order += 10,
                    isAffectsTheResult = true,
                    isInReport = true,
                    Items = {
                        { ESupplyMethod.ByHeight.ToLocalizedString(), (int)ESupplyMethod.ByHeight },
                        { ESupplyMethod.ByDeltaPressure.ToLocalizedString(), (int)ESupplyMethod.ByDeltaPressure }
                    },
                    OnChange = (_) =>
                    {
                        UpdatePropertiesCondition();
                    },
                    OnChangedByUser = (_) =>
                    {
                        this.ClearEventsTree();
                        MessageBus.sendMessage(MessageBus.Messages.REFRESH_INCIDENT_EVENTS);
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

                // When 3D models are unavailable, or the parameter is missing, the override
                // property is removed.
                getParameter<bool>("Is3DModelAvailable").then(b => { if (!(b ?? true)) delProperty("Override3DModel"); });
            }


            foreach (var p in getProperties().Where(p => p.Category.Equals("01_3DModelAndColor")))
                p.Category = "00_Identification";

            {
                // Diameters below 50 are never accepted.
                double MinDiameter = 50;

                if (SupplyMethod == ESupplyMethod.ByHeight)
                {
                    // For height supply, a diameter is kept only if the liquid vapour pressure
                    // exceeds the computed maximum pressure, scaled by 1000, plus 100; otherwise D
                    // falls back to 75.
                    double h = Hmax - Hatm;

                    Func<double, bool> Valid = (d) =>
                    {
                        double np = getMaxPressure(Liquid.Rho, d, h) * 1000;
                        return d >= MinDiameter && Liquid.Parob > (np + 100);
                    };

                    if (!Valid(D))
                        D = 75;
                }

                if (this is IPointObject point)
                {
                    // For a point object, the diameter is raised to the minimum cylinder diameter
                    // for flow Q at the pressure from the head between Hmax and the point height,
                    // and never lowered.
                    double
                        Rmax = getMaxGabarite(),
                        H = Hmax - point.Z,
                        p = getMaxPressure(Liquid.Rho, 50 / 2.0, H) * 1000,
                        d = Math.Max(MinDiameter, GetCylinderMinDiameter(Q, p));

                    if (d > D)
                        D = d;

                    // The bounding box is padded by 0.05 on each side and rises 2 * Rmax + H to
                    // enclose the full hose drop.
                    var newOrg = new Box(-Rmax - 0.05, 0, -Rmax - 0.05, Rmax + 0.05, 2 * Rmax + H, Rmax + 0.05);
                    Origin.SetValue(newOrg);
                }

                UpdateEntities();
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            if (_entity != null) EyeShotEntityHelper.DisposeAndRemove(_entity); _entity = null;
            if (_block_3DModel != null) EyeShotEntityHelper.DisposeAndRemove(_block_3DModel); _block_3DModel = null;
        }

        /// <summary>
        /// Left empty so box edits never change the hose geometry properties.
        /// </summary>
        protected override void UpdateGeomertyPropertyByBox(Point3D boxMin, Point3D boxMax)
        {
        }

        /// <summary>
        /// A hose has no tank volume, so R and H are reported as zero.
        /// </summary>
        public override void GetRH(out double R, out double H)
        {
            R = 0;
            H = 0;
        }


        public override void CreateDefaultSubstance()
        {
            var substancesManager = ((IObject)_model.getFirstObject<IFactory>()).getDirectChildCast<CSubstanceManager>();

            // Если в менеджере нет ни одной жидкости, то создадим 
            var newSubstance = substancesManager.getChildsCast<CLiquid>()
                .OrderBy(x => x.SubstanceName)
                .FirstOrDefault();

            if (newSubstance == null)
            {
                CQuery query = new CQuery(CQuery.EMessages.CREATE_NEW_OBJECT, "ClassName", nameof(CMixtureLiquid));
                MessageBus.sendQuery(query);

                newSubstance = query.getParameter<IObject>("Object") as CLiquid; newSubstance.SetDefaultSubstanceProperties();
                newSubstance.setParent(substancesManager);
            }

            Substance = newSubstance;

        }


        public ILiquid Liquid => Substance as ILiquid;

        public double dP
        {
            get => _dP;
            set => _dP = value;
        }

        public ESupplyMethod SupplyMethod
        {
            get => (ESupplyMethod)_SupplyMethod.Value;
            set => _SupplyMethod = new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value);
        }



        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            base.UpdatePropertiesCondition(bWithChilds);

            // dP and Q matter only for overpressure supply, the liquid level only for height
            // supply.
            getProperty("dP")?.then(p => p.IsVisible = SupplyMethod == ESupplyMethod.ByDeltaPressure);
            getProperty("Q")?.then(p => p.IsVisible = SupplyMethod == ESupplyMethod.ByDeltaPressure);
            getProperty("Hliquid")?.then(p => p.IsVisible = SupplyMethod == ESupplyMethod.ByHeight);

            // Fill rate appears in the report only when below 1.
            getProperty("FillRate")?.then(p => p.isInReport = _FillRate < 1);

            MessageBus.sendMessage((ulong)CMessage.RefreshLine, this);
        }
    }
}
