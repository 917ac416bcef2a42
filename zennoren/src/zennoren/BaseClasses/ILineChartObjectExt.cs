/*
 * Expands the X coordinates of a polyline into evenly spaced samples: the first point's X comes
 * first, then each segment adds steps - 1 values ending at its right point.
 */
using System.Collections.Generic;

namespace zennoren.BaseClasses
{
  public static class ILineChartObjectExt
  {
    public static List<double> CalcSmoothXValues(
      this ILineChartObject lineChartObject,
      (double, double)[] points,
      int steps
      )
    {
      List<double> result = new List<double>();
      result.Add(points[0].Item1);
      for (int pointIndex = 0; pointIndex < points.Length - 1; pointIndex++)
      {
        // Example: X values 0 and 10 with steps 3 give step 5 and output 0, 5, 10, so n points
        // yield 1 + (n - 1)(steps - 1) values; an empty points array throws at points[0].
        double step = (points[pointIndex + 1].Item1 - points[pointIndex].Item1) / (steps - 1);
        for (int i = 1; i < steps; i++)
          result.Add(points[pointIndex].Item1 + step * i);
      }

      return result;
    }

  }
}
