/*
 * Result tied to a point: it reports a potential risk and an integer CalcPoint, and gathers
 * heat-flux and frequency pairs one call at a time.
 */
using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Objects;
using devDept.Eyeshot.Entities;

namespace zennoren.BaseClasses.Results
{
  public interface IPointResult : IResult, IPointObject 
  {
		/// <summary> потенциальный риск</summary>
		double PotentialRisk { get;}
		int CalcPoint { get; }
		void AddHeatfluxFrequency(double heatflux, double frequency);
	}
}
