/*
 * Active map tool: none, scale or north; None is zero.
 */
namespace zennoren.Controls
{
  public enum MapSelectedInstrument
  {
    None,
    Scale,
    North
  }
}
