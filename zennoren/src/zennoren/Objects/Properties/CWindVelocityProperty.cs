/*
 * Binds a map from wind direction to a double velocity to text and back, in the same quoted
 * "direction value" form as CWindProbabilityProperty. Velocities are written with double.ToString
 * and read with CCommonFunctions.TryStrToDouble, and parse builds a new dictionary before a single
 * setValue call.
 */
using System;
using System.Collections.Generic;
using telrara.Common;
using telrara.Objects;
using zennoren.BaseClasses;

namespace zennoren.Objects.Properties
{
  public class CWindVelocityProperty : CProperty<Dictionary<EWindDirection, double>>
  {
    public CWindVelocityProperty()
      : base()
    {
      return;
    }

    public CWindVelocityProperty(string name, IObject linkedObject, string fieldName)
      : base(name, linkedObject, fieldName)
    {
      return;
    }

    public override string ToString()
    {
      base.synchronizeField();

      if (_value.Count == 0)
        return string.Empty;

      string windVelocitiesStr = "";
      foreach (KeyValuePair<EWindDirection, double> kv in _value)
        windVelocitiesStr += "\"" + ((int)kv.Key).ToString() + " " + kv.Value.ToString() + "\"";

      return windVelocitiesStr;
    }

    public override bool parse(string str)
    {
      Dictionary<EWindDirection, double> windVelocities = new Dictionary<EWindDirection, double>();
      if (!string.IsNullOrEmpty(str))
      {
        string[] items =
          str.Split(new string[] { "\"" },
          StringSplitOptions.RemoveEmptyEntries);

        foreach (string item in items)
        {
          string[] itemComponents = item.Split(' ');

          EWindDirection windDirection = (EWindDirection) int.Parse(itemComponents[0]);

          double value;
          // An unreadable velocity throws with the whole string and the bad part in the message, a
          // bad direction throws from int.Parse, and a repeated direction throws from Add.
          if (!CCommonFunctions.TryStrToDouble(itemComponents[1],
            out value))
          {
            throw new Exception("Ошибка преобразования строки "
              + str
              + " ("
              + itemComponents[1]
              + ") в число");
          }

          windVelocities.Add(windDirection, value);
        }
      }

      return setValue(windVelocities);
    }
  }
}
