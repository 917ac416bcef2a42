/*
 * Holds one row of a flammable-substance table as text. Every property is a string, so numbers
 * arrive already formatted and are parsed, if at all, by whoever receives them.
 * DBFlammableSubstancesDialog.refresh fills an instance by reflection, matching each column name
 * to a property name exactly. Its OK handler then copies selected properties onto a created object
 * by name.
 */
using System;

namespace zennoren.Controls.Dialogs
{
    /// <summary>
    /// A property whose name matches no column in the selected table stays null, and a column with
    /// no matching property is dropped. Renaming a property therefore silently stops it from being
    /// filled.
    /// </summary>
    public class Customer
    {
        public String Name { get; set; }
        public String Description { get; set; }
        public String Type { get; set; }
        public String Subtype { get; set; }
        public String LowerHeatingValue_MJ_per_kg { get; set; }
        public String CriticalDensityOfTheIncidentRadiantFlux_kW_dot_m__2 { get; set; }
        public String MolarMass_kg_per_kmol { get; set; }
        public String Density_kg_per_m3 { get; set; }
        public String FlashPoint_C { get; set; }
        public String BoilingPoint_C { get; set; }
        public String MaximumExplosionPressure_kPa { get; set; }
        public String NKPR_percent_of_volume { get; set; }
        public String Coefficient_beta_StoichiometricCoefficientOfOxygenInTheCombustionReaction { get; set; }
        public String ConstantAntoine_A { get; set; }
        public String ConstantAntoine_B { get; set; }
        public String ConstantAntoine_Ca { get; set; }
        public String StraitArea_1LiterOfLiquidAtRoom_m2 { get; set; }
        public String AreaOfTheStraitOf_1LiterOfFluidForOutdoorInstallation_m2 { get; set; }
        public String NKPV_g_per_m3 { get; set; }
        public String SensitivityClass { get; set; }
        public String CorrectBeta { get; set; }
        public String BoilingPointLiquefiedGas_C { get; set; }
        public String DensityLiquefiedGas_kg_per_m3 { get; set; }
        public String MolarHeatOfVaporization_J_per_mol { get; set; }
        public String StraitArea_LiquefiedGas_AtRoom_m2 { get; set; }
        public String StraitArea_LiquefiedGas_ForOutdoor_m2 { get; set; }
        public String CriticalTemperature_K { get; set; }
        public String CriticalPressure_MPa { get; set; }
        public String HeatCapacityOfLiquid_J_per_kgK { get; set; }
        public String DustRo_g_per_m3 { get; set; }
    }
}
