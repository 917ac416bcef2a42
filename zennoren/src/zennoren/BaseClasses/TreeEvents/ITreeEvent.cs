using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses;

namespace zennoren.BaseClasses.TreeEvents
{
  /// <summary>
  /// Tree event that also carries the flow rate for its branch.
  /// </summary>
  public interface ITreeEvent : ITreeElement
  {
    /// <summary> расход для данной ветви</summary>
    double Q {get; set;}
		
  }
}
