/*
 * Calculation task that exposes two read-only values, Lf and Df.
 */
using zennoren.BaseClasses.Calculation;
using zennoren.Objects;
using telrara.Objects;

namespace zennoren.Calculation
{
  public interface IBurnerCalcTask : ICalcTask
  {
    double Lf { get; }
    double Df {get;}
  }
}
