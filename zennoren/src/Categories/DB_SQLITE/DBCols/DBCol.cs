/*
 * Describes one database column: its name, its SQL type, and the table names that should contain
 * it. CZennoRenDBSQLITE calls isContain with a table name to decide whether the column goes into
 * that table.
 */
using System.Collections.Generic;

namespace Categories.DB_SQLITE.DBCols
{
    public class DBCol
    {
        /// <summary>
        /// Table names are kept without duplicates through addSubstance; the comparison is exact
        /// and case-sensitive.
        /// </summary>
        List<string> _substances_names = new List<string>();

        public DBCol(string name, string type, string substance_name)
        {
            Name = name;
            ColType = type;

            addSubstance(substance_name);
        }

        public DBCol(string name, string type, List<string> substances_names)
        {
            Name = name;
            ColType = type;

            addSubstances(substances_names);
        }

        public string Name
        {
            get;
            private set;
        }

        public string ColType
        {
            get;
            private set;
        }


        public bool isContain(string substance_name)
        {
            return _substances_names.Exists(x => x == substance_name);
        }

        /// <summary>
        /// Adding a name that is already present does nothing, so a list with repeats yields each
        /// name once.
        /// </summary>
        public void addSubstance(string substance_name)
        {
            if (!isContain(substance_name))
                _substances_names.Add(substance_name);
        }

        public void addSubstances(List<string> substances_names)
        {
            foreach (string name in substances_names)
                addSubstance(name);
        }

    }
}
