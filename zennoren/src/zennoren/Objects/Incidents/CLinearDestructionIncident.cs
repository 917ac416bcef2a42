#if IncidentDiagnosticInfo
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using telrara.Buses;
using telrara.Objects;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Incidents;
using zennoren.Objects.Calculation;
using zennoren.Properties;
using LaTeX;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Incidents
{
    internal class CLinearDestructionIncident : CDestructionIncident
                                              , ILinearIncident
    {
        public override void initialize()
        {
            base.initialize();

            if (getProperty("Q") is IProperty propQ)
            {
                propQ.Order = 1;
                propQ.IsReadOnly = true;
            }
        }

        public async override Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            CalculateIncidentProperties();
            await this.PrepareCalculationPointsOfChilds(this, calcMesh, cancellationToken);

            CalculateInitPoints();
        }

        public override Point3D InitPoint
        {
            get
            {
                throw new NotImplementedException("Access to InitPoint not allowed to LinearIncident.");
            }
        }

        public override void CalculateInitPoints()
        {
            var allDangers = new List<CDanger>();
            getAllChildsCast(allDangers);
            var minDist = allDangers.Select(d => d.MaxDistanceBetweenLinearInitPoints)
                                    .Min();

            var lP = getObjectCast<IPolylineObject>();

            InitPoints.AddRange(Utils.GetLinearPathEvenlyPoints(lP.Vertices, minDist)
                                           .ConvertAll(p => new Point3D(p.X, p.Y, 0)));
        }

        protected override void CalculateIncidentProperties()
        {
            if (LatexGeneratedByParent is not null)
            {
                _latex.Append(LatexGeneratedByParent);
            }

            switch (getObjectCast<IObjectWithSubstance>())
            {
                case CPipelineLiquid pipelineLiquid:
                    Calc_PipelineLiquid(pipelineLiquid, pipelineLiquid.d);
                    break;
                case CMagistralLiquid magistralLiquid:
                    Calc_PipelineLiquid(magistralLiquid, magistralLiquid.D);
                    break;
                case CPipelineGas pipelineGas:
                    Calc_PipelineGas(pipelineGas, pipelineGas.d);
                    break;
                case CMagistralGas magistralGas:
                    Calc_MagistralGas(magistralGas, magistralGas.D);
                    break;
                default: throw new NotImplementedException();
            }
        }

        protected override void CalcRiskPolygon()
        {
            var radius = Math.Sqrt(_FlowingSquare / Math.PI);

            _latex.AddParagraph("Радиус круга, описывающего площадь горения, " +
                "составляет $" + radius.ToStringExToLatex("0.#") + "~\\text{м}$.");

            var li = getObjectCast<IPolylineObject>();
            if (li is not null)
            {
                using (var lineBufferRegion = new devDept.Eyeshot.Entities.Region(
                                              Utils.GetLineRegion(li.Vertices.ToArray(), 0.1)
                                                   .QuickOffset(radius, cornerType.Round, 0.1)))
                {
                    RiskPolygon = new Polygon2D(lineBufferRegion.ContourList
                                                  .Cast<LinearPath>()
                                                  .First()
                                                  .Vertices);
                }
            }
            else
            {
                throw new NotImplementedException();
            }

            this.UpdateEntities();
        }

        protected override double FlowingEntityZ => 0;
    }
}
#endif
