/*
 * Calculation task that exposes one read-only value, Ds.
 */
using zennoren.BaseClasses.Calculation;
using zennoren.Objects;
using telrara.Objects;

namespace zennoren.Calculation
{
  public interface IFireSphereCalcTask : ICalcTask
	{
		double Ds { get;}
	}
}
