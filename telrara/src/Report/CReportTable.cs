/*
 * Table of report objects stored row by row, where each row added through addRow has the same cell
 * count as the first row.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace telrara.Report
{
    public class CReportTable : CReportObject
    {
        public CReportTable() : base()
        {
            Content = new List<List<IReportObject>>();
        }

        public void addRow(List<IReportObject> cols)
        {
            // For example, after a 3-cell first row, adding a 2-cell row throws "Incorrect column
            // count (2!=3)".
            if (Content.Count > 0 && cols.Count != Content.FirstOrDefault().Count)
            {
                throw new Exception(string.Format("Incorrect column count ({0}!={1})", cols.Count, Content.FirstOrDefault().Count));
            }
            Content.Add(cols);
        }

        public List<List<IReportObject>> Content { get; set; }


    }
}
