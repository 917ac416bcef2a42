/*
 * Defines the full column schema of the substance database as a list of DBCol, each naming the
 * tables that contain it. The order of the list is the column order in the created tables. The
 * column names are also the keys that DBManagerWindow.show_dialog maps to model properties, so a
 * renamed column is no longer matched there unless its switch case is renamed as well.
 */
using System.Collections.Generic;

namespace Categories.DB_SQLITE.DBCols
{
    public class DBSubstancesCols
    {
        /// <summary>
        /// Builds a new list on every call, so a caller can change the result without affecting
        /// later calls.
        /// </summary>
        public static List<DBCol> create()
        {
            List<DBCol> db_cols = new List<DBCol>();
            // Name and Description go into all six tables; Name is the column SQLiteHelper uses to
            // detect a row that already exists.
            db_cols.Add(new DBCol("Name", "TEXT", new List<string> { "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas", "CSolid", "CDust" }));
            db_cols.Add(new DBCol("Description", "TEXT", new List<string> { "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas", "CSolid", "CDust" }));
            db_cols.Add(new DBCol("LowerHeatingValue_MJ_per_kg", "DOUBLE", new List<string> { "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas", "CSolid", "CDust" })); //Низшая рабочая теплота сгорания
            // Molar mass is in the liquid and gas tables only, not in CSolid or CDust.
            db_cols.Add(new DBCol("MolarMass_kg_per_kmol", "DOUBLE", new List<string> { "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas" })); //Молярная масса
            db_cols.Add(new DBCol("Density_kg_per_m3", "DOUBLE", new List<string> { "CSingleLiquid", "CMixtureLiquid" })); //Плотность
            db_cols.Add(new DBCol("FlashPoint_C", "DOUBLE", new List<string> { "CSingleLiquid", "CMixtureLiquid" })); //Температура вспышки

            //CSubstance
            db_cols.Add(new DBCol("BoilingPoint_C", "DOUBLE", new List<string> { "CSingleLiquid", "CMixtureLiquid" })); //Температура кипения
            // The lower flame limit in percent of volume belongs to liquids and gases; show_dialog
            // copies it to the Clow property.
            db_cols.Add(new DBCol("NKPR_percent_of_volume", "DOUBLE", new List<string> { "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas" })); //Нижний концентрационный предел распространения пламени
            
            db_cols.Add(new DBCol("ConstantAntoine_A", "DOUBLE", new List<string> { "CSingleLiquid", "CMixtureLiquid" })); //Константа Антуана A
            db_cols.Add(new DBCol("ConstantAntoine_B", "DOUBLE", new List<string> { "CSingleLiquid", "CMixtureLiquid" })); //Константа Антуана B
            db_cols.Add(new DBCol("ConstantAntoine_Ca", "DOUBLE", new List<string> { "CSingleLiquid", "CMixtureLiquid" })); //Константа Антуана Ca
            // Mass burning rate is in the liquid, solid and dust tables but not in the gas tables.
            db_cols.Add(new DBCol("MassBurningRate_kg_per_m2_per_s", "DOUBLE", new List<string> { "CSingleLiquid", "CMixtureLiquid", "CSolid", "CDust" })); //Массовая скорость выгорания жидкости

            //CSubstanceDust
            db_cols.Add(new DBCol("NKPV_g_per_m3", "DOUBLE", new List<string> { "CDust" })); //Нижний концентрационный предел воспламеняемости
            
            //CBase_SUG
            db_cols.Add(new DBCol("BoilingPointLiquefiedGas_C", "DOUBLE", new List<string> { "CSingleGas", "CMixtureGas" })); //Температура кипения сжиженного газа
            // The liquefied-gas values exist only in the two gas tables and are copied to the
            // SUG_-prefixed properties.
            db_cols.Add(new DBCol("DensityLiquefiedGas_kg_per_m3", "DOUBLE", new List<string> { "CSingleGas", "CMixtureGas" })); //Плотность сжиженного газа
            db_cols.Add(new DBCol("MolarHeatOfVaporization_J_per_mol", "DOUBLE", new List<string> { "CSingleGas", "CMixtureGas" })); //Теплота парообразования

            // SensitivityClass is the only INTEGER column, and neither it nor CorrectBeta is in
            // CSolid.
            db_cols.Add(new DBCol("SensitivityClass", "INTEGER", new List<string> { "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas", "CDust" })); //класс опастности
            db_cols.Add(new DBCol("CorrectBeta", "DOUBLE", new List<string> { "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas", "CDust" })); //Коэффициент beta, стехиометрический коэффициент кислорода в реакции горения
            // Critical temperature and pressure, like the liquid heat capacity below, are columns
            // of the gas tables only.
            db_cols.Add(new DBCol("CriticalTemperature_K", "DOUBLE", new List<string> { "CSingleGas", "CMixtureGas" })); //Критическая температура
            db_cols.Add(new DBCol("CriticalPressure_MPa", "DOUBLE", new List<string> { "CSingleGas", "CMixtureGas" })); //Критическое давление
            
            db_cols.Add(new DBCol("HeatCapacityOfLiquid_J_per_kgK", "DOUBLE", new List<string> { "CSingleGas", "CMixtureGas" })); //Теплоемкость жидкости

            // DustRo, like NKPV_g_per_m3, is only in CDust.
            db_cols.Add(new DBCol("DustRo_g_per_m3", "DOUBLE", new List<string> { "CDust" })); //Расчетная плотность дисперсной системы

            return db_cols;
        }
    }
}
