using telrara.Objects;
using zennoren.BaseClasses.Calculation;

namespace zennoren.BaseClasses.TreeEvents
{
  /// <summary>
  /// Copy of another event. Changes to SourceObject are not pushed to the copy by this contract.
  /// </summary>
  public interface ITreeEventDuplicate : ITreeEvent
  {
    /// <summary> событие, подобие которого является данное событие</summary>
    ITreeEvent SourceObject { get; set; }
  }
}
