using telrara.Objects;
using zennoren.Objects;
using zennoren.Controls;
using zennoren.Data;
using zennoren.Info;
using zennoren.Maps;

namespace zennoren.Objects
{
  /// <summary>
  /// Dust substance with its lower limit and sensitivity class.
  /// </summary>
  public interface IDust : IBurnableSubstance
  {
    double nkpv { get; set; }
    int SensitivityClass { get; set; }
        double CorrectBeta { get; set; }

    }
}
