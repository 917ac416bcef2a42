using System.Collections.Generic;
using System.Text;
using System.Collections.Concurrent;
using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Objects;
using devDept.Eyeshot.Entities;

namespace zennoren.BaseClasses.Results
{
  /// <summary>
  /// Result computed against a distance, holding per-event report texts for the overall report.
  /// </summary>
  public interface IParametricResult : IResult 
  {
    /// <summary> расстояние до расчетной точки </summary>
		double Distance {get;}
		/// <summary>
		/// Keyed by name, with values left as object, so callers must know the runtime type they
		/// store under each key.
		/// </summary>
		Dictionary<string, object> ApparatesToGenerateReports { get; }
		/// <summary> отчет по деревья по каждой ОС и группе выражения проверки (для общего отчета) </summary>
    ConcurrentDictionary<IDangerEvent, StringBuilder> DangerEventsReports { get; }
  }
  
}
