/*
 * Computes the conditional probability that a person is killed by the pressure wave of an
 * explosion, as a function of distance and over the site's calculation mesh. CalculateIsolines
 * turns the parent CExplosionCalcTask's tabulated overpressure and impulse into a
 * distance-to-probability table (DangerValues) through a probit function. CalculateThis reuses
 * that table: it builds the chart curve, interpolates a value for every mesh point and then writes
 * per-point report sections. CreateFieldPoints and AddSeries only display results that
 * CalculateThis has already stored, so they must run after it.
 */
using System.Linq;
using telrara.Buses;
using LaTeX;
using System;
using System.Drawing;
using telrara.Objects;
using telrara.Project;
using devDept.Geometry;
using LaTeX;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.Zones;
using zennoren.Objects.Incidents;
using zennoren.Objects.Results;
using zennoren.Objects.TreeEvents;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using Nevron.Dom;
using Nevron.GraphicsCore;
using StandardAxis = Nevron.Chart.StandardAxis;
using System.Threading.Tasks;
using System.Threading;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Calculation
{
    [NotSerializingClassAttribute]
    class CExplosionDanger : CDanger
    {
        /// <summary>
        /// Runs CalculateIsolines so DangerValues is filled before CalculateThis interpolates from
        /// it. The mesh point indices come from the explosion task, so this class adds no mesh
        /// points of its own.
        /// </summary>
        public override async Task PrepareCalculationPoints(BaseClasses.Calculation.CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            CalculateIsolines();

            PointsForEntity = getObjectCast<CExplosionCalcTask>().PointsForEntity;
        }

        public override double MaxDistanceBetweenLinearInitPoints
        {
            get
            {
                // The distance column of table entry 10 (the eleventh row), so the limit follows
                // the explosion's own distance scale.
                return DangerValues[10].Item1;
            }
        }

        protected override async Task CalculateThis()
        {
            CExplosionCalcTask explosion = _parent as CExplosionCalcTask;
            // Maps each chart distance to a probability with the probit chain V = (17500/ΔP)^8.4 +
            // (290/I)^9.3 and Pr = 5 − 0.26·ln V, using the task's pressure and impulse at that
            // distance.
            ChartPoints = explosion.ChartPoints.ConvertAll(p =>
            {
                var dPressure = explosion.GetP(p.Item1);
                var impulse = explosion.GetI(p.Item1);
                var pemc = Math.Pow(17500 / dPressure, 8.4) + Math.Pow(290 / impulse, 9.3);
                var pr = 5 - 0.26 * Math.Log(pemc);
                // A non-positive probit falls back to CHART_DANGER_MINIMUM rather than zero,
                // because the Y axis set up in AddSeries is logarithmic and cannot plot zero.
                if (pr > 0)
                    return (p.Item1, Utils.Qd(pr));
                else
                    return (p.Item1, CHART_DANGER_MINIMUM);
            });

            var factory = _model.getFirstObject<CFactory>();

            var calcMeshPoints = factory.CalcMesh.Points;
            var explosionEvent = this.getObjectCast<CExplosionEvent>();
            // For each mesh point index i, looks up the point's distance from each initiation
            // point, interpolates DangerValues at that distance, and averages the results.
            // Example: two initiation points giving 0.2 and 0.0 yield 0.1 for that point.
            DangerValuesInPoints = Enumerable.Range(0, calcMeshPoints.Count).Select(i => explosionEvent.DistancesFromInitPoint.Average(distances =>
            {
                var distance = distances.Value[i];
                return Utils.Interpolate(DangerValues, distance);
            })).ToList();
            GenerateReport();
        }

        public override void CreateFieldPoints()
        {
            var calcMeshPoints = _model.getFirstObject<CFactory>().CalcMesh.Points;
            // Only the mesh indices in PointsForEntity become field points; DangerValuesInPoints
            // is indexed by the same mesh indices.
            foreach (var i in PointsForEntity)
            {
                var p = calcMeshPoints[i];
                var level = DangerValuesInPoints[i];
                FieldPoints.Add(p.X, p.Y, level);
            }

            FieldPoints.Legend = new ZennoRenLegend()
            {
                Title = Properties.Resources.DeathProbability,
                Subtitle = " ",
                LegendRanges_key = "DangerLegendRanges",
                LevelToStringConverter = (level) => string.Format("{0:0.###}", level),
                IsSmooth_key = "IsDangerLegendSmooth",
                Visible = false
            };

            FieldPoints.UpdateEntities();
        }

        public override void UpdateCiviliansDeadCount()
        {
            CalcCiviliansDeadCount(zone =>zone is ICivilianZone);
        }


        protected override void CalculateIsolines()
        {
            // The explanatory paragraph goes into the shared LaTeX output before the table is
            // filled.
            _latex.AddParagraph("Вероятность поражения человека волной давления при взрыве в каждой точке территории объекта определена в соответствии с разделом~I приложения~4~[3] в зависимости от расстояния от центра облака.");

            CExplosionCalcTask explosion = _parent as CExplosionCalcTask;

            // The last row, index 15, takes the task's last distance with zero probability, which
            // closes the table at its far end.
            DangerValues[15] = (explosion.DPValues[15].Item1, 0);
            // Rows 0–14 pair each tabulated distance with Qd of the probit. Overpressure and
            // impulse are read by the same index from DPValues and IValues, so both tables must
            // list their distances in the same order.
            for (int i = 0; i < 15; i++)
            {
                var distance = explosion.DPValues[i].Item1;
                var dPressure = explosion.DPValues[i].Item2;
                var impulse = explosion.IValues[i].Item2;
                var pemc = Math.Pow(17500 / dPressure, 8.4) + Math.Pow(290 / impulse, 9.3);
                var pr = Utils.Qd(5 - 0.26 * Math.Log(pemc));
                DangerValues[i] = (distance, pr);
            }
        }

        protected override void GenerateReport()
        {
            var factory = _model.getFirstObject<CFactory>();
            var resultsManager = factory.getDirectChildCast<IResultsManager>();
            // No results manager, or no parametric results, means there is nothing to report on.
            if (resultsManager == null)
                return;
            var parResults = resultsManager.getChildsCast<IParametricResult>();
            if (!parResults.Any())
                return;

            var calcTask = _parent as CExplosionCalcTask;
            var explosionEvent = calcTask.getObjectCast<IDangerEvent>();
            foreach (var parResult in parResults)
            {
                // Skips results whose report set does not contain the id of this event's substance
                // object.
                if(!parResult.ApparatesToGenerateReports.ContainsKey(explosionEvent.getObjectCast<IObjectWithSubstance>().getId()))
                    continue;
                var report = parResult.DangerEventsReports[explosionEvent];
                // Overpressure and impulse precomputed by the task for this result's location,
                // used in place of the distance table.
                var (dPressure, impulse) = calcTask.CalcValuesForParametricResults[parResult];
                var pemc = Math.Pow(17500 / dPressure, 8.4) + Math.Pow(290 / impulse, 9.3);
                var pr = 5 - 0.26 * Math.Log(pemc);
                var probability = Utils.Qd(pr);
                var dPressureStr = dPressure.ToStringExToLatex("e3");
                var impulseStr = impulse.ToStringExToLatex("0.#");
                var pemcStr = pemc.ToStringExToLatex("0.###");
                var prStr = pr.ToStringExToLatex("0.###");
                var probStr = probability.ToStringExToLatex("0.######");
                report.AddParagraph("Величина параметра $V$:");
                report.AddEquation(@"V = \left( \frac{17500}{\Delta P} \right)^{8{,}4} + \left( \frac{290}{I^+} \right)^{9{,}3} = " +
                    @"\left( \frac{17500}{" + dPressureStr + @"} \right)^{8{,}4} + \left( \frac{290}{" + impulseStr + @"} \right)^{9{,}3} = " + pemcStr + ".");
                report.AddParagraph("Значение пробит-функции составляет:");
                report.AddEquation(@"Pr = 5 - 0{,}26 \cdot \ln V = 5 - 0{,}26 \cdot \ln " + pemcStr + " = " + prStr + ".");
                // For a non-positive probit the report states the probability is zero, but the
                // table still receives probStr.
                if (pr <= 0)
                    report.AddParagraph("Значение пробит-функции не выше нуля, следовательно, условная вероятность поражения человека волной давления в рассматриваемой точке принимается равной нулю.");
                else
                {
                    report.AddParagraph("Условная вероятность поражения человека волной давления в рассматриваемой точке:");
                    report.AddEquation(@"Q_d = \frac{1}{\sqrt{2\pi}} \int\limits_{-∞}^{" + prStr + @"-5} \exp \left( -\frac{U^2}{2} \right) \cdot dU = " + probStr + ".");
                }
                TableContentForParametricResults.Add(parResult, probStr);
            }
            
        }
        public override void AddSeries(Nevron.Chart.Wpf.NChartControl nChartControl)
        {
            NChart chart = nChartControl.Charts[0];
            nChartControl.Legends[0].Visible = false;

            // Curve drawn from ChartPoints, so CalculateThis must have run first.
            NLineSeries dSeries = (NLineSeries)chart.Series.Add(SeriesType.Line);
            dSeries.UseXValues = true;
            ChartPoints.ForEach(p => dSeries.AddDataPoint(new NDataPoint(p.Item1, p.Item2)));
            dSeries.DataLabelStyle.Visible = false;
            dSeries.BorderStyle.Color = System.Drawing.Color.Red;
            dSeries.BorderStyle.Width = new Nevron.GraphicsCore.NLength(2, Nevron.GraphicsCore.NGraphicsUnit.Point);


            var xAxisLinearConfigurator = new NLinearScaleConfigurator();
            xAxisLinearConfigurator.Title.Text = Properties.Resources.DistanceFromCloudCenterAxisTitle;
            chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator = xAxisLinearConfigurator;
            // Initial X view spans 0–100.
            chart.Axis(StandardAxis.PrimaryX).View = new NRangeAxisView(new NRange1DD(0, 100), true, false);

            // Logarithmic Y axis for probabilities that span several orders of magnitude, with
            // dashed minor grid lines and a scientific label format.
            var yAxisLogarithmicConfigurator = new NLogarithmicScaleConfigurator();
            yAxisLogarithmicConfigurator.Title.Text = Properties.Resources.DeathProbability;
            yAxisLogarithmicConfigurator.MajorTickMode = MajorTickMode.CustomStep;
            yAxisLogarithmicConfigurator.CustomStep = 1.0;
            yAxisLogarithmicConfigurator.MinorTickCount = 8;
            yAxisLogarithmicConfigurator.LabelValueFormatter = new ZennoRenNevronScientificValueFormatter();
            yAxisLogarithmicConfigurator.MajorGridStyle.SetShowAtWall(ChartWallType.Back, true);
            yAxisLogarithmicConfigurator.MinorGridStyle.LineStyle.Pattern = LinePattern.Dash;
            yAxisLogarithmicConfigurator.MinorGridStyle.SetShowAtWall(ChartWallType.Back, true);
            chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator = yAxisLogarithmicConfigurator;
        }

        public override string ChartCaption => "Условная вероятность поражения человека волной давления";
        public override string ScreenshotCaption => "Поле условной вероятности поражения человека волной давления";
    }
}
