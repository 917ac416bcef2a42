/*
 * Three supply methods: by pressure, by gravity or by vacuum; ByPressure is zero.
 */
namespace zennoren.Objects
{
  public enum ESupplyMethod
  {
    ByPressure,
    ByGravity,
    ByVacuum
  }
}
