/*
 * Holds an (A, B) pair for each fire-statistics index and builds four display tables that group
 * QfireStatDataInd values by numeric range. The dictionary is built on the first read of Data and
 * cached in a static field. The tables carry only the enum indices, not the values. The caption
 * for each index comes from resources, with the enum name as a fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace zennoren.BaseClasses.Calculation
{
  public static class QfireStatistics
  {
    /// <summary>
    /// Словарь, в котором сопоставлены параметр статистики пожаров для вычисления qf
    /// ключ данных - параметр типа QfireStatDataInd
    /// значение данных - кортеж (A,B)
    /// </summary>
    private static Dictionary<QfireStatDataInd, (double,double)> _data;


    /// <summary>
    /// Данные для вычисления qf
    /// </summary>
    public static Dictionary<QfireStatDataInd, (double, double)> Data
    {
      get
      {        
        if (_data == null)
        {
          // Each tuple is (index, A, B); the integer B values are stored as doubles because the
          // array's tuple element types are inferred together. An index that is absent from this
          // list is absent from Data.
          var data = new[]
          {
            (QfireStatDataInd._1_1, 0.000022, 1   ),
            (QfireStatDataInd._1_2, 0.000012, 1   ),
            (QfireStatDataInd._1_3, 0.00009 , 1   ),
            (QfireStatDataInd._1_4, 0.000006, 1   ),
            (QfireStatDataInd._1_5, 0.000027, 1   ),
            (QfireStatDataInd._1_6, 0.000019, 1   ),
            (QfireStatDataInd._1_7, 0.000015, 1   ),
            (QfireStatDataInd._1_8, 0.000019, 1   ),
            (QfireStatDataInd._1_9, 0.000015, 1   ),
            (QfireStatDataInd._1_10, 0.000012,1   ),
            (QfireStatDataInd._2_1, 0.0011, 0.6   ),
            (QfireStatDataInd._2_2, 0.0069, 0.46  ),
            (QfireStatDataInd._2_3, 0.0061, 0.59  ),
            (QfireStatDataInd._2_4, 0.00012, 0.86 ),
            (QfireStatDataInd._2_5, 0.0075, 0.35  ),
            (QfireStatDataInd._2_6, 0.0007, 0.91  ),
            (QfireStatDataInd._2_7, 0.00006, 0.9  ),
            (QfireStatDataInd._2_8, 0.0084, 0.41  ),
            (QfireStatDataInd._3_1, 0.05, 0       ),
            (QfireStatDataInd._3_2, 0.02, 0       ),
            (QfireStatDataInd._3_3, 0.0048, 0     ),
            (QfireStatDataInd._4_1, 0.00084, 0.38 ),
            (QfireStatDataInd._4_2, 0.00308, 0.175),
            (QfireStatDataInd._4_3, 0.00417, 0.138),
            (QfireStatDataInd._4_4, 0.00816, 0.089),
            (QfireStatDataInd._4_5, 0.00279, 0.182),
            (QfireStatDataInd._4_6, 0.01656, 0.145),
            (QfireStatDataInd._4_7, 0.000416, 0.443),
            (QfireStatDataInd._4_8, 0.000039, 0.641),
            (QfireStatDataInd._4_9, 0.00948, 0.082),  
            (QfireStatDataInd._4_10, 0.00196, 0.245),
            (QfireStatDataInd._4_11, 0.01476, 0.109),
            (QfireStatDataInd._4_12, 0.000691, 0.444),
            (QfireStatDataInd._4_13, 0.000935, 0.273),
            (QfireStatDataInd._4_14, 0.00333, 0.111),
            (QfireStatDataInd._4_15, 0.00324, 0.114),
          };
          // ToDictionary throws ArgumentException if an index appears twice, so each index may be
          // listed only once.
          _data = data.ToDictionary(x => x.Item1, x => (x.Item2, x.Item3));  
        }        
        return _data;
      }
    }


    /// <summary>
    /// Selects every QfireStatDataInd whose underlying integer is in [100, 200), in Enum.GetValues
    /// order, which is sorted by value; the enum numbering decides the rows, not the contents of
    /// Data.
    /// </summary>
    public static QfireStatDataTable GetTable1()
    {
      var caption = QfireStatDataTable.Table1Caption;
      var headers = new[] { "Характеристика здания (помещения)",  "Частота возникновения пожара (м⁻²·год⁻¹)" };
      return new QfireStatDataTable
      {
        Caption = caption,
        Headers = headers,
        Data = Enum.GetValues(typeof(QfireStatDataInd)).Cast<QfireStatDataInd>().Where(x => (int)x>=100 && (int)x<200).ToArray(),      
      };
    }

    /// <summary>
    /// The same filter for [200, 300), with columns a and b.
    /// </summary>
    public static QfireStatDataTable GetTable2()
    {
      var caption = QfireStatDataTable.Table2Caption;
      var headers = new[] { "Характеристика здания (помещения)", "a", "b" };
      return new QfireStatDataTable
      {
        Caption = caption,
        Headers = headers,
        Data = Enum.GetValues(typeof(QfireStatDataInd)).Cast<QfireStatDataInd>().Where(x => (int)x >= 200 && (int)x < 300).ToArray(),
      };
    }


    /// <summary>
    /// The same filter for [300, 400).
    /// </summary>
    public static QfireStatDataTable GetTable3() {
      var caption = QfireStatDataTable.Table3Caption;
      var headers = new[] { "Характеристика здания (помещения)", "Частота возникновения пожара (год⁻¹)" };
      return new QfireStatDataTable
      {
        Caption = caption,
        Headers = headers,
        Data = Enum.GetValues(typeof(QfireStatDataInd)).Cast<QfireStatDataInd>().Where(x => (int)x >= 300 && (int)x < 400).ToArray(),
      };
    }

    /// <summary>
    /// No upper bound: every index with a value of 400 or more falls into this table.
    /// </summary>
    public static QfireStatDataTable GetTable4() {
      var caption = QfireStatDataTable.Table4Caption;
      var headers = new[] { "Характеристика здания (помещения)", "a", "b" };
      return new QfireStatDataTable
      {
        Caption = caption,
        Headers = headers,
        Data = Enum.GetValues(typeof(QfireStatDataInd)).Cast<QfireStatDataInd>().Where(x => (int)x >= 400).ToArray(),
      };
    }

    /// <summary>
    /// Looks up the resource named by the member name plus _Caption, for example _2_3_Caption; when
    /// no such resource exists, GetString returns null and the bare member name is returned.
    /// </summary>
    public static string ToLocalizedString(this QfireStatDataInd ind)
    {
      var suffix = "_Caption";
      var localizedStr = Properties.Resources.ResourceManager.GetString($"{ind}{suffix}");
      return localizedStr ?? ind.ToString();
    }
    
  }



}
