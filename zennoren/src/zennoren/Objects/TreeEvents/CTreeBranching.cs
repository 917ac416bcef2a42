/*
 * Abstract base for branching nodes that only supplies their shared image and leaves CalculateThis
 * to subclasses.
 */
using telrara.Common;
using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Properties;

namespace zennoren.Objects.TreeEvents
{
    public abstract class CTreeBranching : CTreeElement, ITreeBranching
    {
        public override string ImageName => "TreeBranching.png";
    }
}
