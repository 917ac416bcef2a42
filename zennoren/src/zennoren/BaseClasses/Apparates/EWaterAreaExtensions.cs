/*
 * Maps each EWaterArea value (no water, water area, swamp) to its localized resource string; any
 * other value, such as a cast integer with no member, throws ArgumentException.
 */
using System;

namespace zennoren.BaseClasses.Apparates
{



  /// <summary>
  /// Тип водной поверхности
  /// </summary>
  public static class EWaterAreaExtensions
  {
    public static string ToLocalizedString(this EWaterArea me)
    {
      switch (me)
      {
        case EWaterArea.NoWater:
          return Properties.Resources.waNoWater;
        case EWaterArea.WaterArea:
          return Properties.Resources.waWaterArea;
        case EWaterArea.Swamp:
          return Properties.Resources.waSwamp;
      }
      throw new ArgumentException();
    }
  }
}
