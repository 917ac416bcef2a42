/*
 * Depressurization of a pipeline or trunk line whose fire spreads along the whole route. Incident
 * properties are computed first according to the pipe type, the children are prepared next, and
 * only then are ignition points spaced evenly along the route at the smallest spacing any
 * descendant danger allows. The risk polygon is the route widened by the radius of a circle whose
 * area equals the flowing area, and its graphics sit at ground level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Buses;
using telrara.Objects;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Incidents;
using zennoren.Properties;
using telrara.Common;
using LaTeX;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using System.Threading;
using System.Threading.Tasks;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Incidents
{
    internal class CLinearDepressurizationIncident : CDepressurizationIncident, ILinearIncident
    {
        public override void initialize()
        {
            base.initialize();

            var q = getProperty("Q");
            if (q != null)
            {
                q.Order = 1;
                q.IsReadOnly = true;
            }

            // Places Q first and the diameter d second in the property list.
            getProperty("d").Order = 2;
        }

        public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            // Unlike the base, there is no cancellation check at entry, and init points come last,
            // after the children are prepared, because their spacing is read from descendant
            // CDanger objects.
            CalculateIncidentProperties();
            await ICalculatingObjectExtentions.PrepareCalculationPointsOfChilds(this, this, calcMesh, cancellationToken);
            CalculateInitPoints();
        }

        /// <summary>
        /// A linear incident has many points along the route, so reading a single InitPoint throws;
        /// callers use InitPoints.
        /// </summary>
        public override Point3D InitPoint => throw new NotImplementedException("Access to InitPoint not allowed to LinearIncident.");

        public override void CalculateInitPoints()
        {
            var hs = new List<Objects.Calculation.CDanger>();
            getAllChildsCast(hs);
            // Takes the minimum over all descendant dangers; with none, Min on the empty sequence
            // throws InvalidOperationException.
            double tol = hs.Select(d => d.MaxDistanceBetweenLinearInitPoints).Min();
            var poly = getObjectCast<zennoren.BaseClasses.IPolylineObject>().Vertices;
            // Points are flattened to Z = 0 before being added.
            InitPoints.AddRange(Utils.GetLinearPathEvenlyPoints(poly, tol).ConvertAll((p) => new Point3D(p.X, p.Y, 0)));
        }

        protected override void CalculateIncidentProperties()
        {
            if (LatexGeneratedByParent != null)
            {
                // Text supplied by the parent goes before this incident's own report text.
                _latex.Append(LatexGeneratedByParent);
            }

            var g           = getObject<IObjectWithSubstance>();
            var pipeL       = g as CPipelineLiquid;
            var magL        = g as CMagistralLiquid;
            var pipeG       = g as CPipelineGas;
            var magG        = g as CMagistralGas;

            // Trunk liquid lines share the pipeline liquid routine; any other source type throws.
            if (pipeL != null)
            {
                Calc_PipelineLiquid(pipeL, _d);
            }
            else if (magL != null)
            {
                Calc_PipelineLiquid(magL, _d);
            }
            else if (pipeG != null)
            {
                Calc_PipelineGas(pipeG, _d);
            }
            else if (magG != null)
            {
                Calc_MagistralGas(magG, _d);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        protected override void CalcRiskPolygon()
        {
            // Radius of the circle with the flowing area: 314.16 gives √(314.16/π) = 10.
            var r = Math.Sqrt(_FlowingSquare / Math.PI);
            _latex.AddParagraph($"Радиус круга, описывающего площадь горения, составляет ${r.ToStringExToLatex("0.#")}~\\text{{м}}$.");

            var pl = getObjectCast<zennoren.BaseClasses.IPolylineObject>();
            if (pl != null)
            {
                // The route becomes a 0.1-wide strip, is offset by r with rounded corners, and the
                // first contour of the result becomes the outline.
                using (var reg = new devDept.Eyeshot.Entities.Region(Utils.GetLineRegion(pl.Vertices.ToArray(), 0.1).QuickOffset(r, devDept.Eyeshot.Entities.cornerType.Round, .1)))
                {
                    RiskPolygon = new Polygon2D((reg.ContourList.First() as devDept.Eyeshot.Entities.LinearPath).Vertices);
                }
            }
            else
            {
                throw new NotImplementedException();
            }

            UpdateEntities();
        }

        /// <summary>
        /// Fire graphics for a linear incident are drawn at ground level.
        /// </summary>
        protected override double FlowingEntityZ => 0;
    }
}
