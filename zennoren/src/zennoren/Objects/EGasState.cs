/*
 * Gas state, liquified or compressed, that is passed to IGas.GetEf.
 */
namespace zennoren.Objects
{
  public enum EGasState
  {
    Liquified,
    Compressed
  }
}
