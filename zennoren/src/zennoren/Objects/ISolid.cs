/*
 * Solid burnable substance whose GetEf takes no inputs besides an optional log.
 */
using System.Text;
using telrara.Objects;
using zennoren.Objects;
using zennoren.Info;

namespace zennoren.Objects
{
  public interface ISolid : IBurnableSubstance
  {
    double GetEf(System.Text.StringBuilder log = null);
  }
}
