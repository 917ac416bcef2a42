/*
 * Computes the probability of death from a fire sphere's heat radiation, using the mass m and the
 * heat flux values of the parent CFireSphereCalcTask. One exposure time t = 0.92·m^0.303 feeds the
 * probit Pr = -12.8 + 2.56·ln(t·q^(4/3)), and Utils.Qd turns Pr into a probability. This is
 * applied to the parent's distance table, its chart points and its per-mesh-point values.
 * PrepareCalculationPoints fills the 16-entry table and borrows the parent's PointsForEntity.
 * CalculateThis then fills the chart and mesh values and writes the reports, and CreateFieldPoints
 * and AddSeries draw those results afterwards. Dead civilians are counted over civilian zones that
 * are not civilian buildings.
 */
using telrara.Buses;
using telrara.Objects;
using telrara.Project;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LaTeX;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.People;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.Zones;
using zennoren.Properties;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using Nevron.Dom;
using Nevron.GraphicsCore;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Calculation
{
    [NotSerializingClass]
    class CFireSphereDanger : CDanger
    {
                public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            CalculateIsolines();
	
            // The parent task's PointsForEntity set is shared rather than copied, so this field
            // shows the same mesh points as the task.
            PointsForEntity = this.getObjectCast<CFireSphereCalcTask>().PointsForEntity;
        }

        public override double MaxDistanceBetweenLinearInitPoints
        {
            get
            {
                return Double.MaxValue;
            }
        }

        protected override async Task CalculateThis()
        {
            // The parent must be a CFireSphereCalcTask. Any other parent yields null from the
            // cast, and the first member access then throws.
            CFireSphereCalcTask fireSphere = _parent as CFireSphereCalcTask;

            /// Величина эффективного времени экспозиции:
            /// t = 0,92 * m^(0,303)
            /// q - интенсивность теплового излучения
            ///
            /// Определяем пробит-функцию Pr по формуле:
            /// Pr = -12,8 + 2,56 * ln( t * q^(4/3))
            
            double m = fireSphere.m;
            // For example, m = 1000 gives t = 0.92 × 1000^0.303 ≈ 0.92 × 8.11 ≈ 7.46 s.
            double t0 = 0.92 * Math.Pow(m, 0.303);

            /// используем, если хотим визуализировать график, зависимость:
            /// координата x - расстояние от эпицентра огненного шара
            /// координата y - вероятность летального исхода
            ChartPoints = fireSphere.ChartPoints.ConvertAll(p =>
            {
                var q = fireSphere.GetQ(p.Item1);
                // With t ≈ 7.46 and q = 10, 10^(4/3) ≈ 21.5 and ln(7.46 × 21.5) ≈ 5.08, so Pr ≈
                // -12.8 + 13.0 ≈ 0.2. With q = 4 the product is about 47, so Pr ≈ -2.9.
                var Pr = -12.8 + 2.56 * Math.Log(t0 * Math.Pow(q, 4.0 / 3.0));
                // A non-positive probit is drawn as CHART_DANGER_MINIMUM instead of being passed
                // to Utils.Qd. This gives a fixed positive value for the logarithmic Y axis set up
                // in AddSeries.
                if (Pr <= 0) return (p.Item1, CHART_DANGER_MINIMUM);
                return (p.Item1, Utils.Qd(Pr));
            });


            /// сохраняем уже посчитанные интенсивности для каждой точки вычислений, чтобы 
            /// исключить пересчет по уравнениям
            var points = _model.getFirstObject<CFactory>().CalcMesh.Points;
            // One value is stored per mesh point, in mesh order, so DangerValuesInPoints[i]
            // matches CalcMesh.Points[i] and the zone CalcPoints indices.
            DangerValuesInPoints = Enumerable.Range(0, points.Count).Select(i =>
            {
                // Probabilities are averaged, not fluxes, over every entry of the parent's
                // OFPValuesInPoints: entries giving 0.1 and 0.3 at point i store 0.2. Each entry's
                // list needs a value at every mesh index, and an empty dictionary makes Average
                // throw.
                var prctResult = fireSphere.OFPValuesInPoints.Average(ofpValues => 
                {
                    var q = ofpValues.Value[i];
                    var Pr = -12.8 + 2.56 * Math.Log(t0 * Math.Pow(q, 4.0 / 3.0));
                    return Utils.Qd(Pr);
                });

                return prctResult;
            }).ToList();


            // Report text is appended to _latex, and table cells are added with Dictionary.Add,
            // which throws on a key already present. Clear must therefore run before the
            // calculation is repeated.
            GenerateReport();
        }
        
        public override void CreateFieldPoints()
        {
            // This needs DangerValuesInPoints from CalculateThis, because each index in
            // PointsForEntity is read both from it and from the mesh point list at the same
            // position.
            var points = _model.getFirstObject<CFactory>().CalcMesh.Points;
            foreach (var index in PointsForEntity)
            {
                var point = points[index];
                var danger = DangerValuesInPoints[index];
                FieldPoints.Add(point.X, point.Y, danger);
            }

            // The legend takes its ranges and smoothing from the DangerLegendRanges and
            // IsDangerLegendSmooth settings, shows levels with up to three decimals, and starts
            // hidden.
            FieldPoints.Legend = new ZennoRenLegend()
            {
                Title = Properties.Resources.DeathProbability,
                Subtitle = " ",
                LegendRanges_key = "DangerLegendRanges",
                LevelToStringConverter = level => string.Format("{0:0.###}", level),
                IsSmooth_key = "IsDangerLegendSmooth",
                Visible = false
            };

            FieldPoints.UpdateEntities();
        }
        
        public override void UpdateCiviliansDeadCount()
        {
            CalcCiviliansDeadCount(zone => zone is ICivilianZone && !(zone is ICivilianBuilding));
        }

                protected override void CalculateIsolines()
        {
            CFireSphereCalcTask fireSphere = _parent as CFireSphereCalcTask;

            double m = fireSphere.m;
            double t0= 0.92 * Math.Pow(m, 0.303);

            // Only the first PointsCount entries of the parent's HeatFluxValues are read, and each
            // distance is paired with its probability. Unlike the chart, a non-positive probit
            // goes to Utils.Qd unchanged.
            for (int i = 0; i < PointsCount; i++)
            {
                double R_fs = fireSphere.HeatFluxValues[i].Item1;
                double q = fireSphere.HeatFluxValues[i].Item2;

                double Pr = -12.8 + 2.56 * Math.Log(t0 * Math.Pow(q, 4.0 / 3.0));
                double Qd = Utils.Qd(Pr);
                DangerValues[i] = (R_fs, Qd);
            }
        }

        protected override void GenerateReport()
        {
            // This paragraph is added on every run, before the early returns below, so it appears
            // even when no parametric results exist.
            _latex.AddParagraph(
                @"Вероятность поражения человека тепловым излучением от огненного шара в каждой точке " +
                @"территории объекта определена в соответствии с разделом~II приложения~4~[3] в " +
                @"зависимости от расстояния от точки на поверхности земли непосредственно под центром " +
                "огненного шара.");

            var resultsManager = _model.getFirstObject<CFactory>().getDirectChildCast<IResultsManager>();
            if (resultsManager is null) return;

            var parrametricResults = resultsManager.getChildsCast<IParametricResult>();
            if (!parrametricResults.Any()) return;

            var calcTask = _parent as CFireSphereCalcTask;
            var currentEvent = calcTask.getObjectCast<IDangerEvent>();

            foreach (var parrametricResult in parrametricResults)
                if (currentEvent.getObjectCast<IObjectWithSubstance>().getId() is var id &&
                    parrametricResult.ApparatesToGenerateReports.ContainsKey(id))
                {
                    double m = calcTask.m;
                    double t0 = 0.92 * Math.Pow(m, 0.303);
                    // This uses the heat flux the parent computed for this parametric result, not
                    // a mesh value, so the parent's dictionary needs an entry for every result
                    // that reaches this point.
                    double q = calcTask.HeatFluxValuesForParametricResults[parrametricResult];
                    double Pr = -12.8 + 2.56 * Math.Log(t0 * Math.Pow(q, 4.0 / 3.0));
                    double Qd = Utils.Qd(Pr);

                    string mTex = calcTask.Str("m");
                    string t0Tex = t0.ToStringExToLatex("0.#");
                    string qTex = q.ToStringExToLatex("0.##");
                    string PrTex = Pr.ToStringExToLatex("0.###");
                    string QdTex = Qd.ToStringExToLatex("0.######");

                    var parametricResultReportBuilder = parrametricResult.DangerEventsReports[currentEvent];

                    // Below the 4 kW/m² limit, the probability is reported as zero without showing
                    // the probit, and the table cell is "0".
                    if (q < 4.0)
                    {
                        parametricResultReportBuilder.AddParagraph(
                            @"Плотность теплового потока не превышает предельно допустимое значение~4~кВт/м². " +
                            @"Вероятность поражения человека равна 0.");
                        TableContentForParametricResults.Add(parrametricResult, "0");
                    }
                    else
                    {
                        parametricResultReportBuilder.AddParagraph(
                            @"Величина эффективного времени экспозиции:");
                        parametricResultReportBuilder.AddEquation(
                            @"t = 0{,}92 \cdot m^{0{,}303} = 0{,}92 \cdot " + mTex + "^{0{,}303} = " +
                            t0Tex + @"~\text{с}.");
                        parametricResultReportBuilder.AddParagraph(
                            "Значение пробит-функции составляет:");
                        parametricResultReportBuilder.AddEquation(
                            @"Pr = -12{,}8 + 2{,}56 \cdot \ln \left( t \cdot q^{4/3} \right) = -12" +
                            "{,}8 + 2{,}56 \\cdot \\ln \\left( " + t0Tex + " " + "\\cdot " + qTex + "^{4/3} \\right) = " + PrTex + ".");

                        // When q is at least 4 but the probit is still not positive, the text
                        // states a zero probability instead of showing the Q_d integral.
                        if (Pr <= 0)
                        {
                            parametricResultReportBuilder.AddParagraph(
                                "Значение пробит-функции не выше нуля, следовательно, условная вероятность " +
                                "поражения человека тепловым излучением в рассматриваемой точке принимается" +
                                " равной нулю.");
                        }
                        else
                        {
                            parametricResultReportBuilder.AddParagraph(
                                "Условная вероятность поражения человека тепловым излучением в рассматриваемой точке:");
                            parametricResultReportBuilder.AddEquation(@"Q_d = \frac{1}{\sqrt{2\pi}} \int\limits_{-∞}^{" +
                                                        PrTex + @"-5} \exp \left( -\frac{U^2}{2} \right) \cdot dU = " +
                                                        QdTex + ".");
                        }
                        TableContentForParametricResults.Add(parrametricResult, QdTex);
                    }
                }
        }

        public override void AddSeries(NChartControl nChartControl)
        {
            // This draws on the first chart of the control. ChartPoints must already be set by
            // CalculateThis, because it is read without a null check.
            var chart = nChartControl.Charts[0];

            NLineSeries lineSeries = (NLineSeries)chart.Series.Add(SeriesType.Line);
            lineSeries.Name = Properties.Resources.SeriesByWindName;
            (lineSeries as NXYScatterSeries).UseXValues = true;
            ChartPoints.ForEach(p =>
            {
                lineSeries.AddDataPoint(new NDataPoint(p.Item1, p.Item2));
            });

            lineSeries.DataLabelStyle.Visible = false;
            lineSeries.BorderStyle.Color = System.Drawing.Color.Red;
            lineSeries.BorderStyle.Width = new NLength(
                2f,
                NGraphicsUnit.Point
            );

            nChartControl.Legends[0].Visible = false;

            var linearScaleConfigurator = new NLinearScaleConfigurator();
            linearScaleConfigurator.Title.Text = Properties.Resources.DistanceFromFireSphereCenterAxisTitle;
            chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator = linearScaleConfigurator;

            // The visible X range is fixed to 0–100 whatever the extent of the data.
            chart.Axis(StandardAxis.PrimaryX).View = new NRangeAxisView(new NRange1DD(0, 100), true);

            // A logarithmic Y scale spreads probabilities that differ by orders of magnitude, down
            // to the 1e-12 chart floor.
            var logScaleConfigurator = new NLogarithmicScaleConfigurator();
            logScaleConfigurator.Title.Text = Properties.Resources.DeathProbability;
            logScaleConfigurator.MajorTickMode = MajorTickMode.CustomStep;
            logScaleConfigurator.CustomStep = 1;
            logScaleConfigurator.MinorTickCount = 8;
            logScaleConfigurator.LabelValueFormatter = new ZennoRenNevronScientificValueFormatter();
            logScaleConfigurator.MajorGridStyle.SetShowAtWall(ChartWallType.Back, true);
            logScaleConfigurator.MinorGridStyle.LineStyle.Pattern = LinePattern.Dash;
            logScaleConfigurator.MinorGridStyle.SetShowAtWall(ChartWallType.Back, true);
            chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator = logScaleConfigurator;
        }

        public override string ChartCaption => "Условная вероятность поражения человека тепловым излучением";

        public override string ScreenshotCaption => "Поле величин условной вероятности поражения человека тепловым излучением";
    }
}
