/*
 * A liquid fire event that mirrors another CLiquidFireEvent, held in the hidden SourceObject link,
 * instead of generating its own task. After its children are calculated, it clones the source's
 * CLiquidFireCalcTask and places the clone under itself. It then rebuilds per-point risk from the
 * clone's danger values, the wind probabilities and this event's own _Q. Field points are copied
 * from the source and scaled by the ratio of the two Q values.
 */
using telrara.Objects;
using devDept.Geometry;
using devDept.Graphics;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Objects.Calculation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zennoren.Objects.TreeEvents
{
    public class CLiquidFireEventDuplicate : CLiquidFireEvent, ITreeEventDuplicate
    {
        protected CLiquidFireEvent _SourceObject;

        public override void initialize()
        {
            base.initialize();
            CLinkProperty lp = new CLinkProperty("SourceObject", this, "_SourceObject");
            lp.IsVisible = false;
            addProperty(lp);
        }

        public ITreeEvent SourceObject { get => _SourceObject; set => setPropertyValue("SourceObject", value); }

        protected override void GenerateCalcTasks()
        {
        }

        protected override void CalculateAfterChilds()
        {
            // Requires SourceObject to be set and to hold a CLiquidFireCalcTask child.
            var task = (_SourceObject.getChild<CLiquidFireCalcTask>() as ICloneable).Clone() as CLiquidFireCalcTask;
            task.setParent(this);
            task.IsConsideringWindless = false;
            task.ActiveWindState = (EWindState)Int32.MaxValue;
            task.setPropertyValue("ConditionalProbabilityByWind", (double)0);
            PointsForEntity = _SourceObject.PointsForEntity;

            var fd = task.getChildCast<CLiquidFireDanger>();
            // For each point index i, risk is the sum over wind states of danger[wind][i] × wind
            // probability × _Q, and the point count comes from the first wind entry. For example,
            // probabilities 0.6 and 0.4 with danger 0.5 and 0.1 and _Q 0.01 give 0.0034.
            RiskValuesInPoints = Enumerable.Range(0, fd.DangerValuesInPointsByWind.First().Value.Count).Select(i => task.ConditionalProbabilitiesByWind.Sum(item => fd.DangerValuesInPointsByWind[item.Key][i] * item.Value * _Q)).ToList();

            // Replaces the set copied from the source above with the union of point indices over
            // all wind states.
            PointsForEntity = new HashSet<int>();
            foreach (HashSet<int> points in fd.PointsForEntityByWind.Values)
                PointsForEntity.UnionWith(points);
        }

        public override void CreateFieldPoints()
        {
            if (_SourceObject.FieldPoints != null)
            {
                // An empty source field is built first so the copy has content.
                if (_SourceObject.FieldPoints.IsEmpty())
                    _SourceObject.CreateFieldPoints();
                FieldPoints = new CFieldPoints(_SourceObject.FieldPoints);
                // A _Q of 0.002 against a source Q of 0.01 scales the copy by 0.2.
                FieldPoints.Scale(_Q / _SourceObject.Q);
                FieldPoints.UpdateEntities();
            }
        }
    }
}
