/*
 * Turns the heat-flux results of a parent liquid-fire calculation task into conditional
 * probabilities of death from thermal radiation, for the windless case and for each wind state.
 * PrepareCalculationPoints builds per-velocity probability curves from the parent's heat-flux
 * curves, and CalculateThis derives the chart points, per-mesh-point probabilities and the
 * parametric report. The probability fields shown on screen are built lazily per wind state when
 * the object is selected, and civilian deaths are summed from the per-point values. Results live
 * in dictionaries keyed either by wind velocity (0 for calm) or by EWindState, and they must be
 * cleared before recalculating because they are filled with Dictionary.Add.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Zones;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.People;
using zennoren.BaseClasses.Graphic;
using zennoren.Objects.Incidents;

using telrara;
using telrara.Objects;
using telrara.Project;
using telrara.Buses;
using telrara.Common;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

using Nevron.Chart;
using Nevron.Chart.Wpf;
using Nevron.GraphicsCore;
using Nevron.Dom;

using LaTeX;
using zennoren.BaseClasses.LaTeX;


namespace zennoren.Objects.Calculation
{
    [NotSerializingClass]
    internal class CLiquidFireDanger : CDanger, ILiquidFireDanger
    {
        /// <summary>
        /// Per wind velocity (the parent's heat-flux keys, 0 for calm), PointsCount pairs of
        /// distance and probability, filled by CalculateIsolines.
        /// </summary>
        public Dictionary<double, (double Xk, double Yk)[]> DangerValuesByWind { get; protected set; } = new Dictionary<double, (double, double)[]>();
        /// <summary>
        /// Per wind state, one averaged probability per index of the factory calculation mesh;
        /// CreateFieldPoints and CalcCiviliansDeadCount index it by mesh point number.
        /// </summary>
        public Dictionary<EWindState, List<double>> DangerValuesInPointsByWind { get; protected set; } = new Dictionary<EWindState, List<double>>();
        /// <summary>
        /// Chart curves per wind velocity, copied from the parent task in CalculateThis with the y
        /// values replaced by probabilities.
        /// </summary>
        public Dictionary<double, List<(double x, double y)>> ChartPointsByWind { get; protected set; } = new Dictionary<double, List<(double x, double y)>>();
        /// <summary>
        /// Mesh point indices to draw per wind velocity; the reference is taken from the parent
        /// task in PrepareCalculationPoints.
        /// </summary>
        public Dictionary<double, HashSet<int>> PointsForEntityByWind { get; protected set; } = new Dictionary<double, HashSet<int>>();
        /// <summary>
        /// Stored as a localized name and integer pair because the combo-box property binds to this
        /// field by name.
        /// </summary>
        protected KeyValuePair<string, int> _ActiveWindState = new KeyValuePair<string, int>(EWindState.WINDLESSNESS.ToLocalizedString(), (int)EWindState.WINDLESSNESS);
        public EWindState ActiveWindState
        {
            get => (EWindState)_ActiveWindState.Value;
            set => setPropertyValue(nameof(ActiveWindState), new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value));
        }
#pragma warning disable IDE1006 // Стили именования
        /// <summary>
        /// Backing field shown by the read-only dead-count property; it holds the entry of
        /// CiviliansDeadCountByWind for the active wind state.
        /// </summary>
        protected double _CiviliansDeadCountByWind;
#pragma warning restore IDE1006 // Стили именования
        public Dictionary<EWindState, double> CiviliansDeadCountByWind { get; protected set; }
        public Dictionary<EWindState, CFieldPoints> FieldPointsByWind { get; protected set; } = new Dictionary<EWindState, CFieldPoints>();

        /// <summary>
        /// The per-wind figure replaces this value, and initialize hides the inherited property.
        /// </summary>
        public override double CiviliansDeadCount => 0;

        /// <summary>
        /// Registers a wind-direction selector and a read-only per-wind civilian death count, then
        /// fills the per-wind count with zeros for every state.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            var prWindDirection = new CComboBoxProperty(nameof(ActiveWindState), this, nameof(_ActiveWindState))
            {
                DisplayName = Properties.Resources.WindDirection,
                Category = "10_Calc",
                WidthEditField = 150,
                Items = EWindStateExtensions.WindStatesOrdered.ToDictionary(ws => ws.ToLocalizedString(), ws => (int)ws),
                OnChange = _ =>
                {
                    // Refresh the displayed count for the newly chosen state; this lookup relies
                    // on every EWindState key being present, which the zero-filled dictionary
                    // below guarantees before any calculation.
                    _CiviliansDeadCountByWind = CiviliansDeadCountByWind[ActiveWindState];
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                },
                OnChangedByUser = _ =>
                {
                    // Only a user edit is pushed up to the parent task, so a change coming from
                    // the parent does not bounce back to it.
                    var ld = _parent as CLiquidFireCalcTask;
                    if (ld != null)
                        ld.ActiveWindState = ActiveWindState;
                },
            };
            addProperty(prWindDirection);
            // The single inherited count is hidden because it always returns 0 here.
            getProperty(nameof(CiviliansDeadCount)).IsVisible = false;

            var prCiviliansDeadCount = new CDoubleProperty(nameof(CiviliansDeadCountByWind), this, nameof(_CiviliansDeadCountByWind))
            {
                DisplayName = Properties.Resources.CiviliansDeadCount,
                Category = "20_Calc",
                Format = "0.##",
                IsReadOnly = true,
            };
            addProperty(prCiviliansDeadCount);

            // Seed every wind state with 0 so lookups by ActiveWindState never miss before
            // UpdateCiviliansDeadCount runs.
            CiviliansDeadCountByWind = Enum.GetValues(typeof(EWindState)).Cast<EWindState>().ToDictionary(ws => ws, c => 0.0);
        }

        /// <summary>
        /// Empties all per-wind results and disposes the cached field-point objects before dropping
        /// them; without this, the Add calls in CalculateIsolines and CalculateThis would meet
        /// existing keys and throw.
        /// </summary>
        public override void Clear()
        {
            DangerValuesByWind?.Clear();
            DangerValuesInPointsByWind?.Clear();
            ChartPointsByWind?.Clear();
            PointsForEntityByWind?.Clear();
            FieldPointsByWind?.Values?.ToList().ForEach(o => o.Dispose());
            FieldPointsByWind?.Clear();

            base.Clear();
        }

        /// <summary>
        /// Computes the probability curves first, then shares the parent's per-velocity point sets,
        /// which CreateFieldPoints later reads by velocity key.
        /// </summary>
        public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            CalculateIsolines();
            PointsForEntityByWind = getObjectCast<CLiquidFireCalcTask>().PointsForEntityByWind;
        }

        /// <summary>
        /// Radius of a circle whose area equals the spill area, divided by three; for an area of
        /// 314.16 m² the radius is 10 m and the result about 3.33 m.
        /// </summary>
        public override double MaxDistanceBetweenLinearInitPoints => Math.Sqrt(getObjectCast<IFlowingIncident>().FlowingSquare / Math.PI) / 3;

        /// <summary>
        /// Builds the chart curves, then for each wind state the probability at every mesh point,
        /// and finally writes the report; it expects the parent to be a CLiquidFireCalcTask with
        /// heat-flux and flux-value data already computed.
        /// </summary>
        protected override async Task CalculateThis()
        {
            var liquidFire = _parent as CLiquidFireCalcTask;

            // Each chart point keeps its distance and gets a probability from the parent's flux at
            // that distance for the same wind velocity.
            ChartPointsByWind = liquidFire.ChartPointsByWind.ToDictionary(item => item.Key, item => item.Value.ConvertAll(p =>
            {
                var (x, y) = p;
                double Q = liquidFire.GetQ(x, new object[] { item.Key });
                // r' неизвестен!
                double r0 = liquidFire.HeatFluxValuesByWind[item.Key].Last().X - x;
              
                double t = 5 + r0 / 5d;                     // s - условное время экспозиции теплового излучения
                // Первая формула в перечислении 14 не подходит, так как после подстановки пределов друг на друга получаем отрицательно дробное, у которого не существует вещественного корня
                double pr = -12.8 + 2.56 * Math.Log(t * Math.Pow(Q, 4.0 / 3.0));
                // Non-positive probits get the constant CHART_DANGER_MINIMUM instead of a
                // probability; the y axis set up in AddSeries is logarithmic.
                return !(pr <= 0) ? (p.X, Utils.Qd(pr)) : (p.X, CHART_DANGER_MINIMUM); // вычета из полученной вероятности и нормирования на единицу нет, т.к. этот пересчёт (пересчёт на время экспозиции) производится несколько ниже (при расчёте условной вероятности пр положении в центре 100 % от рассматриваемого участка). Моё мнение, что величина Q всегда положительная
            }));

            var windStates = Enum.GetValues(typeof(EWindState)).Cast<EWindState>();

            var factory = _model.getFirstObject<CFactory>();
            var points = factory.CalcMesh.Points;
            var windVelocity = factory.WindVelocity;
            var incident = getObjectCast<CFlowingIncident>();

            foreach (var windState in windStates)
            {
                // Calm uses the heat-flux curve stored under velocity 0; every other wind state
                // shares the factory wind velocity curve.
                double ws = windState == EWindState.WINDLESSNESS ? 0 : windVelocity;

                var heatFlux = liquidFire.HeatFluxValuesByWind[ws];
                int length = heatFlux.Length;
                // Derived from the last two (distance, flux) samples of the curve, this is the
                // distance the code treats as where the flux falls to 4 kW/m², the safe value
                // named in the report.
                var dangerouslessDist = Utils.Interpolate(4, heatFlux[length - 2].Item2, heatFlux[length - 1].Item2, heatFlux[length - 2].Item1, heatFlux[length - 1].Item1);
                // One list per wind state, one entry per mesh point, in mesh order.
                DangerValuesInPointsByWind.Add(windState, Enumerable.Range(0, points.Count).Select(i =>
                {
                    // For each mesh point, risk-polygon distances are paired with the flux values
                    // for this wind state and the per-pair probabilities are averaged.
                    return incident.DistancesFromRiskPolygon.Zip(liquidFire.OFPValuesInPointsByWind[windState], (distances, ofpValues) =>
                    {
                        var d = distances.Value[i].Item1;
                        // A point lying on the risk polygon (distance 0) is treated as inside the
                        // flame, with probability 1; beyond the safe distance it is 0.
                        if (d == 0) return 1;
                        if (d > dangerouslessDist) return 0;

                        var Q = ofpValues.Value[i];

                        // For example, a safe distance of 30 m and d = 10 m give r0 = 20 m and t =
                        // 5 + 20/5 = 9 s.
                        double r0 = dangerouslessDist - d;
                        double t = 5 + r0 / 5d;                                         // s - условное время экспозиции теплового излучения
                        return Utils.Qd(-12.8 + 2.56 * Math.Log(t * Math.Pow(Q, 4.0 / 3.0)));
                    }).Average(Qd => Qd);
                }).ToList());
            }

            GenerateReport();
        }

        /// <summary>
        /// The inherited single field is hidden; per-wind fields are built on demand by the private
        /// overload from SetSelectedEntity.
        /// </summary>
        public override void CreateFieldPoints()
        {
            FieldPoints.Visible = false;
        }

        /// <summary>
        /// Builds the drawable probability field for one wind state from the mesh points chosen for
        /// that state's velocity.
        /// </summary>
        private void CreateFieldPoints(EWindState windState)
        {
            var liquidFire = _parent as CLiquidFireCalcTask;
            var factory = _model.getFirstObject<CFactory>();
            var points = factory.CalcMesh.Points;

            if (!FieldPointsByWind.ContainsKey(windState))
                FieldPointsByWind[windState] = new CFieldPoints();

            // Calm reads the point set stored under velocity 0, all other states the one stored
            // under the factory wind velocity, matching the keys used in CalculateThis.
            var pointsForEntity = windState == EWindState.WINDLESSNESS ? PointsForEntityByWind[0.0] : PointsForEntityByWind[factory.WindVelocity];
            foreach (int ip in pointsForEntity)
            {
                var p = points[ip];
                
                double danger = DangerValuesInPointsByWind[windState][ip];
                if (windState != EWindState.WINDLESSNESS)
                {
                    // The wind state is cast to EWindDirection to look up how far this point
                    // belongs to the wind-direction result.
                    double matchingCoefWindless = liquidFire.CalcPointsByWindMatching[ip][(EWindDirection)windState];
                    if (matchingCoefWindless < 1)
                    {
                        double dangerWindless = DangerValuesInPointsByWind[EWindState.WINDLESSNESS][ip];
                        // Blend toward the calm value; for example a coefficient of 0.25, wind
                        // danger 0.8 and calm danger 0.4 give 0.2 + 0.3 = 0.5.
                        danger = matchingCoefWindless * danger + (1 - matchingCoefWindless) * dangerWindless;
                    }
                }
                
                FieldPointsByWind[windState].Add(p.X, p.Y, danger);
            }

            var fieldPoins = FieldPointsByWind[windState];
            // The legend reads its ranges and smoothing flag from settings keys and prints levels
            // with up to three decimals.
            fieldPoins.Legend = new ZennoRenLegend
            {
                Title = Properties.Resources.DeathProbability,
                Subtitle = " ",
                LegendRanges_key = "DangerLegendRanges",
                LevelToStringConverter = (double level) => $"{level:0.###}",
                IsSmooth_key = "IsDangerLegendSmooth",
                Visible = false,
            };
            fieldPoins.UpdateEntities();
        }

        public override void UpdateCiviliansDeadCount()
        {
            // Counts only civilian zones that are not civilian buildings, then shows the figure
            // for the active wind state.
            CalcCiviliansDeadCount(zone => (zone is ICivilianZone && !(zone is ICivilianBuilding)));
            _CiviliansDeadCountByWind = CiviliansDeadCountByWind[ActiveWindState];
        }

        /// <summary>
        /// Recomputes the death count for all wind states at once, starting again from zero for
        /// every state.
        /// </summary>
        protected override void CalcCiviliansDeadCount(Func<IZone, bool> zoneDistributionFilter)
        {
            var windStates = Enum.GetValues(typeof(EWindState)).Cast<EWindState>().ToList();
            CiviliansDeadCountByWind = Enum.GetValues(typeof(EWindState)).Cast<EWindState>().ToDictionary(ws => ws, c => 0.0);

            // Only enabled groups in the civilian category are counted.
            var peopleGroups = _model.getFirstObject<IFactory>().getDirectChildCast<IPeopleManager>().getChildsCast<IPeopleGroup>().Where(pg => pg.IsEnabled && pg.PeopleCategory == EPeopleCategory.Civilians);
            foreach (var peopleGroup in peopleGroups)
            {
                // Zone distributions with a zero or negative share are skipped.
                var zoneDistributions = peopleGroup.getChildsCast<IPeopleZoneDistribution>().Where(zd => zd.Qim > 0);
                foreach (var zoneDistribution in zoneDistributions)
                    if (zoneDistributionFilter(zoneDistribution.LinkedZone))
                        windStates.ForEach(ws => { CiviliansDeadCountByWind[ws] += zoneDistribution.LinkedZone.CalcPoints.Average(i => DangerValuesInPointsByWind[ws][i]) * peopleGroup.PeopleCount * zoneDistribution.Qim; });
            }
        }

        /// <summary>
        /// Writes the LaTeX steps for one flux and distance into the report and returns the short
        /// summary through the out parameter; it returns false only for infinite flux, meaning the
        /// point is inside the flame and no wind case follows.
        /// </summary>
        private bool CalcDangerForReport(double q, double r, double windVelocity, StringBuilder report, out string summary)
        {
            if (double.IsPositiveInfinity(q))
            {
                report.AddParagraph("Условная вероятность поражения человека, попавшего в зону непосредственного воздействия пламени, принимается равной 1.");
                summary = "1";
                return false;
            }

            var heatFlux = (_parent as CLiquidFireCalcTask).HeatFluxValuesByWind[windVelocity];
            int length = heatFlux.Length;
            // Same safe-distance derivation as in CalculateThis, here for the requested wind
            // velocity key, which must exist in the parent's heat-flux dictionary.
            var dangerouslessDist = Utils.Interpolate(4, heatFlux[length - 2].Item2, heatFlux[length - 1].Item2, heatFlux[length - 2].Item1, heatFlux[length - 1].Item1);

            var r0 = dangerouslessDist - r;                         // Расстояние от рассматриваемой точки до зоны, где интенсивность теплового излучения не превышает 4 кВт/м²
            var t = 5 + r0 / 5d;                                    // s - условное время экспозиции теплового излучения
            var pr = -12.8 + 2.56 * Math.Log(t * Math.Pow(q, 4.0 / 3.0));
            var Qd = Utils.Qd(pr);

            var sr = r.ToStringExToLatex("0.#");
            var sq = q.ToStringExToLatex("0.##");
            var sr0 = dangerouslessDist.ToStringExToLatex("0.#");
            var sr02 = r0.ToStringExToLatex("0.#");
            var st = t.ToStringExToLatex("0.#");
            var spr = pr.ToStringExToLatex("0.###");
            var sQd = Qd.ToStringExToLatex("0.######");

            // A velocity of 0 selects the calm heading; any other value is printed in the wind
            // heading.
            if (windVelocity == 0)
                report.AddParagraph("\\textbf{Расчет условной вероятности поражения человека тепловым излучением пожара при штиле.}");
            else
                report.AddParagraph($"\\textbf{{Расчет условной вероятности поражения человека тепловым излучением пожара при ветре {windVelocity}~м/с.}}");

            // Below 4 kW/m² the probability is reported as 0 even though Qd was computed above;
            // the heading has already been written.
            if (q < 4)
            {
                report.AddParagraph("Плотность теплового потока не превышает предельно допустимое значение~4~кВт/м². Вероятность поражения человека равна 0.");
                summary = "0";
                return true;
            }

            summary = Qd.ToStringScientific();

            report.AddParagraph("Расстояние от рассматриваемой точки до зоны, где интенсивность теплового излучения не превышает безопасное значение (4~кВт/м²) составляет:");
            report.AddEquation("x = r_4 - r' = " + sr0 + " - " + sr + " = " + sr02 + "~\\text{м}.");
            report.AddParagraph("Величина эффективного времени экспозиции:");
            report.AddEquation("t = t_0 + \\frac{x}{u} = 5 + \\frac{" + sr02 + "}{5} = " + st + "~\\text{с}.");
            report.AddParagraph("Значение пробит-функции составляет:");
            report.AddEquation("Pr = -12{,}8 + 2{,}56 \\cdot \\ln \\left( t \\cdot q^{4/3} \\right) = -12{,}8 + 2{,}56 \\cdot \\ln \\left( " + st + " \\cdot " + sq + "^{4/3} \\right) = " + spr + ".");
            // A non-positive probit is explained as zero probability in the text, while the
            // summary keeps the scientific form of Qd; for example q = 4 kW/m² and t = 5 s give Pr
            // ≈ -12.8 + 2.56 · 3.46 ≈ -3.95.
            if (pr <= 0)
                report.AddParagraph("Значение пробит-функции не выше нуля, следовательно, условная вероятность поражения человека тепловым излучением в рассматриваемой точке принимается равной нулю.");
            else
            {
                report.AddParagraph("Условная вероятность поражения человека тепловым излучением в рассматриваемой точке:");
                report.AddEquation("Q_d = \\frac{1}{\\sqrt{2\\pi}} \\int\\limits_{-∞}^{" + spr + "-5} \\exp \\left( -\\frac{U^2}{2} \\right) \\cdot dU = " + sQd + ".");
            }
            return true;
        }

        /// <summary>
        /// For every velocity key of the parent's heat flux, fills PointsCount pairs of distance
        /// and probability from the first PointsCount flux samples, so each flux curve must have at
        /// least that many samples.
        /// </summary>
        protected override void CalculateIsolines()
        {
            var liquidFire = _parent as CLiquidFireCalcTask;
            foreach (var ws in liquidFire.HeatFluxValuesByWind.Keys)
            {
                var heatFlux = liquidFire.HeatFluxValuesByWind[ws];
                int length = heatFlux.Length;
                var dangerouslessDist = Utils.Interpolate(4, heatFlux[length - 2].Item2, heatFlux[length - 1].Item2, heatFlux[length - 2].Item1, heatFlux[length - 1].Item1);
                // Dictionary.Add throws on a key that is already present, so Clear must run before
                // calling this again.
                DangerValuesByWind.Add(ws, new (double Xk, double Yk)[PointsCount]);
                for (int k = 0; k < PointsCount; k++)
                {
                    var x = heatFlux[k].Item1;
                    var q = heatFlux[k].Item2;
                    var r0 = dangerouslessDist - x;          // Расстояние от рассматриваемой точки до зоны, где интенсивность теплового излучения не превышает 4 кВт/м²
                    var t = 5 + r0 / 5;                     // s - условное время экспозиции теплового излучения
                    var Qd = Utils.Qd(-12.8 + 2.56 * Math.Log(t * Math.Pow(q, 4.0 / 3.0)));

                    DangerValuesByWind[ws][k] = (x, Qd);
                }
            }
        }

        /// <summary>
        /// Adds the method paragraph, then for every parametric result that asks for this apparatus
        /// writes the calm case and, when the calm flux is finite, the wind case too.
        /// </summary>
        protected override void GenerateReport()
        {
            _latex.AddParagraph("Вероятность поражения человека тепловым излучением от пожара в каждой точке территории объекта определена в соответствии с разделом~II приложения~4~[3] в зависимости от расстояния от геометрического центра пожара до облучаемого объекта.");

            var factory = _model.getFirstObject<CFactory>();
            var resultsManager = factory.getDirectChildCast<IResultsManager>();
            if (resultsManager != null)
            {
                var parametricResults = resultsManager.getChildsCast<IParametricResult>();
                if (parametricResults.Any())
                {
                    var windVelocity = factory.WindVelocity;
                    var liquidFire = this.getObjectCast<IDangerEvent>();

                    var parametricResultCalcTask = (_parent as CLiquidFireCalcTask);
                    foreach (var parametricResult in parametricResults)
                    {
                        // Only parametric results that list this object's substance-holder id get
                        // a report section and a table entry.
                        if (parametricResult.ApparatesToGenerateReports.ContainsKey(liquidFire.getObjectCast<IObjectWithSubstance>().getId()))
                        {
                            var report = parametricResult.DangerEventsReports[liquidFire];
                            // The parent supplies a pair of calm and wind flux values for each
                            // parametric result.
                            var (Q, Qwind) = parametricResultCalcTask.HeatFluxValuesForParametricResults[parametricResult];
                            // True here means the calm flux was finite, so a wind-case section
                            // follows and both summaries are joined with "; "; otherwise only the
                            // calm summary ("1") goes into the table.
                            bool isOne = CalcDangerForReport(Q, parametricResult.Distance, 0, report, out string pr);
                            if (isOne)
                            {
                                bool _ = CalcDangerForReport(Qwind, parametricResult.Distance, windVelocity, report, out string prWind);
                                TableContentForParametricResults.Add(parametricResult, pr + "; " + prWind);
                            }
                            else
                                TableContentForParametricResults.Add(parametricResult, pr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the field for the active wind state, or null when it has not been built yet.
        /// </summary>
        public override Entity GetEntity()
        {
            if (FieldPointsByWind.TryGetValue(ActiveWindState, out var fieldPoins) && fieldPoins != null)
                return fieldPoins.GetEntity();
            else
                return null;
        }

        /// <summary>
        /// Hides every per-wind field.
        /// </summary>
        public override void UpdateEntities()
        {
            SetSelectedEntity(false);
        }

        /// <summary>
        /// Draws the calm curve always and the wind curve only when a wind state is active, on a
        /// linear distance axis and a logarithmic probability axis.
        /// </summary>
        public override void AddSeries(NChartControl nChartControl)
        {
            if (_parent == null) return;

            var nChart = nChartControl.Charts[0];

            // Calm maps to velocity key 0, matching the keys of ChartPointsByWind.
            double windVelocity = ActiveWindState == EWindState.WINDLESSNESS ? 0 : _model.getFirstObject<IFactory>().WindVelocity;
            var windlessSeries = (NLineSeries)nChart.Series.Add(SeriesType.Line);
            windlessSeries.Name = Properties.Resources.SeriesNoWindName;
            windlessSeries.UseXValues = true;
            // The calm curve is drawn dashed in orange so it stays distinct from the solid red
            // wind curve added below.
            ChartPointsByWind[0.0].ForEach(p => windlessSeries.AddDataPoint(new NDataPoint(p.x, p.y)));
            windlessSeries.DataLabelStyle.Visible = false;
            windlessSeries.BorderStyle.Color = System.Drawing.Color.Orange;
            windlessSeries.BorderStyle.Pattern = LinePattern.Dash;

            windlessSeries.BorderStyle.Width = new NLength(3, NGraphicsUnit.Point);

            if (ActiveWindState != EWindState.WINDLESSNESS)
            {
                var windSeries = (NLineSeries)nChart.Series.Add(SeriesType.Line);
                windSeries.Name = Properties.Resources.SeriesByWindName;
                windSeries.UseXValues = true;
                ChartPointsByWind[windVelocity].ForEach(p => windSeries.AddDataPoint(new NDataPoint(p.x, p.y)));
                windSeries.DataLabelStyle.Visible = false;
                windSeries.BorderStyle.Color = System.Drawing.Color.Red;
                windSeries.BorderStyle.Width = new NLength(2, NGraphicsUnit.Point);
            }

            // The legend is shown only when two series are present.
            nChartControl.Legends[0].Visible = ActiveWindState != EWindState.WINDLESSNESS;

            var xAxisConfigurator = new NLinearScaleConfigurator();
            xAxisConfigurator.Title.Text = Properties.Resources.DistanceFromBorderAxisTitle;
            nChart.Axis(StandardAxis.PrimaryX).ScaleConfigurator = xAxisConfigurator;
            // The initial x view covers 0 to 100.
            nChart.Axis(StandardAxis.PrimaryX).View = new NRangeAxisView(new NRange1DD(0, 100), true, false);

            NLogarithmicScaleConfigurator yAxisConfigurator = new NLogarithmicScaleConfigurator();
            yAxisConfigurator.Title.Text = Properties.Resources.DeathProbability;
            yAxisConfigurator.MajorTickMode = MajorTickMode.CustomStep;
            // One decade per major tick with eight minor ticks between decades.
            yAxisConfigurator.CustomStep = 1;
            yAxisConfigurator.MinorTickCount = 8;
            yAxisConfigurator.LabelValueFormatter = new ZennoRenNevronScientificValueFormatter();
            yAxisConfigurator.MajorGridStyle.SetShowAtWall(ChartWallType.XY, true);
            yAxisConfigurator.MinorGridStyle.LineStyle.Pattern = LinePattern.Dash;
            yAxisConfigurator.MinorGridStyle.SetShowAtWall(ChartWallType.XY, true);
            nChart.Axis(StandardAxis.PrimaryY).ScaleConfigurator = yAxisConfigurator;
        }

        public override string ChartCaption => "Условная вероятность поражения человека тепловым излучением";
        public override string ScreenshotCaption => "Поле величин условной вероятности поражения человека тепловым излучением";

        /// <summary>
        /// The clone gets the same dictionary and field-point instances, not copies, so clearing or
        /// disposing through either object affects both.
        /// </summary>
        public override object cloneSelf()
        {
            var cloningObject = base.cloneSelf() as CLiquidFireDanger;
            cloningObject.DangerValuesByWind = DangerValuesByWind;
            cloningObject.DangerValuesInPointsByWind = DangerValuesInPointsByWind;
            cloningObject.ChartPointsByWind = ChartPointsByWind;
            cloningObject.PointsForEntityByWind = PointsForEntityByWind;
            cloningObject.FieldPointsByWind = FieldPointsByWind;
            cloningObject.CiviliansDeadCountByWind = CiviliansDeadCountByWind;
            cloningObject._CiviliansDeadCountByWind = _CiviliansDeadCountByWind;
            return cloningObject;
        }


        /// <summary>
        /// Hides all per-wind fields, then, when selected and the IsRiskVisible setting (default
        /// true) allows it, builds the active state's field if missing and shows only that one.
        /// </summary>
        public override void SetSelectedEntity(bool selected)
        {
            foreach (var kv in FieldPointsByWind)
                kv.Value.Visible = false;

            if (selected && ConfigBus.getParameter("IsRiskVisible", true))
            {
                if (!FieldPointsByWind.ContainsKey(ActiveWindState))
                    CreateFieldPoints(ActiveWindState);
                FieldPointsByWind[ActiveWindState].Visible = true;
            }
        }
    }
}
