/*
 * Burnable dust substance that adds nkpv, SensitivityClass and CorrectBeta; the last two are also
 * declared on IVapor.
 */
using telrara.Objects;
using zennoren.Objects;
using zennoren.Info;

namespace zennoren.Objects
{
  public interface IDust : IBurnableSubstance
  {
    double nkpv { get; set; }
    int SensitivityClass { get; set; }
        double CorrectBeta { get; set; }

    }
}
