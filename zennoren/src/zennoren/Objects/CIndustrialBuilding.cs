/*
 * Models a building zone that stores a wall height, computes a potential fire risk for the
 * building and draws the building as an extruded polygon in the 3D scene. initialize registers the
 * editable inputs as properties bound to fields. The change handlers of the risk inputs rerun
 * CalculatePotentialRisk, which overwrites the shared fields Qfire, E, D, L and
 * _PotentialRiskInBuilding and rebuilds the LaTeX report held in _latex. In a calculation run,
 * PrepareCalculationPoints must come before Calculate, because Calculate adds the building risk
 * only at the mesh indices that PrepareCalculationPoints stored in CalcPoints. Scene objects are
 * rebuilt as a whole by RecreateEntity, which clears the old entities, creates the wall polygon
 * and the optional 3D model, and adds them to the scene again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using telrara;
using telrara.Buses;
using telrara.Common;
using telrara.Objects;
using telrara.Objects.Properties;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LaTeX;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Zones;
using zennoren.Objects.Properties;
using zennoren.Objects.Zones;
using zennoren.Properties;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects
{

    /// <summary>
    /// Combines the polygon-zone behaviour of its base with a single risk value for the whole
    /// building. That value is the same over the whole footprint, so every calculation point inside
    /// the polygon receives the same amount.
    /// </summary>
    public class CIndustrialBuilding : CIndustrialPolygonZone, IIndustrialBuilding
    {
        /// <summary>
        /// Wall extrusion height in metres, edited through the Height property within 1..100.
        /// CreateEntity draws nothing when this value is NaN.
        /// </summary>
        protected double _Height = 4.0;

        /// <summary>
        /// Master switch for the risk calculation. While it is false, CalculatePotentialRisk leaves
        /// _PotentialRiskInBuilding unchanged and the report empty.
        /// </summary>
        protected bool _IsPotentialRiskCalculated = false;
        protected double _PotentialRiskInBuilding = 0.0;

        /// <summary>
        /// Yearly fire frequency Q. It is used as entered while IsQfireCalculated is false.
        /// Otherwise it is recomputed from the statistics entry for QfireBuildingType and the floor
        /// area AllRoomsSquare.
        /// </summary>
        protected double Qfire = 0.022;
        protected bool IsQfireCalculated = false;
        protected double AllRoomsSquare = 1000;
        protected int QfireBuildingType = 100;

        /// <summary>
        /// While IsDCalculated is true (the default), D is rebuilt from the four device options,
        /// SystemDependencies and Ddr; while it is false, the stored D is used as is. Each option
        /// field counts as an absent device when it is 0 and as a present device for any other
        /// value.
        /// </summary>
        protected bool IsDCalculated = true;
        protected double D = 0.64;
        protected int DaupOption;
        protected int DpdzOption;
        /// <summary>
        /// Holds the label and the integer value of a BuildingSystemDependencies member. Only the
        /// integer Value is read by the calculation switch.
        /// </summary>
        protected KeyValuePair<string, int> SystemDependencies = new KeyValuePair<string, int>(BuildingSystemDependenciesExt.ToLocalizedString(BuildingSystemDependencies.SmokeParallel), (int)BuildingSystemDependencies.SmokeParallel);
        /// <summary>
        /// Probability for other fire safety means, limited to 0..1 by its property. Values above 0
        /// are combined with D as one more independent parallel system.
        /// </summary>
        protected double Ddr = 0.0;
        protected int DspsOption = 1;
        protected int DsoueOption = 1;

        /// <summary>
        /// Evacuation probability E. It is computed from the three time fields while
        /// IsEvacCalculated is true; otherwise the entered value is used.
        /// </summary>
        protected double E = 0.999;
        protected bool IsEvacCalculated = false;
        protected KeyValuePair<string, int> EvacFormulaOption = new KeyValuePair<string, int>(EvacFormulaExt.ToLocalizedString(EvacFormula.Simple), (int)EvacFormula.Simple);
        /// <summary>
        /// Times in seconds: Tevacstart is the delay until evacuation starts, Tevac the evacuation
        /// time, and Tbl the time until escape routes are blocked. With these defaults the simple
        /// formula gives 0.8·120 = 96 ≥ 60 + 30, so E = 0.999.
        /// </summary>
        protected double Tevacstart = 30.0;
        protected double Tevac = 60.0;
        protected double Tbl = 120.0;

        /// <summary>
        /// Read only by the complex evacuation formula. Trained staff sets sigma1 to 0.1·Tevac;
        /// otherwise sigma1 is 0.3·Tevac.
        /// </summary>
        protected bool IsTrainedStaff = true;

        /// <summary>
        /// Chooses the exit probability S: 0.03 when true, 0.001 when false.
        /// </summary>
        protected bool IsExitsExists = false;

        /// <summary>
        /// Conditional probability of harm from the last risk calculation, (1 − E)(1 − S)(1 − D).
        /// </summary>
        protected double L;

        /// <summary>
        /// Extruded wall polygon placed inside _block. It is owned here and disposed in both
        /// ClearEntity and Destroy.
        /// </summary>
        private Entity _wallsEntity;
        /// <summary>
        /// Set by CreateEntity when an override 3D model is created. It decides whether the walls
        /// may be hidden and whether the block takes the object colour.
        /// </summary>
        private bool _exist3DModel;

        /// <summary>
        /// Report text. Each CalculatePotentialRisk call rebuilds it from scratch, and LatexCode
        /// exposes it.
        /// </summary>
        protected StringBuilder _latex = new StringBuilder();

        /// <summary>
        /// Runs base.initialize first, then registers this object's properties. Each property is
        /// tied to the field whose name is passed as a string, so renaming a field means changing
        /// that string too. Finally it removes two inherited properties.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            // Edits _Height in metres within 1..100. OnChange reruns the geometry handling on
            // every change, while a scene redraw is requested only for user edits.
            CDoubleProperty numberOfFloorsProperty = new CDoubleProperty("Height", this, "_Height")
            {
                DisplayName = zennoren.Properties.Resources.Height,
                Category = "10_Calc",
                isInReport = true,
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                MinValue = 1,
                MaxValue = 100,
            };
            numberOfFloorsProperty.OnChange = o => OnGeometryChange();
            numberOfFloorsProperty.OnChangedByUser = o => MessageBus.sendMessage(MessageDefinitions.RedrawScene);
            addProperty(numberOfFloorsProperty);

            // Hidden flag for the whole risk calculation. A user toggle first updates property
            // visibility and then recalculates, so the grid and the results change together before
            // the two bus messages go out.
            CBoolProperty isPotentialRiskCalculatedProperty = new CBoolProperty("IsPotentialRiskCalculated", this, "_IsPotentialRiskCalculated")
            {
                IsVisible = false,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    UpdatePropertiesCondition();
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                }
            };
            addProperty(isPotentialRiskCalculatedProperty);
            // Shows the building risk in scientific format with three decimals. It is paired with
            // the flag property, which decides whether CalculatePotentialRisk fills the value.
            CDoublePropertyWithCalc potentialRiskInBuildingProperty = new CDoublePropertyWithCalc("PotentialRiskInBuilding", this, "_PotentialRiskInBuilding", isPotentialRiskCalculatedProperty)
            {
                Category = "10_Calc",
                DisplayName = zennoren.Properties.Resources.PotentialRisk,
                ToolTip = zennoren.Properties.Resources.PotentialRiskInBuilding,
                Format = "e3",
                MeasureUnit = telrara.Properties.Resources.muPerYear,
                MinValue = 0.0,
                isAffectsTheResult = true,
                isInReport = true
            };
            addProperty(potentialRiskInBuildingProperty);

            // Hidden flag that switches Q between the entered value and the value derived from the
            // table. It follows the same order as the other flags: update visibility, recalculate,
            // then notify.
            CBoolProperty isQfireCalculatedProperty = new CBoolProperty("IsQfireCalculated", this, "IsQfireCalculated")
            {
                IsVisible = false,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    UpdatePropertiesCondition();
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                }
            };
            addProperty(isQfireCalculatedProperty);
            CDoublePropertyWithCalc QfireProperty = new CDoublePropertyWithCalc("Qfire", this, "Qfire", isQfireCalculatedProperty)
            {
                Category = "20_Calc",
                DisplayName = zennoren.Properties.Resources.QjToolTip,
                Format = "0.######",
                MeasureUnit = telrara.Properties.Resources.muPerYear,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            addProperty(QfireProperty);
            CDoubleProperty AllRoomsSquareProperty = new CDoubleProperty("AllRoomsSquare", this, "AllRoomsSquare")
            {
                Category = "20_Calc",
                DisplayName = zennoren.Properties.Resources.AllRoomsSquare,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muM2,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            addProperty(AllRoomsSquareProperty);
            // Integer key into QfireStatistics.Data, chosen through a dedicated editor.
            // CalculatePotentialRisk casts it to QfireStatDataInd, and its size also picks the
            // table caption in the report.
            var QfireBuildingTypeProperty = new CIntProperty("QfireBuildingType", this, "QfireBuildingType")
            {
                Category = "20_Calc",
                DisplayName = zennoren.Properties.Resources.QfireBuildingType,
                EditorType = ", zennoren.Controls.PropertyEditors.QfireBuildingTypeEditor",
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            addProperty(QfireBuildingTypeProperty);


            // Hidden flag that decides whether D is computed from the devices or taken from the D
            // property.
            CBoolProperty isDCalculatedProperty = new CBoolProperty("IsDCalculated", this, "IsDCalculated")
            {
                IsVisible = false,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    UpdatePropertiesCondition();
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                }
            };
            addProperty(isDCalculatedProperty);
            var DProperty = new CDoublePropertyWithCalc("D", this, "D", isDCalculatedProperty)
            {
                Category = "20_Calc",
                DisplayName = "Dn",
                Format = "0.######",
                ToolTip = zennoren.Properties.Resources.DnToolTip,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            addProperty(DProperty);

            // Item values are BuildingSystemDependencies members cast to int.
            // CalculatePotentialRisk switches on that value and throws for any other value.
            CComboBoxProperty systemDependenciesProperty = new CComboBoxProperty("SystemDependencies", this, "SystemDependencies")
            {
                Category = "20_Calc",
                DisplayName = zennoren.Properties.Resources.SystemDependencies,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            systemDependenciesProperty.Items.Add(BuildingSystemDependenciesExt.ToLocalizedString(BuildingSystemDependencies.Serial), (int)BuildingSystemDependencies.Serial);
            systemDependenciesProperty.Items.Add(BuildingSystemDependenciesExt.ToLocalizedString(BuildingSystemDependencies.SmokeParallel), (int)BuildingSystemDependencies.SmokeParallel);
            systemDependenciesProperty.Items.Add(BuildingSystemDependenciesExt.ToLocalizedString(BuildingSystemDependencies.FireSensorParallel), (int)BuildingSystemDependencies.FireSensorParallel);
            systemDependenciesProperty.Items.Add(BuildingSystemDependenciesExt.ToLocalizedString(BuildingSystemDependencies.SupressParallel), (int)BuildingSystemDependencies.SupressParallel);
            addProperty(systemDependenciesProperty);
            // The 0.8 and 0.9 coefficients in the OptionToValueFunc lambdas of the four device
            // properties are repeated as literals in CalculatePotentialRisk. A change to one must
            // be made in both places, or the editor and the report will show different values.
            CKoefficientProperty DspsProperty = new CKoefficientProperty("DspsOption", this, "DspsOption")
            {
                Category = "21_Devices",
                DisplayName = zennoren.Properties.Resources.Dsps,
                EditorType = ", zennoren.Controls.PropertyEditor.KoefficientPropertyEditor",
                WidthEditField = 50,
                ToolTip = zennoren.Properties.Resources.DspsToolTip,
                OptionToValueFunc = option => option > 0 ? 0.8 : 0.0,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            addProperty(DspsProperty);
            CKoefficientProperty DsoueProperty = new CKoefficientProperty("DsoueOption", this, "DsoueOption")
            {
                Category = "21_Devices",
                DisplayName = zennoren.Properties.Resources.Dsoue,
                EditorType = ", zennoren.Controls.PropertyEditor.KoefficientPropertyEditor",
                WidthEditField = 50,
                ToolTip = zennoren.Properties.Resources.DsoueToolTip,
                OptionToValueFunc = option => option > 0 ? 0.8 : 0.0,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            addProperty(DsoueProperty);
            CKoefficientProperty DaupProperty = new CKoefficientProperty("DaupOption", this, "DaupOption")
            {
                Category = "21_Devices",
                DisplayName = zennoren.Properties.Resources.Daup,
                EditorType = ", zennoren.Controls.PropertyEditor.KoefficientPropertyEditor",
                WidthEditField = 50,
                ToolTip = zennoren.Properties.Resources.DaupToolTip,
                OptionToValueFunc = option => option > 0 ? 0.9 : 0.0,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            addProperty(DaupProperty);
            CKoefficientProperty DpdzProperty = new CKoefficientProperty("DpdzOption", this, "DpdzOption")
            {
                Category = "21_Devices",
                DisplayName = zennoren.Properties.Resources.Dpdz,
                EditorType = ", zennoren.Controls.PropertyEditor.KoefficientPropertyEditor",
                WidthEditField = 50,
                ToolTip = zennoren.Properties.Resources.DpdzToolTip,
                OptionToValueFunc = option => option > 0 ? 0.8 : 0.0,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            addProperty(DpdzProperty);
            // Plain probability in 0..1 rather than an on/off option. CalculatePotentialRisk
            // applies it only when it is greater than 0.
            CDoubleProperty DdrProperty = new CDoubleProperty("Ddr", this, "Ddr")
            {
                Category = "21_Devices",
                DisplayName = zennoren.Properties.Resources.Ddr,
                MinValue = 0.0,
                MaxValue = 1.0,
                WidthEditField = 50,
                ToolTip = zennoren.Properties.Resources.DdrToolTip,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            addProperty(DdrProperty);

            // Hidden flag that chooses between a computed E and an entered E.
            CBoolProperty isEvacCalculatedProperty = new CBoolProperty("IsEvacCalculated", this, "IsEvacCalculated")
            {
                IsVisible = false,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    UpdatePropertiesCondition();
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                }
            };
            addProperty(isEvacCalculatedProperty);
            var EProperty = new CDoublePropertyWithCalc("E", this, "E", isEvacCalculatedProperty)
            {
                Category = "24_Evac",
                DisplayName = zennoren.Properties.Resources.EvacuationProbability,
                Format = "0.####",
                WidthEditField = 50,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            addProperty(EProperty);
            // Changing the formula also calls UpdatePropertiesCondition, because IsTrainedStaff is
            // shown only for the complex formula.
            CComboBoxProperty EvacFormulaOptionProperty = new CComboBoxProperty("EvacFormulaOption", this, "EvacFormulaOption")
            {
                Category = "24_Evac",
                DisplayName = zennoren.Properties.Resources.EvacFormula,
                WidthEditField = 150,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    UpdatePropertiesCondition();
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            EvacFormulaOptionProperty.Items.Add(EvacFormulaExt.ToLocalizedString(EvacFormula.Simple), (int)EvacFormula.Simple);
            EvacFormulaOptionProperty.Items.Add(EvacFormulaExt.ToLocalizedString(EvacFormula.Complex), (int)EvacFormula.Complex);
            addProperty(EvacFormulaOptionProperty);
            // Time inputs are kept non-negative. A Tevacstart of 0 never reaches the division in
            // the simple formula: 0.8·Tbl is then either ≥ Tevac, giving 0.999, or < Tevac, giving
            // 0.001.
            CDoubleProperty TevacstartProperty = new CDoubleProperty("Tevacstart", this, "Tevacstart")
            {
                Category = "24_Evac",
                DisplayName = zennoren.Properties.Resources.TevacstartToolTip,
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                MinValue = 0,
                WidthEditField = 50,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            addProperty(TevacstartProperty);
            CDoubleProperty TevacProperty = new CDoubleProperty("Tevac", this, "Tevac")
            {
                Category = "24_Evac",
                DisplayName = zennoren.Properties.Resources.TevacToolTip,
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                MinValue = 0,
                WidthEditField = 50,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            addProperty(TevacProperty);
            CDoubleProperty TblProperty = new CDoubleProperty("Tbl", this, "Tbl")
            {
                Category = "24_Evac",
                DisplayName = zennoren.Properties.Resources.TblToolTip,
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                MinValue = 0,
                WidthEditField = 50,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            addProperty(TblProperty);

            // Changes the result only through sigma1 of the complex evacuation formula.
            CBoolProperty IsTrainedStaffProperty = new CBoolProperty("IsTrainedStaff", this, "IsTrainedStaff")
            {
                Category = "24_Evac",
                DisplayName = zennoren.Properties.Resources.IsTrainedStaff,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            addProperty(IsTrainedStaffProperty);

            // Feeds only S in CalculatePotentialRisk.
            CBoolProperty IsExitsExistsProperty = new CBoolProperty("IsExitsExists", this, "IsExitsExists")
            {
                Category = "24_Evac",
                DisplayName = zennoren.Properties.Resources.IsExitsExists,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    CalculatePotentialRisk();
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                },
            };
            addProperty(IsExitsExistsProperty);

            _order = 1;
            //Override 3d model
            var Override3DModelProperty = new CComboBoxFileListProperty("Override3DModel", this, "_Override3DModel")
            {
                DisplayName = "Модель 3D",
                Category = "01_3DModelAndColor",
                Order = 1,
                WidthEditField = 150,
                Path = Path.Combine(ConfigBus.getParameter<string>("Library3DModelsFolder", ParameterBus.getParameter<string>("Library3DModelsFolder")), "Other"),
                SearchPattern = "*.obj",
                StaticValues = new List<string>() { telrara.Properties.Resources.NoValue },
                OnChangedByUser = o =>
                {
                    UpdateEntities();
                    MessageBus.sendMessage(MessageDefinitions.RedrawScene);
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyReloaded, this);
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                },
            };
            // The model list comes from the Other subfolder of the Library3DModelsFolder setting,
            // read from ConfigBus with the ParameterBus value as fallback, filtered to .obj files
            // and with a no-value entry added. _Override3DModel is set to that entry right after
            // the property is added.
            addProperty(Override3DModelProperty);
            _Override3DModel = telrara.Properties.Resources.NoValue;

            var Override3DModelColorProperty = new CBoolProperty("Override3DModelColor", this, "_Override3DModelColor")
            {
                DisplayName = "Применить цвет к 3D Модели",
                Category = "01_3DModelAndColor",
                Order = 2,
                OnChangedByUser = o =>
                {
                    UpdateEntities();
                    MessageBus.sendMessage(MessageDefinitions.RedrawScene);
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyReloaded, this);
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                },
            };
            // The colour override takes effect only when a 3D model was actually created; see
            // AddToScene.
            addProperty(Override3DModelColorProperty);

            //Location3DModel
            var Location3DModelProperty = new CPoint3DProperty("Location3DModel", this, "_Location3DModel")
            {
                IsVisible = false,
                isAffectsTheResult = true,
                OnChange = o => OnGeometryChange(),
            };
            // Hidden position and rotation of the 3D model. Their changes rerun the geometry
            // handling, not the risk calculation.
            addProperty(Location3DModelProperty);
            var Orientation3DModelProperty = new CDoubleProperty("Orientation3DModel", this, "_Orientation3DModel")
            {
                IsVisible = false,
                OnChange = o => OnGeometryChange(),
            };
            addProperty(Orientation3DModelProperty);

            // Removes two properties that base.initialize registers, so these calls must stay
            // after it.
            removeProperty("ClutterClass");
            removeProperty("GroundType");
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override string getDefaultName()
        {
            return zennoren.Properties.Resources.IndustrialBuilding;
        }

        public override string ImageName
        {
            get
            {
                return "IndustrialBuilding.png";
            }
        }

        /// <summary>
        /// Rebuilds the report and, while risk calculation is on, derives Q, then E, then S, then
        /// D, then L, and stores P = Q·L. Steps set to manual keep their entered values and only
        /// report them. With defaults (Q 0.022 entered, E 0.999 entered, S 0.001, D computed as
        /// 0.64), L = 0.001·0.999·0.36 ≈ 0.00036 and P ≈ 7.9e-6 per year.
        /// </summary>
        private void CalculatePotentialRisk()
        {
            // Clearing first leaves the report empty whenever the master flag is off.
            _latex.Clear();
            if (IsPotentialRiskCalculated)
            {
                _latex.AddParagraph(@"Величина потенциального пожарного риска в здании определена по формуле~(4) Методики:");
                _latex.AddEquation($@"P = Q \cdot L,");
                _latex.AddParagraph(@"где $Q$ -- частота реализации в течение года сценария пожара в здании;");
                _latex.AddParagraph(@"$L$ -- условная вероятность поражения человека при его нахождении в помещении (здании) при реализации сценария пожара.");

                string QfireStr, QfireValStr;
                string EStr;
                double S;
                string DStr;
                string LStr;

                // The table entry gives a coefficient in Item1 and an exponent in Item2, and the
                // exponent picks the formula. Exactly 1 gives the linear a1·F, exactly 0 a
                // constant Q, and any other value the power law a·F^b.
                if(IsQfireCalculated)
                {
                    var data = QfireStatistics.Data[(QfireStatDataInd)QfireBuildingType];
                    if(data.Item2 == 1.0)
                    {
                        // Worked case: Item1 = 4e-5 and AllRoomsSquare = 1000 give Q = 0.04 per
                        // year.
                        Qfire = data.Item1 * AllRoomsSquare;
                        this.StrF(nameof(Qfire), out QfireStr, out QfireValStr);
                        var a1Str = data.Item1.ToStringScientific().ToLatexEquationString();
                        var FStr = AllRoomsSquare.ToString("0.#").ToLatexEquationString();
                        _latex.AddParagraph($"Частота возникновения пожара в здании:");
                        _latex.AddEquation($@"Q = a_1 \cdot F = {a1Str} \cdot {FStr} = {QfireValStr},");
                        _latex.AddParagraph($@"где $a_1$ -- удельная частота возникновения пожара в здании, {telrara.Properties.Resources.muPerYearPerMeterSquare} ({QfireStatDataTable.Table1Caption}, «{QfireStatistics.ToLocalizedString((QfireStatDataInd)QfireBuildingType)}»);");
                        _latex.AddParagraph($"$F$ -- площадь всех помещений здания, {telrara.Properties.Resources.muM2}.");
                    }
                    else if (data.Item2 == 0.0)
                    {
                        // Exponent 0: Q is the table value itself, and AllRoomsSquare is ignored.
                        Qfire = data.Item1;
                        this.StrF(nameof(Qfire), out QfireStr, out QfireValStr);
                        _latex.AddParagraph($"Частота возникновения пожара в здании составляет ${QfireValStr}$ ({QfireStatDataTable.Table3Caption}, «{QfireStatistics.ToLocalizedString((QfireStatDataInd)QfireBuildingType)}»).");
                    }
                    else
                    {                        
                        // Worked case: a = 0.0003, b = 0.5 and F = 10000 give Q = 0.0003·100 =
                        // 0.03. Keys below 400 cite Table2Caption in the report; others cite
                        // Table4Caption.
                        Qfire = data.Item1 * Math.Pow(AllRoomsSquare, data.Item2);
                        this.StrF(nameof(Qfire), out QfireStr, out QfireValStr);
                        var aStr = data.Item1.ToString("0.######").ToLatexEquationString();
                        var bStr = data.Item2.ToString("0.######").ToLatexEquationString();
                        var FStr = AllRoomsSquare.ToString("0.#").ToLatexEquationString();
                        string tableCaption = QfireBuildingType < 400 ? QfireStatDataTable.Table2Caption : QfireStatDataTable.Table4Caption;
                        _latex.AddParagraph($"Частота возникновения пожара в здании:");
                        _latex.AddEquation($@"Q = a \cdot F^b = {aStr} \cdot {FStr}^{{{bStr}}} = {QfireValStr},");
                        _latex.AddParagraph($@"где $a$, $b$ -- константы ({tableCaption}, «{QfireStatistics.ToLocalizedString((QfireStatDataInd)QfireBuildingType)}»);");
                        _latex.AddParagraph($"$F$ -- площадь всех помещений здания, {telrara.Properties.Resources.muM2}.");
                    }
                }
                else
                {
                    // Manual Q: nothing is recomputed, and the entered value is only formatted
                    // into the report.
                    this.StrF(nameof(Qfire), out QfireStr, out QfireValStr);
                    _latex.AddParagraph($"Частота возникновения пожара в здании составляет ${QfireValStr}$.");
                }
                

                if (IsEvacCalculated)
                {
                    this.StrF(nameof(Tbl), out string tblStr, out string tblValStr);
                    this.StrF(nameof(Tevac), out string TevacStr, out string TevacValStr);
                    this.StrF(nameof(Tevacstart), out string TevacstartStr, out string TevacstartValStr);
                    // Both evacuation formulas overwrite E, so an E entered earlier is lost while
                    // IsEvacCalculated stays true.
                    if (EvacFormulaOption.Value == (int)EvacFormula.Complex)
                    {
                        // sigma2 is fixed at 0, so gamma reduces to (0.8·Tbl − Tevac −
                        // Tevacstart)/sigma1. With defaults and trained staff, sigma1 = 6 and
                        // gamma = (96 − 60 − 30)/6 = 1. A Tevac of 0 makes sigma1 and the
                        // denominator 0, so gamma becomes infinite or NaN under double arithmetic.
                        double sigma1 = IsTrainedStaff ? 0.1 * Tevac : 0.3 * Tevac;
                        double sigma2 = 0;

                        double gamma = (0.8 * Tbl - Tevac - Tevacstart) / Math.Sqrt(Math.Pow(sigma1, 2) + Math.Pow(sigma2, 2));
                        var gammaStr = gamma.ToString("0.###").ToLatexEquationString();

                        // E = 1 − NormalCDF(−gamma), matching the integral printed in the report.
                        // A larger time margin raises gamma and moves E toward 1.
                        var tmp = zennoren.CalcHelperDLL.NormalCDF(-gamma);
                        E = 1.0 - tmp;
                        EStr = E.ToStringEx("0.######").ToLatexEquationString();
                        // When E rounds to "1" at six decimals, the report writes it as (1 −
                        // complement), which keeps the small remainder visible in the L equation.
                        if (EStr == "1")
                        {
                            EStr = (1.0 - E).ToStringEx("0.#").ToLatexEquationString();
                            EStr = $"(1 - {EStr})";
                        }

                        string sigma1Str = sigma1.ToString("0.##").ToLatexEquationString();
                        string sigma1Str2 = sigma1Str + @"~\text{" + telrara.Properties.Resources.muSeconds + "}";
                        string sigma2Str = "0";

                        _latex.AddParagraph(@"Вероятность эвакуации людей по эвакуационным путям из помещений категорий В3, В4, Г и Д по пожарной опасности, входящих в состав зданий или пожарных отсеков, площадь которых соответствует требованиям нормативных документов по пожарной безопасности допускается рассчитывать по формулам (7), (8) Методики:");
                        _latex.AddEquation($@"E = 1 - \frac{{1}}{{\sqrt{{2\pi}}}} \int_{{-\infty}}^{{-\gamma}} \exp\left(\frac{{-x^2}}{{2}}\right) dx = {EStr};");
                        _latex.AddEquation($@"\gamma = \frac{{0{{,}}8 \cdot t_{{бл.}} - t_{{p.}} - t_{{н.э.}}}}{{\sqrt{{\sigma_1^2 + \sigma_2^2}}}} = \frac{{0{{,}}8 \cdot {tblStr} - {TevacStr} - {TevacstartStr}}}{{\sqrt{{{sigma1Str}^2 + {sigma2Str}^2}}}} = {gammaStr};");
                        _latex.AddParagraph($@"где $t_{{бл.}} = {tblValStr}$ -- время блокирования эвакуационных путей;");
                        _latex.AddParagraph($@"$t_{{р.}} = {TevacValStr}$ -- расчетное время эвакуации людей из помещения (здания);");
                        _latex.AddParagraph($@"$t_{{н.э.}} = {TevacstartValStr}$ -- интервал времени от начала пожара до начала эвакуации людей;");
                        if (IsTrainedStaff)
                        {
                            _latex.AddParagraph($@"$\sigma_1 = {sigma1Str2}$ -- стандартное отклонение расчетного времени эвакуации людей. Для зданий, в которых допускается нахождение только обученного персонала, с которым регулярно проводятся тренировки по действиям при возникновении пожароопасных ситуаций и пожаров, принимается равным $0{{,}}1 \cdot t_{{р.}}$;");
                        }
                        else
                        {
                            _latex.AddParagraph($@"$\sigma_1 = {sigma1Str2}$ -- стандартное отклонение расчетного времени эвакуации людей. Для зданий, в которых допускается нахождение не только обученного персонала, принимается равным $0{{,}}3 \cdot t_р.$;");
                        }
                        _latex.AddParagraph($@"$\sigma_2 = {sigma2Str}$ -- при выборе в качестве расчетного для здания (помещения) одного наиболее неблагоприятного сценария пожара принимается равным нулю.");
                    }
                    else
                    {
                        // Piecewise with t = 0.8·Tbl: E = 0.999 when t ≥ Tevac + Tevacstart, 0.001
                        // when t ≤ Tevac, and (t − Tevac)/Tevacstart in between. Worked case: Tbl
                        // 90, Tevac 60, Tevacstart 30 give t = 72 and E = 12/30 = 0.4.
                        double tblFactor = 0.8 * Tbl;
                        if (tblFactor >= (Tevac + Tevacstart))
                        {
                            E = 0.999;
                        }
                        else if (tblFactor <= Tevac)
                        {
                            E = 0.001;
                        }
                        else
                        {
                            E = (tblFactor - Tevac) / Tevacstart;
                        }
                        _latex.AddParagraph(@"Вероятность эвакуации людей по эвакуационным путям из помещения (здания) определена по формуле (6) Методики:");
                        EStr = this.Str(nameof(E));
                        var equation = $@"E = \begin{{cases}} 0{{,}}999, & \text{{при }} t_{{p.}} + t_{{н.э.}} \leqslant 0{{,}}8 \cdot t_{{бл.}} \\ \frac{{0,8 \cdot t_{{бл.}} - t_{{p.}}}}{{t_{{н.э.}}}}, & \text{{при }} t_{{p.}} < 0{{,}}8 \cdot t_{{бл.}} < t_{{p.}} + t_{{н.э.}} \\ 0{{,}}001, & \text{{при }} t_{{p.}} \geqslant 0{{,}}8 \cdot t_{{бл.}} \end{{cases}}";
                        // A numeric result is added to the case equation only for the two boundary
                        // values. For the middle branch, the value appears in equation2 below.
                        if(E == 0.999 || E == 0.001)
                        {
                            equation += " = " + EStr;
                        }
                        equation += ",";
                        _latex.AddEquation(equation);
                        _latex.AddParagraph($@"где $t_{{бл.}} = {tblValStr}$ -- время блокирования эвакуационных путей;");
                        _latex.AddParagraph($@"$t_{{р.}} = {TevacValStr}$ -- расчетное время эвакуации людей из помещения (здания);");
                        _latex.AddParagraph($@"$t_{{н.э.}} = {TevacstartValStr}$ -- интервал времени от начала пожара до начала эвакуации людей.");
                        if (E != 0.999 && E != 0.001)
                        {
                            var equation2 = @"\frac{0,8 \cdot " + tblStr + " - " + TevacStr + "}{" + TevacstartStr + "} = " + EStr + ".";
                            _latex.AddEquation(equation2);
                        }
                    }
                }
                else
                {
                    // Manual E: the stored value is reported unchanged.
                    EStr = this.Str(nameof(E));
                    _latex.AddParagraph($@"Вероятность эвакуации людей по эвакуационным путям: $E = {EStr}$.");
                }

                // S is always derived from IsExitsExists and has no manual input.
                S = IsExitsExists ? 0.03 : 0.001;
                var sText = $@"Вероятность выхода людей, находящихся в помещении (здании), через аварийные или иные выходы при ";
                if (IsExitsExists)
                {
                    sText += "их наличии принимается равной 0,03.";
                }
                else
                {
                    sText += "их отсутствии принимается равной 0,001.";
                }
                _latex.AddParagraph(sText);

                if (IsDCalculated)
                {
                    // Any nonzero option counts as an installed device: 0.9 for Daup, 0.8 for the
                    // other three, and 0 when the option is 0.
                    var Daup = DaupOption == 0 ? 0.0 : 0.9;
                    var Dsps = DspsOption == 0 ? 0.0 : 0.8;
                    var Dsoue = DsoueOption == 0 ? 0.0 : 0.8;
                    var Dpdz = DpdzOption == 0 ? 0.0 : 0.8;
                    string DaupStr = Daup.ToString().ToLatexEquationString();
                    string DspsStr = Dsps.ToString().ToLatexEquationString();
                    string DsoueStr = Dsoue.ToString().ToLatexEquationString();
                    string DpdzStr = Dpdz.ToString().ToLatexEquationString();
                    // Column widths 0.2, 0.6 and 0.2 add up to 1. Each row shows the device
                    // tooltip, the localized BuildingSystemOptions text for the option value, and
                    // the coefficient used.
                    using (var table = _latex.NewTable("Вероятности эффективной работы технических средств по обеспечению пожарной безопасности помещения (здания) при пожаре", new[] { 0.2, 0.6, 0.2 }))
                    {
                        table.AddRow("Параметр", "Описание", "Значение");
                        table.AddRow("$D_{ауп}$", zennoren.Properties.Resources.DaupToolTip + ". \\par " + BuildingSystemOptionsExt.ToLocalizedString((BuildingSystemOptions)DaupOption), $"${DaupStr}$");
                        table.AddRow("$D_{спс}$", zennoren.Properties.Resources.DspsToolTip + ". \\par " + BuildingSystemOptionsExt.ToLocalizedString((BuildingSystemOptions)DspsOption), $"${DspsStr}$");
                        table.AddRow("$D_{соуэ}$", zennoren.Properties.Resources.DsoueToolTip + ". \\par " + BuildingSystemOptionsExt.ToLocalizedString((BuildingSystemOptions)DsoueOption), $"${DsoueStr}$");
                        table.AddRow("$D_{пдз}$", zennoren.Properties.Resources.DpdzToolTip + ". \\par " + BuildingSystemOptionsExt.ToLocalizedString((BuildingSystemOptions)DpdzOption), $"${DpdzStr}$");
                    }

                    _latex.AddParagraph($"{zennoren.Properties.Resources.SystemDependencies}: {BuildingSystemDependenciesExt.ToLocalizedString((BuildingSystemDependencies)SystemDependencies.Value)}.");
                    // Each case combines the device probabilities as independent serial or
                    // parallel subsystems. With defaults (Daup 0, Dsps 0.8, Dsoue 0.8, Dpdz 0),
                    // all four cases give 0.64. With all four devices present, Serial gives 1 −
                    // 0.1·0.2·0.36 = 0.9928, while SmokeParallel gives 1 − 0.1·0.232 = 0.9768.
                    switch (SystemDependencies.Value)
                    {
                        case (int)BuildingSystemDependencies.Serial:
                            D = 1.0 - (1.0 - Daup) * (1.0 - Dpdz) * (1.0 - Dsps * Dsoue);
                            DStr = this.Str(nameof(D));
                            _latex.AddEquation($@"D = 1 - (1 - D_{{ауп}}) \cdot (1 - D_{{пдз}}) \cdot (1 - D_{{спс}} \cdot D_{{соуэ}}) =");
                            _latex.AddEquation($@"= 1 - (1 - {DaupStr}) \cdot (1 - {DpdzStr}) \cdot (1 - {DspsStr} \cdot {DsoueStr}) = {DStr}.");
                            break;
                        case (int)BuildingSystemDependencies.SmokeParallel:
                            D = 1.0 - (1.0 - Daup) * (1.0 - Dsps * (1.0 - (1.0 - Dpdz) * (1.0 - Dsoue)));
                            DStr = this.Str(nameof(D));
                            _latex.AddEquation($@"D = 1 - (1 - D_{{ауп}}) \cdot \left[1 - D_{{спс}} \cdot \left(1 - (1 - D_{{пдз}}) \cdot (1 - D_{{соуэ}}\right) \right] =");
                            _latex.AddEquation($@"= 1 - (1 - {DaupStr}) \cdot \left[1 - {DspsStr} \cdot \left(1 - (1 - {DpdzStr}) \cdot (1 - {DsoueStr}\right) \right] = {DStr}.");
                            break;
                        case (int)BuildingSystemDependencies.FireSensorParallel:
                            D = 1.0 - (1.0 - Dpdz) * (1.0 - Dsps * (1.0 - (1.0 - Daup) * (1.0 - Dsoue)));
                            DStr = this.Str(nameof(D));
                            _latex.AddEquation($@"D = 1 - (1 - D_{{пдз}}) \cdot \left[1 - D_{{спс}} \cdot \left(1 - (1 - D_{{ауп}}) \cdot (1 - D_{{соуэ}}\right) \right] =");
                            _latex.AddEquation($@"= 1 - (1 - {DpdzStr}) \cdot \left[1 - {DspsStr} \cdot \left(1 - (1 - {DaupStr}) \cdot (1 - {DsoueStr}\right) \right] = {DStr}.");
                            break;
                        case (int)BuildingSystemDependencies.SupressParallel:
                            D = Dsps * (1.0 - (1.0 - Daup) * (1.0 - Dpdz) * (1.0 - Dsoue));
                            DStr = this.Str(nameof(D));
                            _latex.AddEquation($@"D = D_{{спс}} \cdot \left[1 - (1 - D_{{ауп}}) \cdot (1 - D_{{пдз}}) \cdot (1 - D_{{соуэ}}) \right] =");
                            _latex.AddEquation($@"= {DspsStr} \cdot \left[1 - (1 - {DaupStr}) \cdot (1 - {DpdzStr}) \cdot (1 - {DsoueStr}) \right] = {DStr}.");
                            break;
                        default:
                            // Any value outside the four cases throws ArgumentOutOfRangeException.
                            // This aborts the calculation after part of the report has already
                            // been written to _latex.
                            throw new ArgumentOutOfRangeException(nameof(SystemDependencies));
                    }
                    // Ddr joins as a parallel system: D = 0.64 and Ddr = 0.5 give 1 − 0.36·0.5 =
                    // 0.82. prevDStr keeps the text of D from before this update for the report.
                    if (Ddr > 0)
                    {
                        D = 1.0 - (1.0 - D) * (1.0 - Ddr);
                        string prevDStr = DStr;
                        DStr = this.Str(nameof(D));
                        string StrEq = this.Str(nameof(Ddr));
                        _latex.AddParagraph("С учетом вероятности эффективной работы других технических средств по обеспечению пожарной безопасности:");
                        _latex.AddEquation($@"D = 1 - (1 - {prevDStr}) \cdot (1 - {StrEq}) = {DStr}.");
                    }
                }
                else
                {
                    // Manual D: the stored value is reported unchanged.
                    DStr = this.Str(nameof(D));
                    _latex.AddParagraph($"Вероятность эффективной работы технических средств по обеспечению пожарной безопасности помещения (здания) при пожаре: $D = {DStr}$.");
                }

                // Each factor is the chance that one protection fails, so L falls when any of E, S
                // or D rises. Example: E 0.4, S 0.03, D 0.82 give 0.6·0.97·0.18 ≈ 0.105.
                L = (1.0 - E) * (1.0 - S) * (1.0 - D);
                LStr = L.ToStringEx("0.######").ToLatexEquationString();
                // Same rewrite as for E: a value that rounds to "1" is shown as (1 − complement).
                if(LStr == "1")
                {
                    LStr = (1.0 - L).ToStringEx("0.#").ToLatexEquationString();
                    LStr = $"(1 - {LStr})";
                }
                _latex.AddParagraph("Условная вероятность поражения человека:");
                string SStr6 = S.ToString("0.###").ToLatexEquationString();
                _latex.AddEquation($@"L = (1 - E) \cdot (1 - S) \cdot (1 - D) = (1 - {EStr}) \cdot (1 - {SStr6}) \cdot (1 - {DStr}) = {LStr}.");

                // Written to the field directly rather than through the property setter. Calculate
                // reads it right after this call.
                _PotentialRiskInBuilding = Qfire * L;
                string PotStr = this.StrF(nameof(PotentialRiskInBuilding));
                _latex.AddParagraph($"Величина потенциального пожарного риска в здании составляет $P = {QfireStr} \\cdot {LStr} = {PotStr}$.");
            }
        }

        /// <summary>
        /// After attachment to a parent, property visibility and the risk values are brought up to
        /// date.
        /// </summary>
        public override void afterSetParent()
        {
            base.afterSetParent();
            UpdatePropertiesCondition();
            CalculatePotentialRisk();
        }

        /// <summary>
        /// Runs the base rules first, then shows each risk input only while its controlling flags
        /// are on. Properties tied to a manual/computed flag appear only when that flag selects
        /// computation.
        /// </summary>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            base.UpdatePropertiesCondition(bWithChilds);
            var QfireProperty = getProperty("Qfire");
            if (QfireProperty != null)
                QfireProperty.IsVisible = IsPotentialRiskCalculated;

            var AllRoomsSquareProperty = getProperty("AllRoomsSquare");
            if (AllRoomsSquareProperty != null)
                AllRoomsSquareProperty.IsVisible = IsPotentialRiskCalculated && IsQfireCalculated;

            var QfireBuildingTypeProperty = getProperty(nameof(QfireBuildingType));
            if (QfireBuildingTypeProperty != null)
                QfireBuildingTypeProperty.IsVisible = IsPotentialRiskCalculated && IsQfireCalculated;

            var DProperty = getProperty("D");
            if (DProperty != null)
                DProperty.IsVisible = IsPotentialRiskCalculated;
            // The dependency scheme and the five device inputs are shown only when both the master
            // flag and IsDCalculated are on.
            foreach (var name in new[]
                {
                    nameof(SystemDependencies),
                    nameof(DaupOption),
                    nameof(DpdzOption),
                    nameof(DsoueOption),
                    nameof(DspsOption),
                    nameof(Ddr),
                })
            {
                var p = getProperty(name);
                p.IsVisible = IsPotentialRiskCalculated && IsDCalculated;                
            }

            var EProperty = getProperty("E");
            if (EProperty != null)
                EProperty.IsVisible = IsPotentialRiskCalculated;

            var EvacFormulaOptionProperty = getProperty(nameof(EvacFormulaOption));
            if (EvacFormulaOptionProperty != null)
                EvacFormulaOptionProperty.IsVisible = IsPotentialRiskCalculated && IsEvacCalculated;
            var TevacstartProperty = getProperty(nameof(Tevacstart));
            if (TevacstartProperty != null)
                TevacstartProperty.IsVisible = IsPotentialRiskCalculated && IsEvacCalculated;
            var TevacProperty = getProperty(nameof(Tevac));
            if (TevacProperty != null)
                TevacProperty.IsVisible = IsPotentialRiskCalculated && IsEvacCalculated;
            var TblProperty = getProperty(nameof(Tbl));
            if (TblProperty != null)
                TblProperty.IsVisible = IsPotentialRiskCalculated && IsEvacCalculated;
            // IsTrainedStaff is shown only for the complex formula, the only path that reads it.
            var TevacrominProperty = getProperty(nameof(IsTrainedStaff));
            if (TevacrominProperty != null)
                TevacrominProperty.IsVisible = IsPotentialRiskCalculated && IsEvacCalculated && (EvacFormulaOption.Value == (int)EvacFormula.Complex);
            var IsExitsExistsProperty = getProperty(nameof(IsExitsExists));
            if (IsExitsExistsProperty != null)
                IsExitsExistsProperty.IsVisible = IsPotentialRiskCalculated;
        }

        #region dimension

        /// <summary>
        /// The setter goes through setPropertyValue under the registered name "Height" rather than
        /// assigning _Height directly.
        /// </summary>
        public double Height
        {
            get
            {
                return _Height;
            }
            set
            {
                setPropertyValue("Height", value);
            }
        }

        /// <summary>
        /// Read-only here; the flag changes only through its bound property.
        /// </summary>
        public bool IsPotentialRiskCalculated
        {
            get
            {
                return _IsPotentialRiskCalculated;
            }
        }

        /// <summary>
        /// The setter stores the value without recalculating. The next CalculatePotentialRisk run
        /// with the master flag on overwrites it.
        /// </summary>
        public double PotentialRiskInBuilding
        {
            get
            {
                return _PotentialRiskInBuilding;
            }
            set
            {
                _PotentialRiskInBuilding = value;
            }
        }

        #endregion

        /// <summary>
        /// Clears the report, disposes the wall entity and drops the reference, and only then lets
        /// the base destroy itself.
        /// </summary>
        public override void Destroy()
        {
            Clear();
            if (_wallsEntity != null)
                EyeShotEntityHelper.DisposeAndRemove(_wallsEntity);
            _wallsEntity = null;
            base.Destroy();
        }
        /// <summary>
        /// Empties the report before the base clears its own state.
        /// </summary>
        public override void Clear()
        {
            _latex.Clear();
            base.Clear();
        }
        #region Implementation of ICalculatingObject

        /// <summary>
        /// Registers the polygon points in the mesh and records their indices. Nothing is awaited,
        /// so the task runs synchronously.
        /// </summary>
        public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            // AddPoint returns the mesh index of each polygon point. These indices are the only
            // ones that later receive the building risk.
            CalcPoints = new HashSet<int>(new Utils.PointsEnumerable(Polygon).Select(p => calcMesh.AddPoint(p)));
            PointsForEntity.UnionWith(CalcPoints);
            // Unless CalculationFast is set, extra point rings at offsets −0.6, 0.6 and 2 are
            // added to the mesh. They go only into PointsForEntity and OuterLoop, never into
            // CalcPoints.
            if (!ParameterBus.getParameter<bool>("CalculationFast", false))
            {
                Utils.GetOffsetPolygonPoints(Polygon, -0.6, 1).ToList().ForEach(p => PointsForEntity.Add(calcMesh.AddPoint(p)));
                Utils.GetOffsetPolygonPoints(Polygon, 0.6, 1).ToList().ForEach(p => PointsForEntity.Add(calcMesh.AddPoint(p)));
                OuterLoop = new HashSet<int>(Utils.GetOffsetPolygonPoints(Polygon, 2, 3).Select(p => calcMesh.AddPoint(p)));
                PointsForEntity.UnionWith(OuterLoop);
            }
        }

        /// <summary>
        /// Recomputes the risk, spreads it over the calculation points, then runs the
        /// after-children step.
        /// </summary>
        public override async Task Calculate(CancellationToken cancellationToken)
        {
            CalculatePotentialRisk();
            var values = RiskValuesInPoints;
            foreach (int i in CalcPoints)
            {
                // Adds rather than assigns, so a value already stored at the same index by other
                // objects is kept and summed.
                values[i] += PotentialRiskInBuilding;
            }
            CalculateAfterChilds();
        }

        /// <summary>
        /// Returns the report built by the last CalculatePotentialRisk call; it is empty while risk
        /// calculation is off.
        /// </summary>
        public string LatexCode
        {
            get
            {
                return _latex.ToString();
            }
        }
        #endregion

        #region Scene Entity

        /// <summary>
        /// Пересоздаем 3D Сущность при перепостроение части, но удаление обэкта или полной перестроение сцены
        /// </summary>
        private void RecreateEntity()
        {
            // Selection is read before ClearEntity discards the old entity and is reapplied to the
            // new one, so a rebuild keeps the current selection.
            var selected = _entity != null && _entity.Selected;
            ClearEntity();
            CreateEntity();
            if (selected)
                SetSelectedEntity(selected);
            AddToScene();
        }
        /// <summary>
        /// Clears the base entities and also disposes the wall polygon, which the base does not
        /// know about.
        /// </summary>
        public override void ClearEntity()
        {
            base.ClearEntity();
            if (_wallsEntity != null)
                EyeShotEntityHelper.DisposeAndRemove(_wallsEntity);
            _wallsEntity = null;
        }

        /// <summary>
        /// Builds nothing when there are no vertices or Height is NaN.
        /// </summary>
        private void CreateEntity()
        {
            if (_Vertices == null)
            {
                return;
            }
            if(Double.IsNaN(Height))
            {
                return;
            }

            // The walls go into a block named by getId(), and _entity is a BlockReference with the
            // same id. AddToScene therefore adds the block and the reference to the model
            // separately.
            _wallsEntity = EyeShotEntityHelper.CreatePolygon3D(_Vertices, Height);
            _wallsEntity.EntityData = this;

            //Override3DModel
            _block = new devDept.Eyeshot.Block(getId());
            _block.Entities.Add(_wallsEntity);
            _entity = new BlockReference(getId())
            {
                EntityData = this,
            };

            CreatePolygon();

            // Records whether the override model was created; UpdateVisible and AddToScene read
            // the result.
            if (IsDrawOverride3DModel)
                _exist3DModel = CreateOverride3DModel();
        }

        public override void UpdateEntities()
        {
            RecreateEntity();
        }
        /// <summary>
        /// Visibility and colour are set on the walls before the block is added. The block receives
        /// the object colour only when a 3D model exists and the colour override is on.
        /// </summary>
        private void AddToScene()
        {
            if (_entity == null)
                return;
            UpdateVisible();

            UpdateColor();
            if (_exist3DModel && _Override3DModelColor)
                EyeShotEntityHelper.AddToModel(_block, Color, true); //применяем цвет к 3ДМоделе
            else
                EyeShotEntityHelper.AddToModel(_block);
            EyeShotEntityHelper.AddToModel(_entity);
        }

        /// <summary>
        /// Applies the object colour, passed through TransparencyColor, to the walls only.
        /// </summary>
        private void UpdateColor()
        {
            if (_wallsEntity == null)
            {
                return;
            }
            var color = this.TransparencyColor(Color);
                        
            _wallsEntity.Color = color;
        }

        /// <summary>
        /// Refreshes wall visibility and colour before the base applies the selection state.
        /// </summary>
        public override void SetSelectedEntity(bool selected)
        {
            UpdateVisible();
            UpdateColor();

            base.SetSelectedEntity(selected);
        }

        /// <summary>
        /// The walls stay visible unless a 3D model exists and the ShowHide3DModelPrimitive
        /// setting, which defaults to true, is false.
        /// </summary>
        private void UpdateVisible()
        {
            if (_wallsEntity == null)
                return;

            //3D Model is exist and hided by Config
            var visible = !_exist3DModel || ConfigBus.getParameter<bool>("ShowHide3DModelPrimitive", true);

            if (_wallsEntity != null)
                _wallsEntity.Visible = visible;
        }

        #endregion
    }
}
