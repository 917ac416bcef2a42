/*
 * Methods for computing Ef; ceHydrogen has no explicit value, so it follows ceManual and equals 8.
 */
namespace zennoren.Objects
{
  public enum ECalcEfMethod
  {
    ceSPG = 0,
    ceSUG = 1,
    ceGasoline = 2,
    ceDiesel = 3,
    ceOil = 4,
    ceLiquid = 5, ceSolid = 6, ceManual = 7, ceHydrogen
  }
}
