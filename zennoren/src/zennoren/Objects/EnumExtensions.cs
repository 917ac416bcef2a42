/*
 * Maps four enums (gas state, calculation method, vapor pressure formula, supply method) to
 * display strings taken from the project's Resources. Each mapping is a switch with one case per
 * listed value and throws ArgumentException without a message for anything else, including a value
 * cast from an unlisted integer, so a new enum member needs its case added here.
 */
using zennoren.BaseClasses;
using zennoren.Properties;
using static zennoren.Properties.Resources;

namespace zennoren.Objects
{
  public static class EGasStateExtensions
  {
    /// <summary>
    /// Liquified and Compressed resolve through the static import of Resources, the same class the
    /// other switches name in full.
    /// </summary>
    public static string ToLocalizedString(this EGasState me)
    {
      switch (me)
      {
        case EGasState.Liquified:
          return Liquified;
        case EGasState.Compressed:
          return Compressed;
        default:
          throw new System.ArgumentException();
      }
    }
  }

  public static class ECalcEfMethodExtensoins
  {
    /// <summary>
    /// Nine methods are listed, ceManual and ceHydrogen included; each returns the resource string
    /// of the same name.
    /// </summary>
    public static string ToLocalizedString(this ECalcEfMethod me)
    {
      switch (me)
      {
        case ECalcEfMethod.ceSPG :
          return Resources.ceSPG;
        case ECalcEfMethod.ceSUG :
          return Resources.ceSUG;
        case ECalcEfMethod.ceGasoline :
          return Resources.ceGasoline;
        case ECalcEfMethod.ceDiesel :
          return Resources.ceDiesel;
        case ECalcEfMethod.ceOil :
          return Resources.ceOil;
        case ECalcEfMethod.ceLiquid :
          return Resources.ceLiquid;
        case ECalcEfMethod.ceSolid :
          return Resources.ceSolid;
        case ECalcEfMethod.ceManual :
          return Resources.ceManual;
        case ECalcEfMethod.ceHydrogen :
          return Resources.ceHydrogen;
        default:
          throw new System.ArgumentException();
      }
    }
  }
  
  public static class EVaporPressureFormulaTypeExtension
  {
    /// <summary>
    /// Three formula types map to VaporPressure-prefixed resource strings.
    /// </summary>
    public static string ToLocalizedString(this EVaporPressureFormulaType me)
    {
      switch (me)
      {
        case EVaporPressureFormulaType.vpAntione: return VaporPressureAntoine;
        case EVaporPressureFormulaType.vpSuchkov: return VaporPressureSuchkov;
        case EVaporPressureFormulaType.vpUser: return VaporPressureUser;
        default: throw new System.ArgumentException();
      }
    }
  }
  
  public static class ESupplyMethodExtensions
  {
    /// <summary>
    /// Returns the gravity, pressure or vacuum resource string for the three supply methods.
    /// </summary>
    public static string ToLocalizedString(this ESupplyMethod me)
    {
      switch (me)
      {
        case ESupplyMethod.ByGravity: return zennoren.Properties.Resources.ByGravity;
        case ESupplyMethod.ByPressure: return zennoren.Properties.Resources.ByPressure;
        case ESupplyMethod.ByVacuum: return zennoren.Properties.Resources.ByVacuum;
        default: throw new System.ArgumentException();
      }
    }
  }
}
