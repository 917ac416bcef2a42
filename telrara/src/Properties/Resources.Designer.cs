namespace telrara.Properties
{
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    public class Resources
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("telrara.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string ActivateObject =>
            ResourceManager.GetString("ActivateObject", resourceCulture);

        public static string AddBoundary =>
            ResourceManager.GetString("AddBoundary", resourceCulture);

        public static string AddCistern =>
            ResourceManager.GetString("AddCistern", resourceCulture);

        public static string AddCivilianBuilding =>
            ResourceManager.GetString("AddCivilianBuilding", resourceCulture);

        public static string AddCivilianSubZone =>
            ResourceManager.GetString("AddCivilianSubZone", resourceCulture);

        public static string AddEvaporationSurface =>
            ResourceManager.GetString("AddEvaporationSurface", resourceCulture);

        public static string AddFactoryZone =>
            ResourceManager.GetString("AddFactoryZone", resourceCulture);

        public static string AddFlexibleConnection =>
            ResourceManager.GetString("AddFlexibleConnection", resourceCulture);

        public static string AddGasStation =>
            ResourceManager.GetString("AddGasStation", resourceCulture);

        public static string AddIndustrialBuilding =>
            ResourceManager.GetString("AddIndustrialBuilding", resourceCulture);

        public static string AddLiquidStation =>
            ResourceManager.GetString("AddLiquidStation", resourceCulture);

        public static string AddMagistralGas =>
            ResourceManager.GetString("AddMagistralGas", resourceCulture);

        public static string AddMagistralLiquid =>
            ResourceManager.GetString("AddMagistralLiquid", resourceCulture);

        public static string AddMapTerritory =>
            ResourceManager.GetString("AddMapTerritory", resourceCulture);

        public static string AddParametricResult =>
            ResourceManager.GetString("AddParametricResult", resourceCulture);

        public static string AddPeopleGroup =>
            ResourceManager.GetString("AddPeopleGroup", resourceCulture);

        public static string AddPipeline =>
            ResourceManager.GetString("AddPipeline", resourceCulture);

        public static string AddPointResult =>
            ResourceManager.GetString("AddPointResult", resourceCulture);

        public static string AddPolylineResult =>
            ResourceManager.GetString("AddPolylineResult", resourceCulture);

        public static string AddPumperGas =>
            ResourceManager.GetString("AddPumperGas", resourceCulture);

        public static string AddPumperLiquid =>
            ResourceManager.GetString("AddPumperLiquid", resourceCulture);

        public static string AddRoad =>
            ResourceManager.GetString("AddRoad", resourceCulture);

        public static string AddShield =>
            ResourceManager.GetString("AddShield", resourceCulture);

        public static string AddSolidStorage =>
            ResourceManager.GetString("AddSolidStorage", resourceCulture);

        public static string AddStandardEventsTree =>
            ResourceManager.GetString("AddStandardEventsTree", resourceCulture);

        public static string AddSubZone =>
            ResourceManager.GetString("AddSubZone", resourceCulture);

        public static string AddTankDust =>
            ResourceManager.GetString("AddTankDust", resourceCulture);

        public static string AddTankFixedCover =>
            ResourceManager.GetString("AddTankFixedCover", resourceCulture);

        public static string AddTankFixedCoverGas =>
            ResourceManager.GetString("AddTankFixedCoverGas", resourceCulture);

        public static string AddTankFloatCover =>
            ResourceManager.GetString("AddTankFloatCover", resourceCulture);

        public static string AddTankSpherical =>
            ResourceManager.GetString("AddTankSpherical", resourceCulture);

        public static string AddingStandardEventsTree =>
            ResourceManager.GetString("AddingStandardEventsTree", resourceCulture);

        public static string Address =>
            ResourceManager.GetString("Address", resourceCulture);

        public static string CalculationError =>
            ResourceManager.GetString("CalculationError", resourceCulture);

        public static string Color =>
            ResourceManager.GetString("Color", resourceCulture);

        public static string CopyName =>
            ResourceManager.GetString("CopyName", resourceCulture);

        public static string CreateReport =>
            ResourceManager.GetString("CreateReport", resourceCulture);

        public static string DB =>
            ResourceManager.GetString("DB", resourceCulture);

        public static string DeactivateObject =>
            ResourceManager.GetString("DeactivateObject", resourceCulture);

        public static string Default =>
            ResourceManager.GetString("Default", resourceCulture);

        public static string DefaultValues =>
            ResourceManager.GetString("DefaultValues", resourceCulture);

        public static string Delete =>
            ResourceManager.GetString("Delete", resourceCulture);

        public static string DeletingObjectHeader =>
            ResourceManager.GetString("DeletingObjectHeader", resourceCulture);

        public static string DeletingObjectQuery =>
            ResourceManager.GetString("DeletingObjectQuery", resourceCulture);

        public static string Duplicate =>
            ResourceManager.GetString("Duplicate", resourceCulture);

        public static string Dust =>
            ResourceManager.GetString("Dust", resourceCulture);

        public static string EditVertices =>
            ResourceManager.GetString("EditVertices", resourceCulture);

        public static string Error =>
            ResourceManager.GetString("Error", resourceCulture);

        public static string Find =>
            ResourceManager.GetString("Find", resourceCulture);

        public static string Gas =>
            ResourceManager.GetString("Gas", resourceCulture);

        public static string GeneratePreview =>
            ResourceManager.GetString("GeneratePreview", resourceCulture);

        public static string GridAuto =>
            ResourceManager.GetString("GridAuto", resourceCulture);

        public static string GridShow =>
            ResourceManager.GetString("GridShow", resourceCulture);

        public static string GridSnap =>
            ResourceManager.GetString("GridSnap", resourceCulture);

        public static string Import3DModel =>
            ResourceManager.GetString("Import3DModel", resourceCulture);

        public static string IncorrectValueError =>
            ResourceManager.GetString("IncorrectValueError", resourceCulture);

        public static string IndividualSubstance =>
            ResourceManager.GetString("IndividualSubstance", resourceCulture);

        public static string Is2DView =>
            ResourceManager.GetString("Is2DView", resourceCulture);

        public static string IsCheckUpdatesEnabled =>
            ResourceManager.GetString("IsCheckUpdatesEnabled", resourceCulture);

        public static string IsHideUnderGroundApparates =>
            ResourceManager.GetString("IsHideUnderGroundApparates", resourceCulture);

        public static string IsRiskVisibleToolTip =>
            ResourceManager.GetString("IsRiskVisibleToolTip", resourceCulture);

        public static string LicenseHasExpiredError =>
            ResourceManager.GetString("LicenseHasExpiredError", resourceCulture);

        public static string Liquid =>
            ResourceManager.GetString("Liquid", resourceCulture);

        public static string MapOrientationNorth =>
            ResourceManager.GetString("MapOrientationNorth", resourceCulture);

        public static string MapTranslate =>
            ResourceManager.GetString("MapTranslate", resourceCulture);

        public static string MapVisible =>
            ResourceManager.GetString("MapVisible", resourceCulture);

        public static string MixAndIndividualOtherAtoms =>
            ResourceManager.GetString("MixAndIndividualOtherAtoms", resourceCulture);

        public static string Model3D =>
            ResourceManager.GetString("Model3D", resourceCulture);

        public static string Name =>
            ResourceManager.GetString("Name", resourceCulture);

        public static string New =>
            ResourceManager.GetString("New", resourceCulture);

        public static string NewRecord =>
            ResourceManager.GetString("NewRecord", resourceCulture);

        public static string NoValue =>
            ResourceManager.GetString("NoValue", resourceCulture);

        public static string OpenReportQuery =>
            ResourceManager.GetString("OpenReportQuery", resourceCulture);

        public static string OpenTitlePageQuery =>
            ResourceManager.GetString("OpenTitlePageQuery", resourceCulture);

        public static string ProjectWasChanged =>
            ResourceManager.GetString("ProjectWasChanged", resourceCulture);

        public static string PumperGas =>
            ResourceManager.GetString("PumperGas", resourceCulture);

        public static string PumperLiquid =>
            ResourceManager.GetString("PumperLiquid", resourceCulture);

        public static string Redo =>
            ResourceManager.GetString("Redo", resourceCulture);

        public static string Report =>
            ResourceManager.GetString("Report", resourceCulture);

        public static string ReportCreationError =>
            ResourceManager.GetString("ReportCreationError", resourceCulture);

        public static string Rotate =>
            ResourceManager.GetString("Rotate", resourceCulture);

        public static string Rotate3DModel =>
            ResourceManager.GetString("Rotate3DModel", resourceCulture);

        public static string Ruler =>
            ResourceManager.GetString("Ruler", resourceCulture);

        public static string Screenshot =>
            ResourceManager.GetString("Screenshot", resourceCulture);

        public static string ScreenshotOpenFolder =>
            ResourceManager.GetString("ScreenshotOpenFolder", resourceCulture);

        public static string SelectObject =>
            ResourceManager.GetString("SelectObject", resourceCulture);

        public static string Settings =>
            ResourceManager.GetString("Settings", resourceCulture);

        public static string ShowHide3DModelPrimitive =>
            ResourceManager.GetString("ShowHide3DModelPrimitive", resourceCulture);

        public static string Solid =>
            ResourceManager.GetString("Solid", resourceCulture);

        public static string Translate =>
            ResourceManager.GetString("Translate", resourceCulture);

        public static string Translate3DModel =>
            ResourceManager.GetString("Translate3DModel", resourceCulture);

        public static string UiScaling_withMouse =>
            ResourceManager.GetString("UiScaling_withMouse", resourceCulture);

        public static string Undo =>
            ResourceManager.GetString("Undo", resourceCulture);

        public static string UpdateCalculation =>
            ResourceManager.GetString("UpdateCalculation", resourceCulture);

        public static string UpdateCalculationFastToolTip =>
            ResourceManager.GetString("UpdateCalculationFastToolTip", resourceCulture);

        public static string UpdatePeopleCalculation =>
            ResourceManager.GetString("UpdatePeopleCalculation", resourceCulture);

        public static string ValueMustBeNumberError =>
            ResourceManager.GetString("ValueMustBeNumberError", resourceCulture);

        public static string muDegree =>
            ResourceManager.GetString("muDegree", resourceCulture);

        public static string muHour =>
            ResourceManager.GetString("muHour", resourceCulture);

        public static string muJPerKg =>
            ResourceManager.GetString("muJPerKg", resourceCulture);

        public static string muJPerKgK =>
            ResourceManager.GetString("muJPerKgK", resourceCulture);

        public static string muJPerMol =>
            ResourceManager.GetString("muJPerMol", resourceCulture);

        public static string muKelvin =>
            ResourceManager.GetString("muKelvin", resourceCulture);

        public static string muKg =>
            ResourceManager.GetString("muKg", resourceCulture);

        public static string muKgPerM2s =>
            ResourceManager.GetString("muKgPerM2s", resourceCulture);

        public static string muKgPerM3 =>
            ResourceManager.GetString("muKgPerM3", resourceCulture);

        public static string muKgPerkmol =>
            ResourceManager.GetString("muKgPerkmol", resourceCulture);

        public static string muKmPerHour =>
            ResourceManager.GetString("muKmPerHour", resourceCulture);

        public static string muLitrePerMin =>
            ResourceManager.GetString("muLitrePerMin", resourceCulture);

        public static string muM2 =>
            ResourceManager.GetString("muM2", resourceCulture);

        public static string muM3 =>
            ResourceManager.GetString("muM3", resourceCulture);

        public static string muM3PerHour =>
            ResourceManager.GetString("muM3PerHour", resourceCulture);

        public static string muMJ =>
            ResourceManager.GetString("muMJ", resourceCulture);

        public static string muMJPerKg =>
            ResourceManager.GetString("muMJPerKg", resourceCulture);

        public static string muMM =>
            ResourceManager.GetString("muMM", resourceCulture);

        public static string muMPa =>
            ResourceManager.GetString("muMPa", resourceCulture);

        public static string muMPerS =>
            ResourceManager.GetString("muMPerS", resourceCulture);

        public static string muMan =>
            ResourceManager.GetString("muMan", resourceCulture);

        public static string muMeter =>
            ResourceManager.GetString("muMeter", resourceCulture);

        public static string muPerMeter =>
            ResourceManager.GetString("muPerMeter", resourceCulture);

        public static string muPerYear =>
            ResourceManager.GetString("muPerYear", resourceCulture);

        public static string muPerYearMeter =>
            ResourceManager.GetString("muPerYearMeter", resourceCulture);

        public static string muPerYearPerMeterSquare =>
            ResourceManager.GetString("muPerYearPerMeterSquare", resourceCulture);

        public static string muPercent =>
            ResourceManager.GetString("muPercent", resourceCulture);

        public static string muPercentOfVolume =>
            ResourceManager.GetString("muPercentOfVolume", resourceCulture);

        public static string muSeconds =>
            ResourceManager.GetString("muSeconds", resourceCulture);

        public static string muWattPerMeterK =>
            ResourceManager.GetString("muWattPerMeterK", resourceCulture);

        public static string mugPerM3 =>
            ResourceManager.GetString("mugPerM3", resourceCulture);

        public static string mukPa =>
            ResourceManager.GetString("mukPa", resourceCulture);

        public static string mukVattPerM2 =>
            ResourceManager.GetString("mukVattPerM2", resourceCulture);

        public static string mumkm =>
            ResourceManager.GetString("mumkm", resourceCulture);
    }
}
