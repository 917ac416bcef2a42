/*
 * Liquid contract built on IVapor that adds settable constants and three calculations; GetPn and
 * GetEf also accept an optional StringBuilder for a log.
 */
using System.Text;
using telrara.Objects;
using zennoren.Objects;
using zennoren.Info;

namespace zennoren.Objects
{
  public interface ILiquid : IVapor
  {
    double getNu(double v, double t);
    double Tvsp {get; set;}		// температура вспышки паров нефти и нефтепродуктов, °C
    double A {get; set;}
    double B {get; set;}
    double Ca {get; set;}
    double Cp {get; set;}
    double L {get; set;}
    double GetPn(double t, System.Text.StringBuilder log = null);
	/// <summary>
	/// The parameter L has the same name as the L property, so implementers must write this.L to
	/// reach the property inside this method.
	/// </summary>
	double GetEf(double d, double L, System.Text.StringBuilder log = null);
	}
}
