/*
 * Binds a map from wind direction to an integer probability to text and back. Each entry is
 * written as "direction value" in double quotes, with the direction as its integer value; parse
 * splits on the quotes and rebuilds a new dictionary before calling setValue. Bad text throws
 * instead of returning false.
 */
using System;
using System.Collections.Generic;
using telrara.Common;
using telrara.Objects;
using zennoren.BaseClasses;

namespace zennoren.Objects.Properties
{
  public class CWindProbabilityProperty :
    CProperty<Dictionary<EWindDirection, int>>
  {
    public CWindProbabilityProperty()
      : base()
    {
      return;
    }

    public CWindProbabilityProperty(
      string name,
      IObject linkedObject,
      string fieldName) : base(name, linkedObject, fieldName)
    {
      return;
    }

    public override string ToString()
    {
      base.synchronizeField();

      if (_value.Count == 0)
        return string.Empty;

      string windProbabilitiesStr = "";
      foreach (KeyValuePair<EWindDirection, int> kv in _value)
        windProbabilitiesStr += "\"" + ((int)kv.Key).ToString() + " " + kv.Value.ToString() + "\"";

      return windProbabilitiesStr;
    }

    public override bool parse(string str)
    {
      Dictionary<EWindDirection, int> windProbabilites = new Dictionary<EWindDirection, int>();
      if (!string.IsNullOrEmpty(str))
      {
        string[] items =
          str.Split(new string[] { "\"" },
          StringSplitOptions.RemoveEmptyEntries);

        foreach (string item in items)
        {
          string[] itemComponents = item.Split(' ');

          // int.Parse throws FormatException on bad text, and the cast accepts integers that name
          // no defined direction.
          EWindDirection windDirection =
            (EWindDirection)int.Parse(itemComponents[0]);

          int value;
          value = int.Parse(itemComponents[1]);

          // A direction repeated in the string makes Add throw ArgumentException.
          windProbabilites.Add(windDirection, value);
        }
      }

      return setValue(windProbabilites);
    }
  }
}
