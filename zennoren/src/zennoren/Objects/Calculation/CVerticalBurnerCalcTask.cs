/*
 * Computes the thermal radiation of a vertical burning torch against distance and spreads it over
 * the factory's calculation mesh as heat flux. PrepareCalculationPoints first has
 * CalculateIsolines fill HeatFluxValues with GetQ sampled at geometrically growing distances. It
 * then picks the mesh points to evaluate: every zone point in fast mode, otherwise rings at those
 * distances. CalculateThis interpolates the sampled curve for each init point, reduces it by
 * shield protection and calls GenerateReport, which reruns GetQ with a report buffer for each
 * matching parametric result. CreateFieldPoints and AddSeries turn the stored values into a map
 * field and a chart.
 */
using telrara;
using telrara.Buses;
using telrara.Objects;
using telrara.Project;
using devDept.Geometry;
using LaTeX;
using Nevron.Chart.Wpf;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.Zones;
using zennoren.Objects.Incidents;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using zennoren.Properties;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Calculation
{
    [NotSerializingClass]
    class CVerticalBurnerCalcTask : CBurnerCalcTask
    {
        /// <summary>
        /// Filled by GenerateReport with the flux at each parametric result's distance.
        /// Dictionary.Add throws if the same result is added twice on one instance.
        /// </summary>
        public Dictionary<IParametricResult, double> HeatFluxValuesForParametricResults { get; protected set; } = new Dictionary<IParametricResult, double>();

        /// <summary>
        /// расчет Факелов горения
        /// до дифференциации по параметрическим сценариям
        /// сделано для быстроты расчетов
        /// </summary>
        public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            // Must run first, because the ring distances below and the interpolation in
            // CalculateThis read the HeatFluxValues it fills.
            CalculateIsolines();
            // In fast mode the points of every zone are taken as they are, and no rings are built
            // at the sampled distances.
            if (ParameterBus.getParameter("CalculationFast", false))
            {
                var zm = _model.getFirstObject<IFactory>().getDirectChildCast<IZonesManager>();
                zm.GetAllChildsCast<IZone>().ForEach(z => PointsForEntity.UnionWith(z.CalcPoints));
            }
            else
            {
                // The ring radii are the sampled distances. ToList makes a separate list of
                // doubles, so changing its last entry leaves HeatFluxValues itself unchanged.
                var distances = HeatFluxValues.Select(item => item.Item1).ToList();
                distances[distances.Count - 1] -= 0.7; //дистанция без учета припыления
                CIncident incident = getObjectCast<CIncident>();

                // Linear incidents get offset contours around the polyline vertices at each
                // distance, and other incidents get circles around the init point. AddPoint yields
                // mesh indices, and the HashSet drops repeated ones.
                if (incident is ILinearIncident)
                {
                    IPolylineObject polyLineObject = getObject<IObjectWithSubstance>() as IPolylineObject;

                    PointsForEntity = new HashSet<int>(distances.SelectMany(dist => Utils.GetOffsetPolygonPoints(polyLineObject.Vertices, false, dist, null).ToList())
                        .Select(p => calcMesh.AddPoint(p)));
                }
                else
                {
                    PointsForEntity = new HashSet<int>(distances.SelectMany(dist => Utils.GetCirclePolygon(incident.InitPoint, dist).Points.ToList())
                        .Select(p => calcMesh.AddPoint(p)));
                }
            }
            // Creates a CBurnerDanger child under this task before the children's calculation
            // points are prepared.
            Utils.CreateObject("CBurnerDanger", this);

            await this.PrepareCalculationPointsOfChilds(this, calcMesh, cancellationToken);
        }

        protected override void CalculateThis()
        {
            // The chart uses x values smoothed from the sampled distances, each paired with a
            // freshly computed GetQ rather than an interpolated value.
            ChartPoints = this.CalcSmoothXValues(HeatFluxValues, 3).ConvertAll(x => (x, GetQ(x)));

            CFactory parent = _model.getFirstObject<CFactory>();
            List<Point2D> calcMeshPoints = parent.CalcMesh.Points2D;
            var incident = getObjectCast<CIncident>();
            var shields = parent.GetAllShields();
            // Mesh points farther than the last sampled distance get 0 directly, with no
            // interpolation or shield check.
            double dangerouslessDistance = HeatFluxValues.Last().Item1;
            // One flux list is kept per init point, aligned by index with the mesh points. Zip
            // stops at whichever is shorter, the mesh-point list or that point's distance list.
            foreach (Point3D initPoint in incident.InitPoints)
            {
                List<double> distances = incident.DistancesFromInitPoint[initPoint];
                List<double> flux = calcMeshPoints.Zip(distances, (cp, distance) =>
                {
                    if (distance > dangerouslessDistance)
                        return 0;

                    double f = Utils.Interpolate(HeatFluxValues, distance);
                    Segment2D path = new Segment2D(initPoint, cp);
                    // Only the strongest single shield on the straight segment from the init point
                    // to the mesh point counts, and with no shields the rate is 0. Example: an
                    // interpolated flux of 10 with a best protect rate of 0.6 gives 4.
                    double protectRate = shields.Select(sh => sh.GetProtectRate(path, _Df)).DefaultIfEmpty(0).Max();
                    return f * (1 - protectRate);
                }).ToList();

                OFPValuesInPoints.Add(initPoint, flux);
            }
            if (!ParameterBus.getParameter("CalculationFast", false))
            {
                // Outside fast mode, shield points lying within the danger distance of at least
                // one init point are added, so the field covers them as well.
                PointsForEntity.UnionWith(parent.GetShieldsPointsForEntity().Where(i => incident.DistancesFromInitPoint.Any(d => d.Value[i] <= dangerouslessDistance)));
            }

            // Runs last, so HeatFluxValues and the flux lists are complete when the report calls
            // GetQ again.
            GenerateReport();
        }

        public override void CreateFieldPoints()
        {
            var points = _model.getFirstObject<CFactory>().CalcMesh.Points;
            // Evaluated lazily in AddRange. Each chosen mesh point gets as its height the largest
            // flux over all init points, which needs at least one entry in OFPValuesInPoints.
            var fieldPointsList = PointsForEntity.Select(i =>
            {
                Point pnt = points[i];
                double d = OFPValuesInPoints.Max(item => item.Value[i]);
                return new Point3D(pnt.X, pnt.Y, d);
            });
            // Range levels and smoothing come from settings under the keys given here, and levels
            // are labelled with at most one decimal.
            var legend = new ZennoRenLegend
            {
                Title = Resources.HeatFlux,
                Subtitle = telrara.Properties.Resources.mukVattPerM2,
                LegendRanges_key = "FireLegendRanges",
                LevelToStringConverter = level => $"{level:0.#}",
                IsSmooth_key = "IsFireLegendSmooth",
                Visible = false
            };

            FieldPoints.AddRange(fieldPointsList);
            FieldPoints.Legend = legend;
            FieldPoints.UpdateEntities();
        }

        protected override void CalculateIsolines()
        {
            base.CalculateIsolines();

            // In this method q is a distance scale, not a flux. If the flux 1 m outside the flame
            // edge (_Df/2 + 1) is already below 3.95, q is 3. Otherwise Utils.Dichotomy searches
            // for the distance where GetQ equals 3.95, starting from that point, first with the
            // limit 50 and then with 500. If both searches fail, an ArgumentException is thrown.
            const double isolineLevel = 3.95;
            double q;
            if (GetQ(_Df / 2 + 1) < isolineLevel)
                q = 3;
            else
            {
                q = _Df / 2 + 1;
                if (!Utils.Dichotomy(GetQ, isolineLevel, 0.05, ref q, 50)
                    && !Utils.Dichotomy(GetQ, isolineLevel, 0.05, ref q, 500))
                    throw new ArgumentException("Calc minHeatDistance exception");
            }

            // Point i lies at _Df/2 + 1 + 1.4^(i − PointsCount + 1)·q, so the last point sits q
            // beyond the start and each earlier one is closer by a factor of 1.4. Example: _Df =
            // 10, q = 20 and PointsCount = 3 give about 16.2, 20.3 and 26.
            for (int i = 0; i < PointsCount; i++)
            {
                //рассчитываем значения на экспоненциально увеличивающихся расстояниях
                double d = _Df / 2 + 1 + Math.Pow(1.4, i - PointsCount + 1) * q;
                HeatFluxValues[i] = (d, GetQ(d));
            }
            _latex.AddParagraph(@"Интенсивность теплового излучения в каждой точке территории объекта определена в соответствии с разделом~XIV приложения~3~[3] в зависимости от расстояния от места разгерметизации.");
        }

        /// <summary>
        /// точечная модель
        /// интенсивность теплового излучения пламени
        /// </summary>
        /// <param name="r">расстояние до облучаемого объекта от центра пламени, м</param>
        /// <returns>интенсивность теплового излучения, квт/м2</returns>
        public double GetQ(double r, params object[] args)
        {
            // Uses the flame length _Lf and diameter _Df. The params argument is never read; the
            // signature lets GetQ be passed as a delegate to Utils.Dichotomy.
            double L = _Lf;
            double D = _Df;
            var instB = getObjectCast<IObjectWithSubstance>();
            var v = instB.Substance as IVapor;

            double Ep;
            // The reporter buffer exists only while GenerateReport has set _prReport, so the text
            // deriving emissive power is collected only during report runs.
            var reporter = _prReport == null ? null : new StringBuilder();
            // Emissive power depends on the substance. Liquids use diameter and length. Gases use
            // diameter and a gas state taken from a tech gas apparatus or else a magistral gas.
            // Any other substance, or a gas with neither source, throws NotSupportedException.
            if (v is ILiquid vLiquid)
            {
                Ep = vLiquid.GetEf(D, L, reporter);
            }
            else if (v is IGas vGas)
            {
                EGasState gasState = instB.getObjectCast<ITechApparateGas>()?.GasState ?? (instB as IMagistralGas)?.GasState ?? throw new NotSupportedException();
                Ep = vGas.GetEf(D, gasState, reporter);
            }
            else
                throw new NotSupportedException();

            // если облучаемый объект в горящем резервуаре - облученность не рассчитывается
            if (r <= 0.5 * D)
            {
                // Infinity is returned only in report runs. Plain runs continue past the flame
                // radius, where X is clamped, so the sampled curve and the bisection always get
                // finite values.
                if (_prReport != null)
                {
                    _prReport.AddParagraph($"Расстояние от места разгерметизации ({r}~м) не превышает половину диаметра факела ({D / 2:0.#}~м), т.е. облучаемый объект находится в зоне непосредственного воздействия пламени, тепловой поток не рассчитывается.");
                    return double.PositiveInfinity;
                }
            }

            // значение не рассчитанных углов: реальное направление потока тепла от факела к облучаемой поверхности
            const double theta = 0;
            // With theta fixed at 0, sin is 0 and cos is 1, which simplifies A, B, C and F. The
            // report text prints these as the literals 1 and 0.
            double cosTheta = Math.Cos(theta);
            double sinTheta = Math.Sin(theta);

            // Keeping X at least 0.1 m outside the flame radius makes b = 2X/D greater than 1, so
            // D2 and F2 are real and F = a/b stays finite.
            double X = Math.Max(r, 0.1 + 0.5 * D); //обязательное условие расчета

            // Example: L = 20, D = 10 and r = 30 give X = 30, a = 4 and b = 6.
            double a = 2 * L / D;
            double b = 2 * X / D;
            double A = Math.Pow(a * a + (b + 1) * (b + 1) - 2 * a * (b + 1) * sinTheta, 0.5);
            double B = Math.Pow(a * a + (b - 1) * (b - 1) - 2 * a * (b - 1) * sinTheta, 0.5);
            double C = Math.Pow(1 + (b * b - 1) * cosTheta * cosTheta, 0.5);
            double D2 = Math.Pow((b - 1) / (b + 1), 0.5);
            double F = a * cosTheta / (b - a * sinTheta);
            double F2 = Math.Pow(b * b - 1, 0.5);

            // These are the vertical and horizontal view factors of a cylindrical flame, and Fq
            // below is the length of the vector (Fv, Fh).
            double Fv = 1 / Math.PI * (
                -F * Math.Atan(D2) +
                F * ((a * a + (b + 1) * (b + 1) - 2 * b * (1 + a * sinTheta)) / (A * B)) * Math.Atan(A * D2 / B) +
                cosTheta / C * (Math.Atan((a * b - F2 * F2 * sinTheta) / (F2 * C)) + Math.Atan(F2 * F2 * sinTheta / (F2 * C))));

            double Fh = 1 / Math.PI * (
                Math.Atan(1 / D2) +
                sinTheta / C * (Math.Atan((a * b - F2 * F2 * sinTheta) / (F2 * C)) + Math.Atan(F2 * F2 * sinTheta / (F2 * C))) -
                (a * a + (b + 1) * (b + 1) - 2 * (b + 1 + a * b * sinTheta)) / (A * B) * Math.Atan(A * D2 / B));

            // угловой коэффициент облученности
            double Fq = Math.Sqrt(Fv * Fv + Fh * Fh);

            //Коэффициент пропускания атмосферы
            double t = Math.Exp(-0.0007 * (X - 0.5 * D));

            // Transmission depends only on the distance beyond the flame edge. For X = 30 and D =
            // 10 it is exp(−0.0175) ≈ 0.983, so Ep = 40 with Fq = 0.1 gives q ≈ 3.93.
            double q = Ep * Fq * t;

            // The report repeats the calculation in LaTeX with values rounded for display. The
            // emissive-power text collected in reporter is appended after the transmission step.
            if (_prReport != null)
            {
                string LfLatex = this.Str("Lf");
                string DfLatex = this.Str("Df");
                string cosThetaLatex = "1";
                string sinThetaLatex = "0";
                // 2: Расчет углового коэффициента облученности
                _prReport.AddParagraph("Угол $\\theta$ принимается равным 0, $\\cos{\\theta} = 1$, $\\sin{\\theta} = 0$.");
                string XLatex = X.ToStringExToLatex("0.#");
                string aLatex = a.ToStringExToLatex("0.##");
                string bLatex = b.ToStringExToLatex("0.##");
                string ALatex = A.ToStringExToLatex("0.##");
                string BLatex = B.ToStringExToLatex("0.##");
                string CLatex = C.ToStringExToLatex("0.##");
                string D2Latex = D2.ToStringExToLatex("0.##");
                string FLatex = F.ToStringExToLatex("0.##");
                string F2Latex = F2.ToStringExToLatex("0.##");
                _prReport.AddParagraph("Расчетные величины:");
                _prReport.AddEquation($"a = \\frac{{2L}}{{d}} = \\frac{{2 \\cdot {LfLatex}}}{{{DfLatex}}} = {aLatex}; \\: b = \\frac{{2X}}{{d}} = \\frac{{2 \\cdot {XLatex}}}{{{DfLatex}}} = {bLatex};");
                _prReport.AddEquation($"A = \\sqrt{{a^2 + (b+1)^2 -2a(b+1) \\cdot \\sin\\theta}} = ");
                _prReport.AddEquation($"= \\sqrt{{{aLatex}^2 + ({bLatex}+1)^2 -2 \\cdot {aLatex} \\cdot({bLatex}+1) \\cdot {sinThetaLatex}}} = {ALatex};");
                _prReport.AddEquation($"B = \\sqrt{{a^2 + (b-1)^2 -2a(b-1) \\cdot \\sin\\theta}} = ");
                _prReport.AddEquation($"= \\sqrt{{{aLatex}^2 + ({bLatex}-1)^2 -2 \\cdot {aLatex} \\cdot({bLatex}-1) \\cdot {sinThetaLatex}}} = {BLatex};");
                _prReport.AddEquation($"C = \\sqrt{{1 + (b^2 - 1) \\cdot \\cos^2\\theta}} = \\sqrt{{1 + ({bLatex}^2 - 1) \\cdot {cosThetaLatex}^2}} = {CLatex};");
                string FvLatex = Fv.ToStringExToLatex("0.###");
                _prReport.AddParagraph("Фактор облученности для вертикальной площадки:");
                _prReport.AppendLine(@"\begin{multline*}");
                _prReport.AppendLine(@"F_V = \frac{1}{\pi} \cdot \left\{ -E \cdot \arctan D + E \cdot \left[ \frac{a^2 + (b+1)^2 - 2 \cdot b \cdot (1 + a \cdot \sin\theta)}{A \cdot B} \right]\right. \times \\");
                _prReport.AppendLine(@"\left. \times \arctan{\left( \frac{A \cdot D}{B} \right)} + \frac{\cos\theta}{C} \cdot \left[ \arctan{\left( \frac{a \cdot b - F^2 \cdot \sin\theta}{F \cdot C} \right)} + \arctan{\left(\frac{F^2 \cdot \sin\theta}{F \cdot C}\right)} \right] \right\} = \\");
                _prReport.AppendLine(@"= \frac{1}{\pi} \cdot \left\{ -" + FLatex + @" \cdot \arctan (" + D2Latex + @") + " + FLatex + @" \cdot \left[ \frac{" + aLatex + @"^2 + (" + bLatex + @"+1)^2 - 2 \cdot " + bLatex + @" \cdot (1 + " + aLatex + @" \cdot " + sinThetaLatex + @")}{" + ALatex + @" \cdot " + BLatex + @"} \right]\right. \times \\");
                _prReport.AppendLine(@"\left. \times \arctan{\left( \frac{" + ALatex + @" \cdot " + D2Latex + @"}{" + BLatex + @"} \right)} + \frac{" + cosThetaLatex + "}{" + CLatex + @"} \cdot \left[ \arctan{\left( \frac{" + aLatex + @" \cdot " + bLatex + @" - " + F2Latex + @"^2 \cdot " + sinThetaLatex + @"}{" + F2Latex + @" \cdot " + CLatex + @"} \right)} + \arctan{\left(\frac{" + F2Latex + "^2 \\cdot " + sinThetaLatex + @"}{" + F2Latex + @" \cdot " + CLatex + @"}\right)} \right] \right\} = \\");
                _prReport.AppendLine(@"= " + FvLatex + @".");
                _prReport.AppendLine(@"\end{multline*}");
                string FhLatex = Fh.ToStringExToLatex("0.###");
                _prReport.AddParagraph("Фактор облученности для горизонтальной площадки:");
                _prReport.AppendLine(@"\begin{multline*}");
                _prReport.AppendLine(@"F_H = \frac{1}{\pi} \cdot \left\{ \arctan \left(\frac{1}{D}\right) + \frac{\sin\theta}{C} \cdot \left[ \arctan{\left( \frac{a \cdot b - F^2 \cdot \sin\theta}{F \cdot C} \right)} + \arctan{\left(\frac{F^2 \cdot \sin\theta}{F \cdot C}\right)} \right] - \right.\\");
                _prReport.AppendLine(@"\left. - \left[ \frac{a^2 + (b+1)^2 - 2(b + 1 + a \cdot b \cdot \sin\theta)}{A \cdot B} \right] \cdot \arctan{\left( \frac{A \cdot D}{B} \right)} \right\} = \\");
                _prReport.AppendLine(@"= \frac{1}{\pi} \cdot \left\{ \arctan \left(\frac{1}{" + D2Latex + @"}\right) + \frac{" + sinThetaLatex + "}{" + CLatex + @"} \cdot \left[ \arctan{\left( \frac{" + aLatex + @" \cdot " + bLatex + @" - " + F2Latex + @"^2 \cdot " + sinThetaLatex + @"}{" + F2Latex + @" \cdot " + CLatex + @"} \right)} + \arctan{\left(\frac{" + F2Latex + @"^2 \cdot " + sinThetaLatex + @"}{" + F2Latex + @" \cdot " + CLatex + @"}\right)} \right] - \right.\\");
                _prReport.AppendLine(@"\left. - \left[ \frac{" + aLatex + @"^2 + (" + bLatex + @"+1)^2 - 2 \cdot (" + bLatex + @" + 1 + " + aLatex + @" \cdot " + bLatex + @" \cdot " + sinThetaLatex + @")}{" + ALatex + @" \cdot " + BLatex + @"} \right] \cdot \arctan{\left( \frac{" + ALatex + @" \cdot " + D2Latex + @"}{" + BLatex + @"} \right)} \right\} = \\");
                _prReport.AppendLine(@"= " + FhLatex + @".");
                _prReport.AppendLine(@"\end{multline*}");
                string FqLatex = Fq.ToStringExToLatex("0.###");
                _prReport.AddParagraph($"Угловой коэффициент облученности: $F_q = \\sqrt{{F^2_V + F^2_H}} = \\sqrt{{{FvLatex}^2 + {FhLatex}^2}} = {FqLatex}$.");
                _prReport.AddParagraph(@"Коэффициент пропускания атмосферы:");
                _prReport.AddEquation($@"\tau = \exp\left( -7 \cdot 10^{{-4}} \cdot \left( X - 0{{,}}5 \cdot d \right) \right) = \exp\left( -7 \cdot 10^{{-4}} \cdot \left( {XLatex} - 0{{,}}5 \cdot {DfLatex} \right) \right) = {t.ToStringExToLatex("0.###")}.");
                _prReport.Append(reporter.ToString());
                string qLatex = q.ToStringExToLatex("0.##");
                _prReport.AddParagraph($"Интенсивность теплового излучения: $q = E_f \\cdot F_q \\cdot \\tau = {Ep:0.#} \\cdot {FqLatex} \\cdot {t.ToStringExToLatex("0.###")} = {qLatex}~\\text{{{telrara.Properties.Resources.mukVattPerM2}}}$.");
            }
            return q;
        }

        /// <summary>
        /// For each parametric result whose report list contains this incident's parent apparatus,
        /// GetQ is rerun at the result's distance with _prReport set. This captures the full
        /// derivation in its own subsection. An infinite flux inside the flame is shown as ∞ in the
        /// table but stored as infinity in HeatFluxValuesForParametricResults.
        /// </summary>
        protected override void GenerateReport()
        {
            //ищем родительский объект для текущей ветви
            var factory = _model.getFirstObject<CFactory>();
            var resultsManager = factory.getDirectChildCast<IResultsManager>();
            if (resultsManager != null)
            {
                var SPRs = resultsManager.getChildsCast<IParametricResult>();
                if (SPRs.Any())
                {
                    IDangerEvent dangerEvent = this.getObjectCast<IDangerEvent>();
                    CIncident incident = dangerEvent.getObjectCast<CIncident>();
                    IObject parent = incident.getParent();
                    foreach (IParametricResult result in SPRs)
                    {
                        if (result.ApparatesToGenerateReports.ContainsKey(parent.getId()))
                        {
                            // A fresh buffer is made for each result and cleared afterwards, so
                            // GetQ calls outside this loop write no report text.
                            _prReport = new StringBuilder();
                            string latexString = $"{parent.Name.ToLatexValidString()}. {incident.Name.ToLatexValidString()}. {dangerEvent.Name.ToLatexValidString()}";
                            using (new CLatexSubSubSection(_prReport, latexString))
                            {
                                double q = GetQ(result.Distance);
                                string distanceString = double.IsPositiveInfinity(q) ? "∞" : $"{q:0.##}~{telrara.Properties.Resources.mukVattPerM2}";
                                TableContentForParametricResults.Add(result, distanceString);
                                HeatFluxValuesForParametricResults.Add(result, q);
                                result.DangerEventsReports.TryAdd(dangerEvent, _prReport);
                            }
                            _prReport = null;
                        }
                    }
                }
            }
        }

        public override void AddSeries(NChartControl nChartControl)
        {
            base.AddSeries(nChartControl);

            // The first chart's paint callback gets DrawingValues computed from ChartPoints and
            // the MaxLevel of each fire legend range, taken from ConfigBus or else the defaults.
            nChartControl.Charts[0].PaintCallback = new ZennorenNevronPaintCallback(nChartControl, telrara.Properties.Resources.mukVattPerM2)
            {
                DrawingValues = Utils.GetValuesPointsOnSeries(ChartPoints, ConfigBus.getParameter("FireLegendRanges", LegendDefaultSettings.FireLegendRanges).ConvertAll(range => range.MaxLevel))
            };
        }
    }
}
