/*
 * Computes the conditional probability of death from a flash fire, modelled as a step: a constant
 * value inside a danger radius and zero outside it. CalculateIsolines sets that radius from the
 * parent CFlashCalcTask and fills DangerValues. PrepareCalculationPoints places extra mesh points
 * around the radius edge. CalculateThis assigns every mesh point a value, then writes report
 * sections for the parametric results. The step value depends on whether the task reports a burner
 * (jet) case: 1/12 for a burner, otherwise 1. The radius is held in _DangerRadius and exposed as a
 * read-only property so report text can print it.
 */
using telrara.Buses;
using telrara.Objects;
using telrara.Project;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LaTeX;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using Nevron.Dom;
using Nevron.GraphicsCore;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.Zones;
using zennoren.Objects.Incidents;
using zennoren.Objects.Results;
using zennoren.Objects.TreeEvents;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using StandardAxis = Nevron.Chart.StandardAxis;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Calculation
{
    [NotSerializingClassAttribute]
    class CFlashDanger : CDanger
    {

        /// <summary>
        /// NaN until CalculateIsolines assigns it; Clear restores NaN.
        /// </summary>
        protected double _DangerRadius = Double.NaN;
        public override void initialize()
        {
            base.initialize();
            // Registered under the same name as the DangerRadius property, and
            // StrF("DangerRadius") reads it from there to format the value for LaTeX.
            var DangerRadius = new CDoubleProperty("DangerRadius", this)
            {
                DisplayName = Properties.Resources.DangerRadius,
                MeasureUnit = telrara.Properties.Resources.muMeter,
                Format = "0.#",
                IsReadOnly = true
            };
            addProperty(DangerRadius);
        }

        public double DangerRadius
        {
            get => _DangerRadius;
            set => _DangerRadius = value;
        }

        public override void Clear()
        {
            _DangerRadius = Double.NaN;
            base.Clear();
        }

        public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            // Must run first: every branch below depends on _DangerRadius.
            CalculateIsolines();

            // In fast mode the task's mesh indices are reused and no points are added.
            if (ParameterBus.getParameter("CalculationFast", false))
            {
                PointsForEntity = getObjectCast<CFlashCalcTask>().PointsForEntity;
                return;
            }

            var evnt = this.getObjectCast<CFlashEvent>();
            var incident = this.getObject<CIncident>();
            if (!(incident is ILinearIncident))
            {
                // Point-like incident: two circles about the initiation point at R ± 0.7 resolve
                // the sharp step at the radius. Example: R = 20 gives rings at 19.3 and 20.7. Each
                // index returned by AddPoint is kept in PointsForEntity.
                new double[] { _DangerRadius - 0.7, _DangerRadius + 0.7 }.SelectMany(r => Utils.GetCirclePolygon(evnt.InitPoint, r).Points).ToList()
                    .ForEach(p => PointsForEntity.Add(calcMesh.AddPoint(p)));
            }
            else
            {
                var polylineIncident = this.getObject<IObjectWithSubstance>() as IPolylineObject;
                var polyline = polylineIncident.Vertices;
                // Linear incident: offset outlines of the polyline at 0.25R, 0.5R, 0.75R and at R
                // ± 0.7.
                new double[] { _DangerRadius * 0.25, _DangerRadius * 0.5, _DangerRadius * 0.75, _DangerRadius - 0.7, _DangerRadius + 0.7 }.SelectMany(r => Utils.GetOffsetPolygonPoints(polyline, false, r)).ToList()
                    .ForEach(p => PointsForEntity.Add(calcMesh.AddPoint(p)));
            }

        }


        public override double MaxDistanceBetweenLinearInitPoints
        {
            get
            {
                // A third of the danger radius. Example: R = 30 allows 10 between initiation
                // points.
                return _DangerRadius / 3;
            }
        }

        protected override async Task CalculateThis()
        {
            // Chart curve is a step: 1 up to R, a vertical drop to 0 at R, then 0 out to 1.5R.
            ChartPoints = new List<(double, double)>
            {
                (0, 1), (_DangerRadius, 1), (_DangerRadius, 0), (1.5*_DangerRadius, 0)
            };

            var flash = _parent as CFlashCalcTask;
            var factory = _model.getFirstObject<CFactory>();
            // A burner uses 1/12 as the in-zone probability; other cases use 1.
            double dangerInFlash = flash.IsItBurner() ? 1.0 / 12.0 : 1.0;
            var calcMeshPoints = factory.CalcMesh.Points;
            var flashEvent = this.getObjectCast<CFlashEvent>();
            // Per mesh point, averages over initiation points the in-zone value when the distance
            // is ≤ R, else 0. Example: burner, three initiation points, two within R: (1/12 + 1/12
            // + 0)/3 = 1/18 ≈ 0.056.
            DangerValuesInPoints = Enumerable.Range(0, calcMeshPoints.Count).Select(i =>
                flashEvent.DistancesFromInitPoint.Average(distances => distances.Value[i] <= _DangerRadius ? dangerInFlash : 0)
            ).ToList();
            GenerateReport();
        }

        public override void CreateFieldPoints()
        {
            var calcMeshPoints = _model.getFirstObject<CFactory>().CalcMesh.Points;
            // Field points carry the probability as Z at each mesh index in PointsForEntity; this
            // is lazy and is only enumerated by AddRange below.
            var fieldPoints = PointsForEntity.Select(i =>
            {
                var abslArmPoint = calcMeshPoints[i];
                var level = DangerValuesInPoints[i];
                return new Point3D(abslArmPoint.X, abslArmPoint.Y, level);
            }
            );

            var legend = new ZennoRenLegend()
            {
                Title = Properties.Resources.DeathProbability,
                Subtitle = " ",
                LegendRanges_key = "DangerLegendRanges",
                LevelToStringConverter = (level) => string.Format("{0:0.###}", level),
                IsSmooth_key = "IsDangerLegendSmooth",
                Visible = false
            };
            FieldPoints.AddRange(fieldPoints);
            FieldPoints.Legend = legend;
            FieldPoints.UpdateEntities();
        }

        public override void UpdateCiviliansDeadCount()
        {
            CalcCiviliansDeadCount(zone => zone is ICivilianZone);
        }

        protected override void CalculateIsolines()
        {
            var flash = _parent as CFlashCalcTask;

            double dangerInFlash;
            if (flash.IsItBurner())
            {
                // Burner case: the value is 1/12 and the radius equals the task's R. The paragraph
                // is added after _DangerRadius is set, so StrF prints the new radius.
                dangerInFlash = 0.083333333333333333;
                _DangerRadius = flash.R;
                _latex.AddParagraph("Область возможного воздействия пожара-вспышки при струйном истечении совпадает с областью воздействия факела (30° сектор, ограниченный радиусом, равным длине факела $L_F = "+this.StrF("DangerRadius")+"$).");
            }
            else
            {
                dangerInFlash = 1;
                // Non-burner case: the radius is 1.2 × the task's R. Example: R = 25 gives 30.
                _DangerRadius = flash.R * 1.2;
                _latex.AddParagraph("Для пожара-вспышки принимается, что условная вероятность поражения человека, попавшего в зону воздействия высокотемпературными продуктами сгорания газопаровоздушного облака, равна~1, за пределами этой зоны условная вероятность поражения человека принимается равной~0.");
                _latex.AddParagraph("Радиус воздействия высокотемпературных продуктов сгорания газопаровоздушного облака при пожаре-вспышке составляет:");
                _latex.AddEquation(@"R_F = 1{,}2 \cdot R_{НКПР} = 1{,}2 \cdot " + flash.StrF("R") + " = " + this.StrF("DangerRadius") + ".");
            }

            // Splits the radius into PointsCount equal steps, each carrying the same constant
            // value. Example: four points and R = 30 give distances 7.5, 15, 22.5 and 30.
            for (int i = 0; i < PointsCount; i++)
            {
                var r = (i + 1) * _DangerRadius / PointsCount;
                DangerValues[i] = (r, dangerInFlash);
            }
        }

        protected override void GenerateReport()
        {
            var factory = _model.getFirstObject<CFactory>();
            var resultsManager = factory.getDirectChildCast<IResultsManager>();
            // Without a results manager or parametric results, no report is written.
            if (resultsManager == null)
                return;
            var parResults = resultsManager.getChildsCast<IParametricResult>();
            if (!parResults.Any())
                return;

            var calcTask = _parent as CFlashCalcTask;
            var flashEvent = calcTask.getObjectCast<IDangerEvent>();
            foreach (var parResult in parResults)
            {
                // Only results listing this event's substance object id get a section.
                if (!parResult.ApparatesToGenerateReports.ContainsKey(flashEvent.getObjectCast<IObjectWithSubstance>().getId()))
                    continue;
                var report = parResult.DangerEventsReports[flashEvent];
                string strDanger;
                if (calcTask.IsItBurner())
                {
                    report.AddParagraph("Область возможного воздействия пожара-вспышки при струйном истечении совпадает с областью воздействия факела (30° сектор, ограниченный радиусом, равным длине факела $L_F = " + this.StrF("DangerRadius") + "$).");
                 
                    // The result's distance compared with the radius alone decides inside versus
                    // outside; direction is not checked.
                    if (parResult.Distance <= DangerRadius)
                    {
                        report.AddParagraph("Вероятность попадания человека в указанный сектор составляет~1/12. Таким образом, вероятность поражения человека при пожаре-вспышке равна~1/12.");
                        strDanger = "1/12";
                    }
                    else
                    {
                        report.AddParagraph($"За пределами указанного сектора ({parResult.Distance}~м) вероятность поражения человека при пожаре-вспышке равна нулю.");
                        strDanger = "0";
                    }
                }
                else
                {
                    if (parResult.Distance <= DangerRadius)
                    {
                        report.AddParagraph("Объект попадает в область возможного воздействия пожара-вспышки. Вероятность поражения человека равна~100~\\%.");
                        strDanger = "1";
                    }
                    else
                    {
                        report.AddParagraph("Объект не попадает в область возможного воздействия пожара-вспышки. Вероятность поражения человека равна нулю.");
                        strDanger = "0";
                    }
                }
                // The table cell holds the probability as text: "1/12", "1" or "0".
                TableContentForParametricResults.Add(parResult, strDanger);
            }
        }

        public override void AddSeries(Nevron.Chart.Wpf.NChartControl nChartControl)
        {
            NChart chart = nChartControl.Charts[0];

            NLineSeries flashSeries = (NLineSeries)chart.Series.Add(SeriesType.Line);
            flashSeries.UseXValues = true;
            ChartPoints.ForEach(p => flashSeries.AddDataPoint(new NDataPoint(p.Item1, p.Item2)));
            flashSeries.DataLabelStyle.Visible = false;
            flashSeries.BorderStyle.Color = System.Drawing.Color.Red;
            flashSeries.BorderStyle.Width = new Nevron.GraphicsCore.NLength(2, Nevron.GraphicsCore.NGraphicsUnit.Point);

            nChartControl.Legends[0].Visible = false;

            NLinearScaleConfigurator xAxisLinearConfigurator = new NLinearScaleConfigurator();
            xAxisLinearConfigurator.Title.Text = Properties.Resources.DistanceFromIncidentAxisTitle;
            chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator = xAxisLinearConfigurator;
            // Initial X view spans 0–100.
            chart.Axis(StandardAxis.PrimaryX).View = new NRangeAxisView(new NRange1DD(0, 100), true, false);

            chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator.Title.Text = Properties.Resources.DeathProbability;
            // Y axis fixed to 0–1, which fits the step values.
            chart.Axis(StandardAxis.PrimaryY).View = new NRangeAxisView(new NRange1DD(0, 1), true, true);
        }

        public override string ChartCaption => "Условная вероятность поражения человека при пожаре-вспышке";
        public override string ScreenshotCaption => "Поле величин условной вероятности поражения человека при пожаре-вспышке";
    }
}
