/*
 * Calculation task that exposes two read-only values, R and Z.
 */
using zennoren.BaseClasses.Calculation;
using zennoren.Objects;
using telrara.Objects;

namespace zennoren.Calculation
{
  public interface IFlashCalcTask : ICalcTask
  {
    double R { get; }
    double Z { get; }
  }
}
