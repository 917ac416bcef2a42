/*
 * Detects natural gas by a case-insensitive match on the mixture name and, once, switches it to
 * the ceSPG method with psi 0.08 before calling UpdatePropertiesCondition(false).
 */
using System;

namespace zennoren.Objects
{
  public static class IMixtureGasExtentions
  {
    public static bool IsSPG(this IMixtureGas mixtureGas)
    {
      return mixtureGas.Name.ToLower().Contains("природный газ");
    }

    public static void UpdatePropertiesIfSPG(
      this IMixtureGas mixtureGas
      )
    {
      if (mixtureGas.IsSPG())
      {
        // Skipped when the method is already ceSPG, so a later psi edit survives repeat calls.
        if (mixtureGas.CalcEfMethod != ECalcEfMethod.ceSPG)
        {
          mixtureGas.CalcEfMethod = ECalcEfMethod.ceSPG;
          mixtureGas.psi = 0.08;

          mixtureGas.UpdatePropertiesCondition(false);
        }
      }
    }
  }
}
