/*
 * Tree event that also takes part in reporting and carries a settable report number.
 */
using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.Objects;

namespace zennoren.BaseClasses.TreeEvents
{
  public interface IDangerEvent : ITreeEvent, IReportingObject
  {
		int NumberInReport { get; set; }
  }
}
