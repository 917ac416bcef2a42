/*
 * Incident contract whose one addition is a step that computes its initial points.
 */
using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.Incidents;

namespace zennoren.BaseClasses.Incidents
{
    public interface ILinearIncident : IIncident
    {
        void CalculateInitPoints();
    }
}
