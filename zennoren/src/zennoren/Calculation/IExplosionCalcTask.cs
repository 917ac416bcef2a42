/*
 * Explosion calculation task that exposes two arrays of named tuples. Each tuple pairs a Pa value
 * with either an improbability or a kPa value.
 */
using zennoren.BaseClasses.Calculation;
using zennoren.Objects;
using telrara.Objects;
using zennoren.BaseClasses.Zones;

namespace zennoren.Calculation
{
	public interface IExplosionCalcTask : ICalcTask
	{
		(double Pa, double improbability)[] DPValues { get; }
		(double Pa, double kPa)[] IValues  { get; }
	}
}
