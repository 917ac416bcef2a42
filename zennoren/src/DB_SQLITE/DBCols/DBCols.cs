/*
 * Defines the column catalogue for the substance tables. Each DBCol holds an SQL column name, a
 * property name and the set of substance type names it belongs to. Each subclass supplies the SQL
 * type text. DBSubstancesCols.db_cols is the single list that table creation walks, so a table's
 * columns follow the list's order after ID. Some entries also list "Wiki", which none of the six
 * tables created by create_db uses.
 */
using System;
using System.Collections.Generic;

namespace DB_SQLITE.DBCols
{
    /// <summary>
    /// Base for one column. Only ColType differs between subclasses, and membership in a table is
    /// decided by isContain.
    /// </summary>
    public abstract class DBCol
    {
        public readonly string Name;
        /// <summary>
        /// Empty for the ID, AboutSubstance and Type entries.
        /// </summary>
        public readonly string PropertyName;

        /// <summary>
        /// A HashSet with the default string comparer, so lookups are exact and case-sensitive, and
        /// repeated type names collapse into one.
        /// </summary>
        private readonly HashSet<string> _substances_types;

        public DBCol(string name, string propertyName, params string[] substances_types)
        {
            Name = name;
            PropertyName = propertyName;

            // If the constructor receives no type names, the set is empty and the column belongs
            // to no table.
            _substances_types = new HashSet<string>(substances_types);
        }

        /// <summary>
        /// Called with a table name during table creation. The result is true only on an exact
        /// match.
        /// </summary>
        public bool isContain(string substance_type)
        {
            return _substances_types.Contains(substance_type);
        }

        /// <summary>
        /// This text is pasted directly after the column name in CREATE TABLE.
        /// </summary>
        public abstract string ColType { get; }        
    }

    public class DBColText : DBCol
    {
        public DBColText(string name, string propertyName, params string[] substances_types) : base(name, propertyName, substances_types) { }

        public override string ColType
        {
            // Gives the column TEXT affinity in SQLite.
            get { return "TEXT"; }            
        }
    }

    public class DBColDouble : DBCol
    {
        public DBColDouble(string name, string propertyName, params string[] substances_types) : base(name, propertyName, substances_types) { }

        public override string ColType
        {
            // SQLite maps a declared type containing "DOUB" to REAL affinity.
            get { return "DOUBLE"; }            
        }
    }



    public class DBColInt : DBCol
    {
        public DBColInt(string name, string propertyName, params string[] substances_types) : base(name, propertyName, substances_types) { }

        public override string ColType
        {
            // INTEGER matches the type used for the ID column.
            get { return "INTEGER"; }
        }
    }


    public static class DBSubstancesCols
    {
        /// <summary>
        /// The order of this list is the column order in every created table. For example,
        /// CSingleLiquid ends up with 17 columns including ID, while CSolid ends up with 7.
        /// </summary>
        public static readonly List<DBCol> db_cols = new List<DBCol>
        {
            new DBColInt("ID", "",
                            "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas", "CSolid", "CDust"),

            new DBColText("Name","SubstanceName",
                            "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas", "CSolid", "CDust", "Wiki"),

            new DBColText("Alias", "Alias",
                            "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas", "CSolid", "CDust", "Wiki"),

            new DBColText("Description", "Description",
                            "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas", "CSolid", "CDust"),

            new DBColDouble("LowerHeatingValue_MJ_per_kg", "H",
                            "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas", "CSolid", "CDust"),

            new DBColDouble("MolarMass_kg_per_kmol", "Mmolar",
                            "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas"),

            new DBColDouble("Density_kg_per_m3", "Ro_liquid",
                            "CSingleLiquid", "CMixtureLiquid"),

            new DBColDouble("FlashPoint_C", "Tvsp",
                            "CSingleLiquid", "CMixtureLiquid"),

            new DBColDouble("BoilingPoint_C", "Tkip",
                            "CSingleLiquid", "CMixtureLiquid"),

            new DBColDouble("NKPR_percent_of_volume", "Clow",
                            "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas"),

            new DBColDouble("ConstantAntoine_A", "A",
                            "CSingleLiquid", "CMixtureLiquid"),

            new DBColDouble("ConstantAntoine_B", "B",
                            "CSingleLiquid", "CMixtureLiquid"),

            new DBColDouble("ConstantAntoine_Ca", "Ca",
                            "CSingleLiquid", "CMixtureLiquid"),

            new DBColDouble("MassBurningRate_kg_per_m2_per_s", "psi",
                            "CSingleLiquid", "CMixtureLiquid", "CSolid", "CDust"),

            new DBColDouble("NKPV_g_per_m3", "nkpv",
                             "CDust"),

            new DBColDouble("BoilingPointLiquefiedGas_C", "SUG_Tkip",
                            "CSingleGas", "CMixtureGas"),

            new DBColDouble("DensityLiquefiedGas_kg_per_m3", "SUG_Ro_liquid",
                            "CSingleGas", "CMixtureGas"),

            new DBColDouble("MolarHeatOfVaporization_J_per_mol", "SUG_L_Jpermol",
                            "CSingleGas", "CMixtureGas"),

            new DBColInt("SensitivityClass", "SensitivityClass",
                            "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas", "CDust"),

            new DBColDouble("CorrectBeta", "CorrectBeta",
                            "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas", "CDust"),

            new DBColDouble("CriticalTemperature_K", "Tc",
                            "CSingleGas", "CMixtureGas"),

            new DBColDouble("CriticalPressure_MPa", "Pc",
                            "CSingleGas", "CMixtureGas"),

            new DBColDouble("HeatCapacityOfLiquid_J_per_kgK", "Cp_liquid",
                            "CSingleGas", "CMixtureGas"),

            new DBColDouble("DustRo_g_per_m3", "DustRo",
                            "CDust"),

            new DBColText("AboutSubstance","",
                            "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas", "CSolid", "CDust","Wiki"),
            
            // Для вики
            new DBColText("Type", "",
                            "Wiki"),

        };        
    }

    
}
