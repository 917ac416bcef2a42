/*
 * Shared contract for event-tree nodes: a settable branch value, a CalculateProbability step, and
 * a flag marking whether the node is on the positive branch.
 */
using telrara.Objects;
using zennoren.BaseClasses.Calculation;

namespace zennoren.BaseClasses.TreeEvents
{
  public interface ITreeElement : IObject, IRiskObject, IDiagramObject, IImagedObject
  {
    /// <summary> вероятность прохождения по данной ветви</summary>
    double P {get; set;}
		void CalculateProbability();
		bool IsOnPositiveBranch {get;set;}
  }
}
