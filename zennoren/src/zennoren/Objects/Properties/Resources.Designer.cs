namespace zennoren.Objects.Properties
{
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("zennoren.Objects.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static byte[] FlexibleConnectionLiquid =>
            (byte[])ResourceManager.GetObject("FlexibleConnectionLiquid", resourceCulture);

        internal static byte[] LiquidStation =>
            (byte[])ResourceManager.GetObject("LiquidStation", resourceCulture);

        internal static string BoilingPoint =>
            ResourceManager.GetString("BoilingPoint", resourceCulture);

        internal static string BurnerDiameter =>
            ResourceManager.GetString("BurnerDiameter", resourceCulture);

        internal static string BurnerLength =>
            ResourceManager.GetString("BurnerLength", resourceCulture);

        internal static string CalcEfMethodShort =>
            ResourceManager.GetString("CalcEfMethodShort", resourceCulture);

        internal static string CalcEfMethodToolTip =>
            ResourceManager.GetString("CalcEfMethodToolTip", resourceCulture);

        internal static string Cistern =>
            ResourceManager.GetString("Cistern", resourceCulture);

        internal static string CiviliansDeadCount =>
            ResourceManager.GetString("CiviliansDeadCount", resourceCulture);

        internal static string ConstantAntoine_A =>
            ResourceManager.GetString("ConstantAntoine_A", resourceCulture);

        internal static string ConstantAntoine_B =>
            ResourceManager.GetString("ConstantAntoine_B", resourceCulture);

        internal static string ConstantAntoine_Ca =>
            ResourceManager.GetString("ConstantAntoine_Ca", resourceCulture);

        internal static string CorrectBeta =>
            ResourceManager.GetString("CorrectBeta", resourceCulture);

        internal static string CtLiquid =>
            ResourceManager.GetString("CtLiquid", resourceCulture);

        internal static string DangerRadius =>
            ResourceManager.GetString("DangerRadius", resourceCulture);

        internal static string DeathProbability =>
            ResourceManager.GetString("DeathProbability", resourceCulture);

        internal static string Description =>
            ResourceManager.GetString("Description", resourceCulture);

        internal static string DistanceFromBorderAxisTitle =>
            ResourceManager.GetString("DistanceFromBorderAxisTitle", resourceCulture);

        internal static string DistanceFromCloudCenterAxisTitle =>
            ResourceManager.GetString("DistanceFromCloudCenterAxisTitle", resourceCulture);

        internal static string DistanceFromFireSphereCenterAxisTitle =>
            ResourceManager.GetString("DistanceFromFireSphereCenterAxisTitle", resourceCulture);

        internal static string DistanceFromIncidentAxisTitle =>
            ResourceManager.GetString("DistanceFromIncidentAxisTitle", resourceCulture);

        internal static string FactoryTerritory =>
            ResourceManager.GetString("FactoryTerritory", resourceCulture);

        internal static string FireSphereDiameter =>
            ResourceManager.GetString("FireSphereDiameter", resourceCulture);

        internal static string FireSphereMass =>
            ResourceManager.GetString("FireSphereMass", resourceCulture);

        internal static string FlashPoint =>
            ResourceManager.GetString("FlashPoint", resourceCulture);

        internal static string GasState =>
            ResourceManager.GetString("GasState", resourceCulture);

        internal static string GasT_by_atm =>
            ResourceManager.GetString("GasT_by_atm", resourceCulture);

        internal static string GasTemperature =>
            ResourceManager.GetString("GasTemperature", resourceCulture);

        internal static string HeatFlux =>
            ResourceManager.GetString("HeatFlux", resourceCulture);

        internal static string HeatFluxValuesAxisTitle =>
            ResourceManager.GetString("HeatFluxValuesAxisTitle", resourceCulture);

        internal static string HeatOfVaporization =>
            ResourceManager.GetString("HeatOfVaporization", resourceCulture);

        internal static string Height =>
            ResourceManager.GetString("Height", resourceCulture);

        internal static string InvalidSubstancePropertyError =>
            ResourceManager.GetString("InvalidSubstancePropertyError", resourceCulture);

        internal static string InvalidSubstancePropertyErrorAddInfo =>
            ResourceManager.GetString("InvalidSubstancePropertyErrorAddInfo", resourceCulture);

        internal static string IsUnderGround =>
            ResourceManager.GetString("IsUnderGround", resourceCulture);

        internal static string Length =>
            ResourceManager.GetString("Length", resourceCulture);

        internal static string LiquidDensity =>
            ResourceManager.GetString("LiquidDensity", resourceCulture);

        internal static string LowerHeatingValue =>
            ResourceManager.GetString("LowerHeatingValue", resourceCulture);

        internal static string MassBurningRate =>
            ResourceManager.GetString("MassBurningRate", resourceCulture);

        internal static string MolarMass =>
            ResourceManager.GetString("MolarMass", resourceCulture);

        internal static string NKPR =>
            ResourceManager.GetString("NKPR", resourceCulture);

        internal static string ResultsManager =>
            ResourceManager.GetString("ResultsManager", resourceCulture);

        internal static string SensitivityClass =>
            ResourceManager.GetString("SensitivityClass", resourceCulture);

        internal static string SeriesByWindName =>
            ResourceManager.GetString("SeriesByWindName", resourceCulture);

        internal static string SeriesNoWindName =>
            ResourceManager.GetString("SeriesNoWindName", resourceCulture);

        internal static string TankFixedCover =>
            ResourceManager.GetString("TankFixedCover", resourceCulture);

        internal static string TankSpherical =>
            ResourceManager.GetString("TankSpherical", resourceCulture);

        internal static string VaporPressure =>
            ResourceManager.GetString("VaporPressure", resourceCulture);

        internal static string VaporPressureFormulaType =>
            ResourceManager.GetString("VaporPressureFormulaType", resourceCulture);

        internal static string VaporPressureToolTip =>
            ResourceManager.GetString("VaporPressureToolTip", resourceCulture);

        internal static string WindDirection =>
            ResourceManager.GetString("WindDirection", resourceCulture);
    }
}
