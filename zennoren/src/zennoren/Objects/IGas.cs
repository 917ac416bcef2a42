using System.Text;
using telrara.Objects;
using zennoren.Objects;
using zennoren.Info;

namespace zennoren.Objects
{
  public interface IGas : IVapor
  {
    /// <summary>
    /// Both overloads return the density and pass the calculation steps out through result_ and
    /// log.
    /// </summary>
    double getRo_gas(double t, out string result_, out string log);
    double getRo_gas(double t, double p, out string result_, out string log);
    double Pc { get; }
    double Tc { get; }
    /// <summary> удельная теплота парообразования при температуре кипения, Джоуль/моль</summary>
    double L_Jpermol { get; set; }
    /// <summary> удельная теплота парообразования при температуре кипения, Джоуль/кг</summary>
    double L_Jperkg { get; }
    /// <summary> теплоемкость газа в сжиженном состоянии</summary>
    double Cp_liquid { get; set; }
		/// <summary>
		/// Writes the calculation steps into log when one is given; the default null leaves them
		/// out.
		/// </summary>
		double GetEf(double d, EGasState gasState, System.Text.StringBuilder log = null);
	}
}
