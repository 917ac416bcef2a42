/*
 * Vapor pressure formula choice: vpAntione, vpSuchkov or vpUser; vpAntione is zero.
 */
namespace zennoren.Objects
{
  public enum EVaporPressureFormulaType
  {
    vpAntione, vpSuchkov, vpUser
  }
}
