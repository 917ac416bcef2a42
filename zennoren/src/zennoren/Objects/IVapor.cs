/*
 * Base of IGas and ILiquid: adds M, Clow, Tkip, Ro_liquid and getRo_vapor(t); SensitivityClass and
 * CorrectBeta repeat the members on IDust.
 */
using telrara.Objects;
using zennoren.Objects;
using zennoren.Info;

namespace zennoren.Objects
{
  public interface IVapor : IBurnableSubstance
  {
    double M { get; set; }
    double Clow { get; set; }
    double Tkip { get; set; }
    double getRo_vapor(double t);
    double Ro_liquid { get; set; }
    int SensitivityClass { get; set; }
        double CorrectBeta { get; set; }

    }
}
