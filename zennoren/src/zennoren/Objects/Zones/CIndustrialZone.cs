/*
 * Provides an abstract base for industrial zones. It holds a clutter class, a ground type, and
 * four numeric ground parameters, and exposes each as a report-ready editable property. The ground
 * type decides both the values and what the user sees. RawGround, ClearGround and Concrete make
 * the getters return fixed numbers, while UserDefinedGroundType returns the stored fields.
 * UpdatePropertiesCondition shows those four properties only in the user-defined case. Changing
 * the ground type through its property reruns that visibility check and, when notifications are
 * enabled, broadcasts ObjectPropertyChanged.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using telrara.Buses;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Zones;
using zennoren.Properties;

namespace zennoren.Objects.Zones
{
    public abstract class CIndustrialZone : CZone, IIndustrialZone
    {
        #region properties

        /// <summary>
        /// Each pair holds the display text and the enum value as int. The combo properties below
        /// refer to these fields by name string, so the field names must stay in step with those
        /// strings.
        /// </summary>
        protected KeyValuePair<string, int> _ClutterClass = new KeyValuePair<string, int>(Resources.ClutterClass3, (int)EClutterClass.ClutterClassesForest);

        protected KeyValuePair<string, int> _GroundType = new KeyValuePair<string, int>(Resources.ClearGround, (int)EGroundType.ClearGround);

        /// <summary>
        /// These defaults equal the ClearGround values (20, 1.5, 2000, 2000). Switching to the
        /// user-defined type therefore starts from ClearGround numbers unless they were edited.
        /// </summary>
        protected double _FlowingRate = 20;

        protected double _PanLambda = 1.5;

        protected double _PanC = 2000;

        protected double _PanRo = 2000;

        public override void initialize()
        {
            base.initialize();
            // Every property here shares category "01_CSubZone" and is flagged as affecting the
            // result.
            var clutterClass = new CComboBoxProperty("ClutterClass", this, "_ClutterClass")
            {
                DisplayName = Resources.ClutterClass,
                ToolTip = Resources.ClutterClassToolTip,
                Category = "01_CSubZone",
                isInReport = true,
                isAffectsTheResult = true
            };

            // Each item maps its localized text to the enum's int value, which is the value stored
            // in _ClutterClass.
            clutterClass.Items.Add(Resources.ClutterClass1, (int)EClutterClass.Open);
            clutterClass.Items.Add(Resources.ClutterClass2, (int)EClutterClass.LowGrowingandScientificPlants);
            clutterClass.Items.Add(Resources.ClutterClass3, (int)EClutterClass.ClutterClassesForest);
            clutterClass.Items.Add(Resources.ClutterClass4, (int)EClutterClass.DenseForest);
            addProperty(clutterClass);

            var groundType = new CComboBoxProperty("GroundType", this, "_GroundType")
            {
                DisplayName = Resources.GroundType,
                ToolTip = Resources.GroundTypeToolTip,
                Category = "01_CSubZone",
                isInReport = true,
                isAffectsTheResult = true,
                OnChange = _ =>
                {
                    UpdatePropertiesCondition();
                    if (IsChangeNotificationEnabled)
                        MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                }
            };

            groundType.Items.Add(Resources.RawGround, (int)EGroundType.RawGround);
            groundType.Items.Add(Resources.ClearGround, (int)EGroundType.ClearGround);
            groundType.Items.Add(Resources.Concrete, (int)EGroundType.Concrete);
            groundType.Items.Add(Resources.UserDefinedGroundType, (int)EGroundType.UserDefinedGroundType);
            addProperty(groundType);

            // The four numeric properties start hidden and out of the report.
            // UpdatePropertiesCondition reveals them for the user-defined ground type. Allowed
            // ranges are 1–300 here, 1–10000 for PanRo, 100–5000 for PanC and 0.1–10 for
            // PanLambda.
            var flowingRate = new CDoubleProperty("FlowingRate", this, "_FlowingRate")
            {
                DisplayName = Resources.FlowingRate,
                Category = "01_CSubZone",
                isInReport = false,
                IsVisible = false,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muPerMeter,
                MinValue = 1.0,
                MaxValue = 300.0,
                isAffectsTheResult = true
            };
            addProperty(flowingRate);

            var PanRo = new CDoubleProperty("PanRo", this, "_PanRo")
            {
                DisplayName = Resources.PanRo,
                Category = "01_CSubZone",
                isInReport = false,
                IsVisible = false,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muKgPerM3,
                MinValue = 1.0,
                MaxValue = 10000.0,
                isAffectsTheResult = true
            };
            addProperty(PanRo);

            var PanC = new CDoubleProperty("PanC", this, "_PanC")
            {
                DisplayName = Resources.PanC,
                Category = "01_CSubZone",
                isInReport = false,
                IsVisible = false,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muJPerKgK,
                MinValue = 100.0,
                MaxValue = 5000.0,
                isAffectsTheResult = true
            };
            addProperty(PanC);

            var PanLambda = new CDoubleProperty("PanLambda", this, "_PanLambda")
            {
                DisplayName = Resources.PanLambda,
                Category = "01_CSubZone",
                isInReport = false,
                IsVisible = false,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muWattPerMeterK,
                MinValue = 0.1,
                MaxValue = 10.0,
                isAffectsTheResult = true
            };
            addProperty(PanLambda);
        }

        public EClutterClass ClutterClass
        {
            get { return (EClutterClass)_ClutterClass.Value; }
            // The setter writes the field directly with localized text. GroundType, by contrast,
            // goes through setPropertyValue with the property name.
            set { _ClutterClass = new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value); }
        }

        public EGroundType GroundType
        {
            get { return (EGroundType)_GroundType.Value; }
            set { setPropertyValue("GroundType", new KeyValuePair<string, int>(((EGroundType?)value).ToLocalizedString(), (int)value)); }
        }

        /// <summary>
        /// The getter ignores _FlowingRate unless the ground is user-defined; Concrete, for
        /// example, always gives 150. The setter always stores the value, but it is only read back
        /// in the user-defined case.
        /// </summary>
        public double FlowingRate
        {
            get
            {
                switch (GroundType)
                {
                    case EGroundType.RawGround:
                        return 5;

                    case EGroundType.ClearGround:
                        return 20;

                    case EGroundType.Concrete:
                        return 150;

                    case EGroundType.UserDefinedGroundType:
                        return _FlowingRate;
                        
                    default:
                        // Any int that is not one of the four listed ground types ends up here.
                        throw new ArgumentException();
                }
            }
            set { _FlowingRate = value; }
        }

        /// <summary>
        /// RawGround and ClearGround share 1.5 and Concrete gives 1.8.
        /// </summary>
        public double PanLambda
        {
            get
            {
                switch (GroundType)
                {
                    case EGroundType.RawGround:
                    case EGroundType.ClearGround:
                        return 1.5;

                    case EGroundType.Concrete:
                        return 1.8;
                        
                    case EGroundType.UserDefinedGroundType:
                        return _PanLambda;

                    default:
                        throw new ArgumentException();
                }
            }
            set { _PanLambda = value; }
        }

        /// <summary>
        /// RawGround and ClearGround share 2000 and Concrete gives 1040.
        /// </summary>
        public double PanC
        {
            get
            {
                switch (GroundType)
                {
                    case EGroundType.RawGround:
                    case EGroundType.ClearGround:
                        return 2000;

                    case EGroundType.Concrete:
                        return 1040;

                    case EGroundType.UserDefinedGroundType:
                        return _PanC;

                    default:
                        throw new ArgumentException();
                }
            }
            set { _PanC = value; }
        }

        /// <summary>
        /// RawGround and ClearGround share 2000 and Concrete gives 2280.
        /// </summary>
        public double PanRo
        {
            get
            {
                switch (GroundType)
                {
                    case EGroundType.RawGround:
                    case EGroundType.ClearGround:
                        return 2000;

                    case EGroundType.Concrete:
                        return 2280;

                    case EGroundType.UserDefinedGroundType:
                        return _PanRo;

                    default:
                        throw new ArgumentException();
                }
            }
            set { _PanRo = value; }
        } 
        #endregion

        #region methods
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            base.UpdatePropertiesCondition(bWithChilds);

            // вычислить значение enabled для каждого свойства
            bool en = (GroundType == EGroundType.UserDefinedGroundType);

            IProperty property;

            // свойство "flowingRate"
            property = getProperty("FlowingRate");
            // Visibility and report inclusion are set together. A missing property, where
            // getProperty returns null, is simply skipped.
            if (property != null) property.IsVisible = property.isInReport = en;

            // свойство "PanC"
            property = getProperty("PanC");
            if (property != null) property.IsVisible = property.isInReport = en;

            // свойство "PanLambda"
            property = getProperty("PanLambda");
            if (property != null) property.IsVisible = property.isInReport = en;

            // свойство "PanRo"
            property = getProperty("PanRo");
            if (property != null) property.IsVisible = property.isInReport = en;
        }
        #endregion
    }
}
