/*
 * Computes and reports the conditional probability that a person is killed by the heat radiation
 * of a burning jet, for a horizontal or a vertical flame taken from the parent burner task. Each
 * value comes from one probit, Pr = -12.8 + 2.56·ln(t·q^(4/3)), where q is the heat flux and t is
 * the exposure time, 5 s plus the distance to the safe zone divided by 5, capped at the leak
 * switch-off time. The probit is turned into a probability by Utils.Qd, and a horizontal flame
 * scales it by 1/12. The same formula fills the isoline table, the distance chart, the values on
 * the factory mesh and the LaTeX reports for parametric results. CalculateThis must run before
 * CreateFieldPoints, because it fills DangerValuesInPoints.
 */
using telrara.Objects;
using telrara.Project;
using LaTeX;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using Nevron.Dom;
using Nevron.GraphicsCore;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Objects.Calculation;
using zennoren.BaseClasses.Zones;
using zennoren.Objects.Incidents;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CObject = telrara.Objects.CObject;
using Math = System.Math;
using Legend = zennoren.BaseClasses.Graphic.ZennoRenLegend;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Calculation
{
	[NotSerializingClass]
	class CBurnerDanger : CDanger
	{
		/// <summary>
		/// CalculateIsolines runs first so DangerValues is ready. The mesh indices to draw are then
		/// shared with the burner task rather than computed again.
		/// </summary>
		public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
		{
			CalculateIsolines();
            var bcalc = getObjectCast<CBurnerCalcTask>();
            PointsForEntity = bcalc.PointsForEntity;
		}

		/// <summary>
		/// Spacing is a third of the flame length Lf for a horizontal burner. For other burners it
		/// is a third of Df plus the radius of heat-flux entry 5.
		/// </summary>
		public override double MaxDistanceBetweenLinearInitPoints
		{
			get
			{
				var bcalc = getObjectCast<CBurnerCalcTask>();
				return (bcalc is CHorizontalBurnerCalcTask ?
								  bcalc.Lf :
								  bcalc.Df + bcalc.HeatFluxValues[5].Item1) / 3;
			}
		}

		/// <summary>
		/// Builds the chart curve for the burner type, then the averaged danger on every mesh
		/// point, then the report.
		/// </summary>
		protected override async Task CalculateThis()
        {
			var burner = _parent as CBurnerCalcTask;
			var switchOffTime = GetBurnerSwitchOffTime();
			var vburner = burner as CVerticalBurnerCalcTask;
			if (vburner != null)
			{
				// For a vertical burner, each chart distance gets its flux from GetQ, and its
				// exposure distance is measured to the last heat-flux radius. A probit of zero or
				// less is plotted as CHART_DANGER_MINIMUM, not as a computed value.
				ChartPoints = burner.ChartPoints.ConvertAll(p =>
				{
					var r = p.Item1;
					var q = vburner.GetQ(r);
					var distance = vburner.HeatFluxValues.Last().Item1 - r;
					var t = Math.Min(5 + distance / 5, switchOffTime);
					var pr = -12.8 + 2.56 * Math.Log(t * Math.Pow(q, 1.333333));
					return new ValueTuple<double, double>(p.Item1, pr <= 0 ? CHART_DANGER_MINIMUM : Utils.Qd(pr));
				});
			}
			else if (burner is CHorizontalBurnerCalcTask hburner)
			{
				// The horizontal curve is fixed at 1 from 0 to Lf. Nine points then follow in (Lf,
				// 1.25Lf], with the gaps halving toward Lf (i = 1 gives Lf + Lf/1024, i = 9 gives
				// 1.25Lf), and the curve ends at the minimum at 1.5Lf.
				ChartPoints = new List<ValueTuple<double, double>> { new ValueTuple<double, double>(0, 1), new ValueTuple<double, double>(hburner.Lf, 1) };
				for (int i = 1; i < 10; i++)
				{
                    double r = hburner.Lf + hburner.Lf * 0.5 / Math.Pow(2, 10 - i);
					// The flux is held at 10 for every point beyond the flame, and exposure is
					// measured to 1.5Lf.
					double q = 10;
                    double distance = hburner.Lf * 1.5 - r;
                    double t = Math.Min(5 + distance / 5, switchOffTime);
                    double pr = -12.8 + 2.56 * Math.Log(t * Math.Pow(q, 1.333333));
                    ChartPoints.Add(pr <= 0 ? new ValueTuple<double, double>(r, CHART_DANGER_MINIMUM) : new ValueTuple<double, double>(r, Utils.Qd(pr)));
				}
				ChartPoints.Add(new ValueTuple<double, double>(hburner.Lf * 1.5, CHART_DANGER_MINIMUM));
			}
            var pointsOnCalcMesh = _model.getFirstObject<CFactory>().CalcMesh.Points;
            var incident = this.getObjectCast<CIncident>();
            var dangerouslessDistance = burner.HeatFluxValues[15].Item1;
            var burnerDangerRate = burner is CHorizontalBurnerCalcTask ? 1d / 12 : 1d;
            // For each mesh point i, the distances and flux values of every initiation point are
            // paired in enumeration order, and each pair gives one probability. Points farther
            // than the radius of entry 15 give 0. The result is the mean over initiation points,
            // so an empty sequence makes Average throw. Here the exposure distance is measured to
            // the entry-15 radius itself, while GetDangerByTime measures to an interpolated
            // radius.
            DangerValuesInPoints = Enumerable.Range(0, pointsOnCalcMesh.Count)
                .Select(i => incident.DistancesFromInitPoint
                            .Zip(burner.OFPValuesInPoints,
                                (distances, ofpValues) =>
                                {
                                    var r = distances.Value[i];
                                    if (r > dangerouslessDistance)
                                        return 0d;
                                    var q = ofpValues.Value[i];
                                    var distance = dangerouslessDistance - r;
                                    var t = Math.Min(5 + distance / 5, switchOffTime);
                                    var pr = -12.8 + 2.56 * Math.Log(t * Math.Pow(q, 1.333333));
                                    return (Utils.Qd(pr)) * burnerDangerRate; 
                                }).Average(Qd => Qd) 
            ).ToList();
            GenerateReport();
		}

		/// <summary>
		/// Reads DangerValuesInPoints by mesh index, so CalculateThis must have filled it. Only the
		/// indices in PointsForEntity become field points. The legend is configured but hidden.
		/// </summary>
		public override void CreateFieldPoints()
		{
			var points = _model.getFirstObject<CFactory>().CalcMesh.Points;
            foreach (var ind in PointsForEntity)
            {
                var point = points[ind];
                var Qd = DangerValuesInPoints[ind];
                FieldPoints.Add(point.X, point.Y, Qd);
            }
			FieldPoints.Legend = new Legend
			{
				Title = Properties.Resources.DeathProbability,
				Subtitle = " ",
				LegendRanges_key = "DangerLegendRanges",
				LevelToStringConverter = level => $"{level:0.###}",
				IsSmooth_key = "IsDangerLegendSmooth",
                Visible = false
			};
			FieldPoints.UpdateEntities();
		}

		/// <summary>
		/// Counts deaths only in civilian zones that are not civilian buildings.
		/// </summary>
		public override void UpdateCiviliansDeadCount()
        {
			CalcCiviliansDeadCount(zone => zone is ICivilianZone && !(zone is ICivilianBuilding));
        }

        /// <summary>
        /// For a horizontal burner, table entries 0 to 10 are set straight to 1/12. Every other
        /// entry gets its danger from its own radius and flux through GetDangerByTime.
        /// </summary>
        protected override void CalculateIsolines()
        {
            var burner = _parent as CBurnerCalcTask;
            var burnerDangerRate = burner is CHorizontalBurnerCalcTask ? 1d / 12 : 1d;
            foreach (var ind in Enumerable.Range(0, PointsCount))
            {
                var r = burner.HeatFluxValues[ind].Item1;
                DangerValues[ind] = (burner is CHorizontalBurnerCalcTask && ind <= 10) ? new ValueTuple<double, double>(r, burnerDangerRate) :
                    new ValueTuple<double, double>(r, GetDangerByTime(r, burner.HeatFluxValues[ind].Item2));
            }
        }


        /// <summary>
        /// r4 is found by interpolating between heat-flux entries 14 and 15 for a flux of 4.
        /// Example: with q = 10 and t = 10 s, t·q^(4/3) ≈ 215.4, ln ≈ 5.37 and Pr ≈ 0.95. When a
        /// StringBuilder is passed, each step is also written to it as LaTeX.
        /// </summary>
        double GetDangerByTime(double r, double q, StringBuilder report = null)
        {
            var burner = _parent as CBurnerCalcTask;
            var burnerDangerRate = burner is CHorizontalBurnerCalcTask ? 1d / 12 : 1d;
            var switchOffTime = GetBurnerSwitchOffTime();
            var rSafeRadiation4 = Utils.Interpolate(4, burner.HeatFluxValues[14].Item2, burner.HeatFluxValues[15].Item2,
                burner.HeatFluxValues[14].Item1, burner.HeatFluxValues[15].Item1);
            var distance = (rSafeRadiation4 - r);
            var t = Math.Min(5 + distance / 5, switchOffTime);
            var pr = -12.8 + 2.56 * Math.Log(t * Math.Pow(q, 1.333333));
            var qd = Utils.Qd(pr) * burnerDangerRate;
            if (report != null)
            {
                var sr = r.ToStringExToLatex("0.#");
                var sq = q.ToStringExToLatex("0.##");
                var sR = rSafeRadiation4.ToStringExToLatex("0.#");
                var sx = distance.ToStringExToLatex("0.#");
                var st = t.ToStringExToLatex("0.#");
                var sPr = pr.ToStringExToLatex("0.###");
                var sQd = qd.ToStringExToLatex("0.######");
                // Math.Min returns one of its operands unchanged, so this exact comparison tells
                // whether the switch-off cap was used. The full distance derivation is written
                // only when it was not.
                if (t == 5 + distance / 5)
                {
                    report.AddParagraph($"Расстояние от рассматриваемой точки до зоны, где интенсивность теплового излучения не превышает безопасное значение (4~кВт/м²) составляет:");
                    report.AddEquation($"x = r_4 - r' = {sR} - {sr} = {sx}~\\text{{м}}.");
                    report.AddParagraph($"Величина эффективного времени экспозиции:");
                    report.AddEquation($"t = t_0 + \\frac{{x}}{{u}} = 5 + \\frac{{{sx}}}{{5}} = {st}~\\text{{с}}.");
                }
                else
                    report.AddParagraph($"Величина эффективного времени экспозиции: $t = {st}$~с.");

                report.AddParagraph($"Значение пробит-функции составляет:");
                report.AddEquation($"Pr = -12{{,}}8 + 2{{,}}56 \\cdot \\ln \\left( t \\cdot q^{{4/3}} \\right) = -12{{,}}8 + 2{{,}}56 \\cdot \\ln \\left( {st} \\cdot {sq}^{{4/3}} \\right) = {sPr}.");

                // In the report, a probit of zero or less is stated as probability zero, but the
                // return value still comes from Utils.Qd.
                if (pr <= 0)
                    report.AddParagraph($"Значение пробит-функции не выше нуля, следовательно, условная вероятность поражения человека тепловым излучением в рассматриваемой точке принимается равной нулю.");
                else
                {
                    var formulaQd = $"Q_d = ";
                    if(burner is CHorizontalBurnerCalcTask)
                    {
                        report.AddParagraph("Поражение человека в горизонтальном факеле происходит в 30° секторе по направлению факела. Вероятность попадания человека в указанный сектор составляет~1/12.");
                        formulaQd += $"\\frac{{1}}{{12}} \\cdot";
                    }                        
                    report.AddParagraph($"Условная вероятность поражения человека тепловым излучением в рассматриваемой точке:");
                    report.AddEquation($"{formulaQd}\\frac{{1}}{{\\sqrt{{2\\pi}}}} \\int\\limits_{{-∞}}^{{{sPr}-5}} \\exp \\left( -\\frac{{U^2}}{{2}} \\right) \\cdot dU = {sQd}.");
                }
            }
            return qd;
        }

        /// <summary>
        /// Always writes the method paragraph first. It then stops if there is no results manager
        /// or no parametric result.
        /// </summary>
        protected override void GenerateReport()
        {
            _latex.AddParagraph("Вероятность поражения человека тепловым излучением факела в каждой точке территории объекта определена в соответствии с разделом~II приложения~4~[3] в зависимости от расстояния от места разгерметизации.");
            var results = _model.getFirstObject<CFactory>().getDirectChildCast<IResultsManager>();
            if (results is null)
                return;
            var cases = results.getChildsCast<IParametricResult>();
            if (!cases.Any())
                return;
            var burner = _parent as CBurnerCalcTask;
            var dangerEvent = burner.getObjectCast<IDangerEvent>();
            // Only results that list this event's substance object id get a section. The branches
            // are tested in order: horizontal within Lf gives 1/12, vertical within Df/2 gives 1,
            // horizontal beyond 1.5Lf gives 0, and vertical beyond the entry-15 radius gives 0.
            // Anything else is computed.
            foreach (var item in cases)
            {
                if (!(item.ApparatesToGenerateReports).ContainsKey(dangerEvent.getObjectCast<IObjectWithSubstance>().getId()))
                    continue;
                var report = item.DangerEventsReports[dangerEvent];
                if (burner is CHorizontalBurnerCalcTask && item.Distance <= burner.Lf)
                {
                    report.AddParagraph("В зоне непосредственного воздействия пламени вероятность поражения человека принимается равной 1.");
                    report.AddParagraph("Поражение человека в горизонтальном факеле происходит в 30° секторе по направлению факела. Таким образом, вероятность поражения человека составляет~1/12.");
                    TableContentForParametricResults.Add(item, "1/12");
                }
                else if (burner is CVerticalBurnerCalcTask && item.Distance <= burner.Df / 2)
                {
                    report.AddParagraph("В зоне непосредственного воздействия пламени вероятность поражения человека принимается равной 1.");
                    TableContentForParametricResults.Add(item, "1");
                }
                else if (burner is CHorizontalBurnerCalcTask && item.Distance > 1.5 * burner.Lf)
                {
                    report.AddParagraph("Вероятность поражения человека равна 0.");
                    TableContentForParametricResults.Add(item, "0");
                }
                else if (burner is CVerticalBurnerCalcTask && item.Distance > burner.HeatFluxValues[15].Item1)
                {
                    report.AddParagraph($"На расстоянии {item.Distance}~м плотность теплового потока не превышает предельно допустимое значение~4~кВт/м². Вероятность поражения человека равна 0.");
                    TableContentForParametricResults.Add(item, "0");
                }
                else
                {
                    // A horizontal burner uses the fixed flux of 10, the same as its chart. A
                    // vertical burner looks up the flux stored for this result.
                    double q = 10;
                    if (burner is CVerticalBurnerCalcTask vburner)
                    {
                        q = vburner.HeatFluxValuesForParametricResults[item];
                    }
                    var Qd = GetDangerByTime(item.Distance, q, report);
                    TableContentForParametricResults.Add(item, Qd.ToString("0.######"));
                }
            }
        }

        /// <summary>
        /// Without a flowing incident the time is double.MaxValue. The Math.Min calls then always
        /// pick the 5 + x/5 exposure.
        /// </summary>
        double GetBurnerSwitchOffTime()
        {
            var fileIncident = this.getObjectCast<CFlowingIncident>();
            if (fileIncident is CFlowingIncident fi)
            {
                var substance = fi.getObjectCast<IObjectWithSubstance>();

                return fi.GetSwitchOffTime(substance, fi.Qmass);
            }
            return double.MaxValue;
        }

        /// <summary>
        /// Draws ChartPoints as a red line against distance, with an initial x view of 0 to 100.
        /// The y axis is logarithmic with one major step and eight dashed minor ticks, which is why
        /// non-positive danger is plotted as a minimum value instead.
        /// </summary>
        public override void AddSeries(NChartControl nChartControl)
        {
            var chart = nChartControl.Charts[0];
            var lineSeries = (NLineSeries)chart.Series.Add(SeriesType.Line);
            lineSeries.Name = Properties.Resources.SeriesByWindName;
            lineSeries.UseXValues = true;
            ChartPoints.ForEach(p => lineSeries.AddDataPoint(new NDataPoint(p.Item1, p.Item2)));
            lineSeries.DataLabelStyle.Visible = false;
            lineSeries.BorderStyle.Color = Color.Red;
            lineSeries.BorderStyle.Width = new NLength(2, NGraphicsUnit.Point);
            nChartControl.Legends[0].Visible = false;
            var xCfg = new NLinearScaleConfigurator();
            xCfg.Title.Text = Properties.Resources.DistanceFromIncidentAxisTitle;
            chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator = xCfg;
            chart.Axis(StandardAxis.PrimaryX).View = new NRangeAxisView(new NRange1DD(0, 100), true, false);
            var cfg = new NLogarithmicScaleConfigurator();
            cfg.Title.Text = Properties.Resources.DeathProbability;
            cfg.MajorTickMode = MajorTickMode.CustomStep;
            cfg.CustomStep = 1;
            cfg.MinorTickCount = 8;
            cfg.LabelValueFormatter = new ZennoRenNevronScientificValueFormatter();
            cfg.MajorGridStyle.SetShowAtWall(ChartWallType.Left, true);
            cfg.MinorGridStyle.LineStyle.Pattern = LinePattern.Dash;
            cfg.MinorGridStyle.SetShowAtWall(ChartWallType.Left, true);
            chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator = cfg;
        }

        public override string ChartCaption => "Условная вероятность поражения человека тепловым излучением";

        public override string ScreenshotCaption => "Поле величин условной вероятности поражения человека тепловым излучением";
    }
}
