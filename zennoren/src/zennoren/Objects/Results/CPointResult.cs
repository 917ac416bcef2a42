/*
 * Holds the calculation and report results for one point in the model and draws that point as a
 * marker in the 3D scene. PrepareCalculationPoints must run before Calculate, because it registers
 * the location in the calculation mesh and stores the index that every later risk and hazard
 * lookup uses. Calculate reads the potential risk at that index and writes LaTeX tables, one
 * paragraph and Nevron charts (saved as PNG temp files) covering equipment, incidents, scenarios,
 * explosions, flashes and fires. The scenario loop collects (calc task type, risk) pairs that the
 * final pie chart reuses. Location, orientation and colour edits rebuild the Eyeshot entities
 * through UpdateEntities.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Data;
using telrara.Helpers;
using telrara.Objects;
using telrara.Properties;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LaTeX;
using Nevron.Chart;
using Nevron.Dom;
using Nevron.GraphicsCore;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Calculation;
using zennoren.Objects.Calculation;
using zennoren.Objects.Properties;
using zennoren.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using devDept.Eyeshot;
using Color = System.Drawing.Color;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Results
{
    public class CPointResult : CResult, IPointResult
    {
        /// <summary>
        /// Plan position of the marker. It is also the point added to the calculation mesh, so
        /// moving it changes which mesh point the results refer to.
        /// </summary>
        protected devDept.Geometry.Point3D _Location = new Point3D();
        /// <summary>
        /// Stays NaN until Calculate assigns the aggregated value, and Clear sets it back to NaN,
        /// so a NaN here means no calculation has been made.
        /// </summary>
        protected double _PotentialRisk = double.NaN;
        protected double _Orientation = 0.0;

        #region OFPValues
        /// <summary>
        /// Maps each heat flux value to its summed frequency. Only AddHeatfluxFrequency fills it,
        /// and Clear replaces it with an empty dictionary.
        /// </summary>
        private Dictionary<double, double> _heatfluxFrequency = new Dictionary<double, double>();
        #endregion

        #region Константы
        /// <summary>
        /// Marker colour stored as an ARGB integer. The Color property converts it to and from
        /// System.Drawing.Color.
        /// </summary>
        protected int _Color = 0;
        #endregion

        #region Entities
        /// <summary>
        /// BlockReference placed in the model for this point. SetSelectedEntity and GetEntity work
        /// on this object, not on the sub-entities.
        /// </summary>
        protected Entity _entity;
        private List<Entity> _subEntities;
        private Block _block;
        #endregion Entities

        /// <summary>
        /// The integer values matter: the risk pie chart orders slices by casting this enum to int
        /// in descending order, which gives Explosion, then Flash, then Fire.
        /// </summary>
        private enum OFPType
        {
            Fire = 0,
            Flash = 1,
            Explosion = 2,
        }

        #region Overrides
        /// <summary>
        /// Each property is bound to a field by its name string, so renaming a field also requires
        /// changing the string passed here.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            CPoint3DProperty x;

            // Any Location change rebuilds the marker geometry through OnGeometryChange.
            base.addProperty(x = new CPoint3DProperty("Location", this, "_Location") { IsVisible = false, isAffectsTheResult = true });
            x.OnChange = _ => OnGeometryChange();

            CDoubleProperty y;
            base.addProperty(y = new CDoubleProperty("Orientation", this, "_Orientation") { IsVisible = false });
            y.OnChange = _ => OnGeometryChange();

            CColorProperty c;
            base.addProperty(c = new CColorProperty("Color", this, "_Color") { DisplayName = telrara.Properties.Resources.Color, Category = "00_Identification" });
            c.OnChange = _ => UpdateEntities();
            // Assigns the field directly after the property is registered, so the initial colour
            // comes from the object's default colour rather than from a user edit.
            _Color = Utils.GetObjectColorARGB(this);

            CDoubleProperty p;
            // Read-only in the property grid and shown in "e3" scientific format. Calculate sets
            // the value, and the user cannot edit it.
            base.addProperty(p = new CDoubleProperty("PotentialRisk", this, "_PotentialRisk") { DisplayName = zennoren.Properties.Resources.PotentialRisk, Category = "10_Calc", Format = "e3", MeasureUnit = telrara.Properties.Resources.muPerYear, IsReadOnly = true});

        }

        /// <summary>
        /// Disposes the block before the reference and nulls both fields, so a second call finds
        /// nothing left to remove.
        /// </summary>
        public override void Destroy()
        {
            if (!(_block is null))
                EyeShotEntityHelper.DisposeAndRemove(_block);
            _block = null;

            if (!(_entity is null))
                EyeShotEntityHelper.DisposeAndRemove(_entity);
            _entity = null;

            base.Destroy();
        }

        public override string getDefaultName() { return zennoren.Properties.Resources.PointResult; }
        #endregion Overrides

        #region IImagedObject
        public override string ImageName { get { return "PointResult.png"; } }
        #endregion IImagedObject

        #region IScreenshotableObject
        public string ScreenshotCaption { get => zennoren.Properties.Resources.PointResult; }
        #endregion

        #region Calc
        /// <summary>
        /// Resets both calculated outputs before calling the base Clear, so a later Calculate
        /// starts from NaN risk and an empty heat flux map.
        /// </summary>
        public override void Clear()
        {
            _PotentialRisk = double.NaN;
            _heatfluxFrequency = new Dictionary<double, double>();
            base.Clear();
        }

        /// <summary>
        /// Sums frequencies for a heat flux value that is already present. For example, adding (5,
        /// 1e-4) twice stores 2e-4 under key 5.
        /// </summary>
        public void AddHeatfluxFrequency(double heatflux, double frequency)
        {
            if (!_heatfluxFrequency.ContainsKey(heatflux))
                _heatfluxFrequency.Add(heatflux, frequency);
            else
                _heatfluxFrequency[heatflux] += frequency;
        }
        #endregion Calc

        #region Location
        public devDept.Geometry.Point3D Location { get => _Location; set => setPropertyValue("Location", value); }
        #endregion

        #region Orientation
        /// <summary>
        /// Writes the field directly, unlike Location and Color, which go through setPropertyValue.
        /// </summary>
        public double Orientation { get => _Orientation; set => _Orientation = value; }
        #endregion

        #region Color
        public System.Drawing.Color Color { get => ColorHelper.ToColorSDC(_Color); set => setPropertyValue("Color", value.ToArgb()); }
        #endregion

        #region CalcPointsEtc
        /// <summary>
        /// Index of this point in the calculation mesh. Calculate uses it to index every
        /// RiskValuesInPoints, OFPValuesInPoints and DangerValuesInPoints array.
        /// </summary>
        public int CalcPoint { get; protected set; } = default;

        /// <summary>
        /// Must run before Calculate so that CalcPoint refers to the mesh point built for the
        /// current Location.
        /// </summary>
        public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken _)
        {
            CalcPoint = calcMesh.AddPoint(Location);
        }

        public double PotentialRisk { get => _PotentialRisk; set => _PotentialRisk = value; }

        public override async Task Calculate(CancellationToken _)
        {
            // Takes the apparatus manager from the first factory object. Its per-point risk array
            // already holds the total potential risk, which the tables show as "Итого".
            var apparatesManager = _model.getFirstObject<IFactory>().getDirectChildCast<CApparatesManager>();

            PotentialRisk = apparatesManager.RiskValuesInPoints[CalcPoint];

            // Keeps only apparatus that have per-point risk values. If none remain, Calculate sets
            // PotentialRisk and writes nothing to the report.
            var minorApparates = apparatesManager.GetApparatesByTechnologicalLines().Where(app => app.RiskValuesInPoints != null && app.RiskValuesInPoints.Any());

            if (minorApparates.Any())
            {
                // Gets one (calc task type, summed risk) entry per scenario row written below. The
                // risk pie chart at the end is built from this list.
                var risksByAppsList = new List<(Type, double)>();
                using (var latexRisksByApp = new CLatexSubSubSection(_latex, "Потенциальный пожарный риск от оборудования"))
                {
                    using (var latexAppsTable = _latex.NewTable("По аппаратам", new[] { 0.7, 0.3 }))
                    {
                        latexAppsTable.AddRow("Наименование", $"$P$, {telrara.Properties.Resources.muPerYear}");
                        foreach (var minorApp in minorApparates)
                            latexAppsTable.AddRow(minorApp.getName().ToLatexValidString(), $"${minorApp.RiskValuesInPoints[CalcPoint].ToStringExToLatex("e3")}$");
                        latexAppsTable.AddRow("Итого:", $"${PotentialRisk.ToStringExToLatex("e3")}$");
                    }

                    using (var latexScenariosTable = _latex.NewTable("По сценариям", new double[] { 0.25, 0.25, 0.25, 0.25 }))
                    {
                        latexScenariosTable.AddRow("Оборудование", "Инициирующее событие", "Сценарий", $"$P(a)$, {telrara.Properties.Resources.muPerYear}");
                        foreach (var minorApp in minorApparates)
                        {
                            // Per incident, groups the danger events that have non-zero risk at
                            // this point by the type of their calc task. Each group becomes one
                            // scenario row.
                            var incGroups = new Dictionary<IIncident, IEnumerable<IGrouping<Type, IDangerEvent>>>();
                            foreach (var inc in minorApp.getChildsCast<IIncident>())
                            {
                                var ct = inc.GetAllChildsCast<IDangerEvent>().Where(evnt => evnt.RiskValuesInPoints[CalcPoint] > 0).GroupBy(evnt => evnt.getChild<ICalcTask>().GetType());
                                // Incidents with no events risky at this point are left out, so
                                // they produce no rows.
                                if (ct.Any())
                                    incGroups.Add(inc, ct);
                            }

                            if (incGroups.Any())
                            {
                                // Rows spanned by the apparatus cell: one per scenario group plus
                                // one subtotal row per incident. For example, incidents with 2 and
                                // 1 groups give 3 + 2 = 5 rows.
                                var appsCount = incGroups.Sum(item => item.Value.Count()) + incGroups.Count();
                                var appCaption = CLatexTable.Multirow(appsCount, minorApp.getName().ToLatexValidString());

                                foreach (var incGroup in incGroups)
                                {
                                    // The incident cell spans only its scenario rows. Its subtotal
                                    // row comes after them and is not part of the span.
                                    var incCaption = CLatexTable.Multirow(incGroup.Value.Count(), incGroup.Key.getName().ToLatexValidString());

                                    foreach (var ctGroup in incGroup.Value)
                                    {
                                        // The scenario caption is the name of the first event in
                                        // the group. The risk is the sum over all events in the
                                        // group at this point.
                                        var scenCaption = ctGroup.First().getName().ToLatexValidString();
                                        var scenRisk = ctGroup.Sum(e => e.RiskValuesInPoints[CalcPoint]);
                                        var stringScenRisk = $@"${scenRisk.ToStringExToLatex("e3")}$";
                                        latexScenariosTable.AddRow(appCaption, incCaption, scenCaption, stringScenRisk);

                                        // Blanks the captions after the first row so each multirow
                                        // cell is emitted only once. Later rows in the span must
                                        // leave those columns empty.
                                        appCaption = incCaption = "";
                                        risksByAppsList.Add((ctGroup.Key, scenRisk));
                                    }

                                    latexScenariosTable.AddRow("", CLatexTable.MulticolumnLeft(2, "итого:"), $"${incGroup.Key.RiskValuesInPoints[CalcPoint].ToStringExToLatex("e3")}$");
                                }

                                latexScenariosTable.AddRow(CLatexTable.MulticolumnLeft(3, "итого:"), $"${minorApp.RiskValuesInPoints[CalcPoint].ToStringExToLatex("e3")}$");
                            }
                        }
                    }
                }

                using (new CLatexSubSubSection(_latex, "Частота воздействия опасных факторов пожара"))
                {
                    // Gathers every calc task under every incident of the listed apparatus. The
                    // explosion, flash and fire sections below each filter this sequence.
                    var calcTasks = minorApparates.SelectMany(bis => bis.getChildsCast<IIncident>()).SelectMany(i => i.GetAllChildsCast<CCalcTask>());

                    // Взрывы
                    var explosionCts = calcTasks.Where(ct => ct is IExplosionCalcTask);
                    var explosionsSumQ = 0d;
                    if (explosionCts.Any())
                    {
                        var explosionLegend = ConfigBus.getParameter<LegendRangesList>("ExplosionLegendRanges", LegendDefaultSettings.ExplosionLegendRanges);
                        var rangeCaptions = explosionLegend.RangeCaptions.Value;

                        var valuesSeriesList =
                            explosionCts
                            .SelectMany(ct =>
                            {
                                // A task with Q = 1e-4 and 4 initialisation points adds 2.5e-5 to
                                // the legend range of the value at each point.
                                int initPointsCount = ct.OFPValuesInPoints.Keys.Count; // количество инициализированных точек, которые приходится равномерно распределять по многоугольнику локализации
                                double eventQ = ct.getObjectCast<ITreeEvent>().Q;

                                // The value is divided by 1000 before it is binned, to match the
                                // kPa units in the table heading.
                                return ct.OFPValuesInPoints.Select(item => (GetLegendRangeIndexByValue(explosionLegend, item.Value[CalcPoint] / 1000), eventQ / initPointsCount));
                            })
                            .GroupBy(item => item.Item1) // группируем по значению легенды
                            .Select(g =>
                            {
                                var rangeIndex = g.Key;
                                var caption = rangeCaptions[rangeIndex];
                                var sumFrequency = g.Sum(item => item.Item2);
                                // An index equal to the legend count means the value is above
                                // every MaxLevel. That bin takes the colour of the last range,
                                // while its caption is still read from RangeCaptions at that
                                // index.
                                var color = ColorHelper.ToColorSDC(rangeIndex < explosionLegend.Count ? explosionLegend[rangeIndex].Argb : explosionLegend.Last().Argb);
                                return (rangeIndex, caption, sumFrequency, color);
                            })
                            .OrderByDescending(item => item.Item1)
                            .ToList();

                        // Frequency total over all bins. It feeds the table's total row and the
                        // explosion slice of the scenarios pie chart.
                        explosionsSumQ = valuesSeriesList.Sum(item => item.Item3);

                        // формируем таблицу с результатами в Latex
                        using (var latexTable = _latex.NewTable("Частота воздействия избыточного давления взрыва", new[] { 0.8, 0.2 }))
                        {
                            latexTable.AddRow("Избыточное давление взрыва, кПа", "Частота, год⁻¹");
                            foreach (var valueRow in valuesSeriesList)
                                latexTable.AddRow(valueRow.caption ?? "", $"${valueRow.Item3.ToStringExToLatex("e3")}$");
                            latexTable.AddRow("итого:", $"${explosionsSumQ.ToStringExToLatex("e3")}$");
                        }

                        // The table has already been written with only the ranges that were hit.
                        // This adds zero-frequency rows for the missing in-legend ranges, so the
                        // chart shows every range. The out-of-range index is never added this way.
                        foreach (var value in Enumerable.Range(0, explosionLegend.Count).Except(valuesSeriesList.Select(item => item.rangeIndex)))
                            valuesSeriesList.Add((value, rangeCaptions[value], 0, ColorHelper.ToColorSDC(explosionLegend[value].Argb)));
                        // Re-sorts by range index in descending order after the additions, so the
                        // bar categories stay ordered.
                        valuesSeriesList.Sort((item1, item2) => item2.rangeIndex.CompareTo(item1.rangeIndex));

                        var valuesQChart = GetOFPHorisontalBarChart(valuesSeriesList, "Избыточное давление взрыва, кПа");

                        var valuesQChartPngFileName = TempFilesBus.GetTempFileName(getId() + "-dpValuesQChart.png");
                        SaveChartToPng(valuesQChart, valuesQChartPngFileName);

                        _latex.AddFigure(null, valuesQChartPngFileName);
                    }

                    // Вспышки
                    var flashCts = calcTasks.Where(ct => ct is IFlashCalcTask);
                    // Each flash task contributes its event frequency multiplied by its danger
                    // value at this point. An empty set of tasks sums to 0.
                    double flashesSumQ = flashCts.Select(ct =>
                    {
                        var eventQ = ct.getObjectCast<ITreeEvent>().Q;
                        var dangerObj = ct.getChildCast<CFlashDanger>();
                        return eventQ * dangerObj.DangerValuesInPoints[CalcPoint];
                    }).DefaultIfEmpty(0d).Sum();
                    // The flash paragraph is written only when the total is positive. The pie
                    // chart also skips a zero flash total.
                    if (flashesSumQ > 0)
                    {
                        _latex.AddParagraph($"Суммарная частота попадания точки в область воздействия пожара-вспышки составляет ${flashesSumQ.ToStringExToLatex("e3")}$ год⁻¹.");
                    }

                    // Факелы///Тепловой поток
                    var fireCts = calcTasks.Where(ct => ct is ILiquidFireCalcTask || ct is IFireSphereCalcTask || ct is IBurnerCalcTask);
                    double firesSumQ = 0;

                    if (fireCts.Any())
                    {
                        var fireLegend = ConfigBus.getParameter<LegendRangesList>("FireLegendRanges", LegendDefaultSettings.FireLegendRanges);
                        var rangeCaptions = fireLegend.RangeCaptions.Value;

                        var factory = _model.getFirstObject<IFactory>();

                        var valuesSeriesList = fireCts
                            .SelectMany(ct =>
                            {
                                double eventQ = ct.getObjectCast<ITreeEvent>().Q;

                                CLiquidFireCalcTask liquidFireCalcTask;
                                if ((liquidFireCalcTask = ct as CLiquidFireCalcTask) != null)
                                {
                                    return liquidFireCalcTask.OFPValuesInPointsByWind.SelectMany(ofpValuesWithWind =>
                                    {
                                        var w = ofpValuesWithWind.Key;
                                        // For windlessness, windRate is WindlessPercent / 100.
                                        // Otherwise it is the share of windy time multiplied by
                                        // that direction's share. For example, WindlessPercent 20
                                        // and WindPercent 25 give 80 * 25 * 0.0001 = 0.2.
                                        var windRate = w == EWindState.WINDLESSNESS ? factory.WindlessPercent * 0.01 : (100 - factory.WindlessPercent) * factory.WindPercent[(EWindDirection)w] * 0.0001;
                                        var mathchingOnWindRate = w == EWindState.WINDLESSNESS ? 1.0 : liquidFireCalcTask.CalcPointsByWindMatching[CalcPoint][(EWindDirection)w];
                                        // Points are counted per wind state, so each wind state's
                                        // frequency is split evenly over its own points.
                                        int initPointsCount = ofpValuesWithWind.Value.Keys.Count;

                                        return ofpValuesWithWind.Value.Select(item =>
                                        {
                                            var rangeIndex = GetLegendRangeIndexByValue(fireLegend, item.Value[CalcPoint]);
                                            var rangeFrequency = eventQ * windRate / initPointsCount;
                                            return (rangeIndex, rangeFrequency);
                                        });
                                    });
                                }
                                else
                                {
                                    // Horizontal burners count with a factor of 1/12. All other
                                    // non-liquid fire tasks count with 1.
                                    double resultProbability = ct is CHorizontalBurnerCalcTask ? 1.0 / 12.0 : 1.0;
                                    // Unlike explosion values, heat flux values are binned without
                                    // rescaling.
                                    int initPointsCount = ct.OFPValuesInPoints.Keys.Count; // количество инициализированных точек, которые приходится равномерно распределять по многоугольнику локализации
                                    return ct.OFPValuesInPoints.Select(item =>
                                    {
                                        var rangeIndex = GetLegendRangeIndexByValue(fireLegend, item.Value[CalcPoint]);
                                        double rangeFrequency = eventQ * resultProbability / initPointsCount;
                                        return (rangeIndex, rangeFrequency);
                                    });
                                }
                            })
                            .GroupBy(item => item.Item1) // группируем по значению легенды
                            .Select(g =>
                            {
                                var rangeIndex = g.Key;
                                var caption = rangeCaptions[rangeIndex];
                                var sumFrequency = g.Sum(item => item.Item2);
                                var color = ColorHelper.ToColorSDC(rangeIndex < fireLegend.Count ? fireLegend[rangeIndex].Argb : fireLegend.Last().Argb);
                                return (rangeIndex, caption, sumFrequency, color);
                            })
                            .OrderByDescending(item => item.Item1)
                            .ToList();

                        // Total heat flux exposure frequency. It feeds the total row and the heat
                        // flux slice of the scenarios pie chart.
                        firesSumQ = valuesSeriesList.Sum(item => item.Item3);

                        // формируем таблицу с результатами в Latex
                        using (var latexTable = _latex.NewTable("Частота воздействия теплового потока", new double[] { 0.8, 0.2 }))
                        {
                            latexTable.AddRow($"Плотность теплового потока, {telrara.Properties.Resources.mukVattPerM2}", "Частота, год⁻¹");
                            foreach (var rangeRow in valuesSeriesList)
                                latexTable.AddRow(rangeRow.caption ?? "", $"${rangeRow.Item3.ToStringExToLatex("e3")}$");
                            latexTable.AddRow("итого:", $"${firesSumQ.ToStringExToLatex("e3")}$");
                        }

                        // As with explosions, ranges missing from the table are added with zero
                        // frequency and re-sorted, so the chart shows the whole legend.
                        foreach (var value in Enumerable.Range(0, fireLegend.Count).Except(valuesSeriesList.Select(item => item.rangeIndex)))
                            valuesSeriesList.Add((value, rangeCaptions[value], 0, ColorHelper.ToColorSDC(fireLegend[value].Argb)));
                        valuesSeriesList.Sort((item1, item2) => item2.rangeIndex.CompareTo(item1.rangeIndex));

                        var valuesQChart = GetOFPHorisontalBarChart(valuesSeriesList, $"Плотность теплового потока, {telrara.Properties.Resources.mukVattPerM2}");

                        var valuesQChartPngFileName = TempFilesBus.GetTempFileName(getId() + "-heatfluxValuesQChart.png");
                        SaveChartToPng(valuesQChart, valuesQChartPngFileName);

                        _latex.AddFigure(null, valuesQChartPngFileName);
                    }

                    using (new CLatexSubSubSection(_latex, "Распределение опасных факторов пожара по частоте возникновения"))
                    {
                        // Receives the three totals. Any total left at 0 because its section had
                        // no tasks produces no slice.
                        var pieChart = GetScenariosOFPPieChart(explosionsSumQ, flashesSumQ, firesSumQ);

                        var pieChartPngFileName = TempFilesBus.GetTempFileName(getId() + "-OFPPieChart.png");
                        SaveChartToPng(pieChart, pieChartPngFileName);

                        _latex.AddFigure("", pieChartPngFileName);
                    }
                }

                // The contribution chart is drawn only for positive risk. With NaN or zero risk
                // the section is left out.
                if (PotentialRisk > 0)
                {
                    using (new CLatexSubSubSection(_latex, "Распределение опасных факторов пожара по вкладу в потенциальный риск"))
                    {
                        // First sums risk per calc task type, then maps each type to its hazard
                        // kind and sums again, because several task types can map to Fire.
                        var ofpsByRisk =
                            risksByAppsList
                                .GroupBy(item => item.Item1).Select(g => (GetOFPType(g.Key), g.Sum(item => item.Item2)))
                                .GroupBy(item => item.Item1).Select(g => (g.Key, g.Sum(item => item.Item2)))
                                .OrderByDescending(item => (int)item.Item1);

                        var pieChart = GetRiskOFPPieChart(ofpsByRisk);

                        var pieChartPngFileName = TempFilesBus.GetTempFileName(getId() + "-riskByOFPChart.png");
                        SaveChartToPng(pieChart, pieChartPngFileName);

                        _latex.AddFigure("", pieChartPngFileName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first range whose MaxLevel is at or above the value. For example, with
        /// MaxLevels 5, 10, 20, a value of 7 gives 1 and a value of 25 gives 3. This assumes the
        /// ranges are in ascending order.
        /// </summary>
        private int GetLegendRangeIndexByValue(LegendRangesList legendRangesList, double value)
        {
            for (var i = 0; i < legendRangesList.Count; i++)
            {
                if (value <= legendRangesList[i].MaxLevel)
                {
                    return i;
                }
            }
            // Returned when the value exceeds every range. Callers treat this index as the
            // overflow bin.
            return legendRangesList.Count;//out of index
        }

        /// <summary>
        /// Category labels and data points are added in the same order from values, so the caller's
        /// ordering decides which caption sits under which bar.
        /// </summary>
        public Nevron.Chart.NDocument GetOFPHorisontalBarChart(IEnumerable<(int rangeIndex, string rangeCaption, double rangeFrequency, Color rangeColor)> values, string OFPAxisTitle)
        {
            //create a chart
            NCartesianChart chart = new NCartesianChart();

            //resize the content panel 
            chart.Size = new NSizeL(new NLength(80f, NRelativeUnit.ParentPercentage), new NLength(95f, NRelativeUnit.ParentPercentage));

            //set the dock panel's top left corner
            chart.Location = new NPointL(new NLength(10.0f, NRelativeUnit.ParentPercentage), new NLength(2.5f, NRelativeUnit.ParentPercentage));

            chart.BoundsMode = BoundsMode.Fit;

            //set the chart to use one of its predefined visual styles
            chart.SetPredefinedChartStyle(PredefinedChartStyle.Style1);

            //configure value scale
            NStandardScaleConfigurator valueConfigurator = chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator as NStandardScaleConfigurator;
            valueConfigurator.InnerMajorTickStyle.Visible = false;
            valueConfigurator.LabelValueFormatter = new ZennoRenNevronScientificValueFormatter();
            valueConfigurator.Title.Text = "Частота, год⁻¹";

            //configure category scale
            NOrdinalScaleConfigurator categoryConfigurator = chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator as NOrdinalScaleConfigurator;
            categoryConfigurator.Title.Text = OFPAxisTitle;
            categoryConfigurator.InnerMajorTickStyle.Visible = false;
            categoryConfigurator.MajorTickMode = MajorTickMode.AutoMinor;
            categoryConfigurator.LabelFitModes = new LabelFitMode[] { LabelFitMode.StepOne };
            categoryConfigurator.AutoLabels = false;
            // Turns off automatic labels so the axis shows the range captions in the given order.
            categoryConfigurator.Labels.AddRange(values.Select(item => item.rangeCaption).ToArray());

            //add a bar series
            NBarSeries barSeries = chart.Series.Add(SeriesType.Bar) as NBarSeries;
            barSeries.MultiBarMode = MultiBarMode.Series;
            barSeries.DataLabelStyle.Visible = false;
            barSeries.Legend.Mode = SeriesLegendMode.DataPoints;
            (barSeries.Legend as NAutoLegend).Format = "<label>";
            //fill the series with data
            foreach (var value in values)
            {
                var dataFormeted = value.rangeFrequency.ToStringScientific();
                var dataPointColor = value.rangeColor;
                // Builds the fill colour from R, G and B only, so any alpha in the range colour is
                // dropped.
                barSeries.AddDataPoint(new NDataPoint(value.rangeFrequency, dataFormeted, new NColorFillStyle(new NArgbColor(dataPointColor.R, dataPointColor.G, dataPointColor.B))));
            }

            var doc = new Nevron.Chart.NDocument();
            doc.BackgroundStyle.FrameStyle.Visible = false;
            doc.Charts.Add(chart);
            // The legend has to be added to the document before the chart can point to it.
            chart.DisplayOnLegend = doc.Legends.Add();
            return doc;
        }

        /// <summary>
        /// Adds a slice only for positive totals. If all three are zero, the pie has no data
        /// points.
        /// </summary>
        private Nevron.Chart.NDocument GetScenariosOFPPieChart(double explosionsSumQ, double flashesSumQ, double firesSumQ)
        {
            //create a chart
            NPieChart chart = new NPieChart();

            //resize the content panel 
            chart.Size = new NSizeL(new NLength(100f, NRelativeUnit.ParentPercentage), new NLength(85f, NRelativeUnit.ParentPercentage));

            //set the dock panel's top left corner
            chart.Location = new NPointL(new NLength(0), new NLength(2.5f, NRelativeUnit.ParentPercentage));

            chart.BoundsMode = BoundsMode.Fit;

            //put the first slice in the middle of the I quadrant
            chart.BeginAngle = 315;

            //add Pie series
            NPieSeries pieSeries = chart.Series.Add(SeriesType.Pie) as NPieSeries;
            pieSeries.LabelMode = PieLabelMode.Value;

            //fill in series points
            if (explosionsSumQ > 0)
            {
                pieSeries.AddDataPoint(new NDataPoint(explosionsSumQ, $"Взрыв {explosionsSumQ.ToStringScientific()} год⁻¹", new NColorFillStyle(GetColorForOFP(OFPType.Explosion))));
            }
            if (flashesSumQ > 0)
            {
                pieSeries.AddDataPoint(new NDataPoint(flashesSumQ, $"Вспышка {flashesSumQ.ToStringScientific()} год⁻¹", new NColorFillStyle(GetColorForOFP(OFPType.Flash))));
            }
            if (firesSumQ > 0)
            {
                pieSeries.AddDataPoint(new NDataPoint(firesSumQ, $"Тепловой поток {firesSumQ.ToStringScientific()} год⁻¹", new NColorFillStyle(GetColorForOFP(OFPType.Fire))));
            }

            //configure the series' label style
            pieSeries.DataLabelStyle.Format = "<label>";
            pieSeries.DataLabelStyle.TextStyle.BackplaneStyle.Visible = false;

            //configure the Series to show its Legend items with ony series fill
            pieSeries.Legend.Mode = SeriesLegendMode.DataPoints;
            (pieSeries.Legend as NAutoLegend).Format = "<label>: <percent>";

            var doc = new Nevron.Chart.NDocument();
            doc.BackgroundStyle.FrameStyle.Visible = false;

            doc.Charts.Clear();
            doc.Charts.Add(chart);
            var legend = doc.Legends.Add();
            chart.DisplayOnLegend = legend;
            legend.SetPredefinedLegendStyle(PredefinedLegendStyle.Style1);
            // Sets every outer and grid border of the legend to zero width, so the legend is drawn
            // without a frame.
            legend.OuterLeftBorderStyle.Width = legend.OuterRightBorderStyle.Width = legend.OuterTopBorderStyle.Width = legend.OuterBottomBorderStyle.Width = legend.HorizontalBorderStyle.Width = legend.VerticalBorderStyle.Width = new NLength(0);
            legend.Data.CellMargins = new NMarginsL(new NLength(10, NGraphicsUnit.Pixel), new NLength(0), new NLength(10, NGraphicsUnit.Pixel), new NLength(0));
            return doc;
        }

        /// <summary>
        /// One slice per hazard kind, in the order given. Calculate supplies Explosion, Flash,
        /// Fire, skipping any kind with no risk.
        /// </summary>
        private Nevron.Chart.NDocument GetRiskOFPPieChart(IEnumerable<(OFPType, double)> values)
        {
            //create a chart
            NPieChart chart = new NPieChart();

            //resize the content panel 
            chart.Size = new NSizeL(new NLength(100f, NRelativeUnit.ParentPercentage), new NLength(85f, NRelativeUnit.ParentPercentage));

            //set the dock panel's top left corner
            chart.Location = new NPointL(new NLength(0), new NLength(2.5f, NRelativeUnit.ParentPercentage));

            chart.BoundsMode = BoundsMode.Fit;

            //put the first slice in the middle of the I quadrant
            chart.BeginAngle = 315;

            //add Pie series
            NPieSeries pieSeries = chart.Series.Add(SeriesType.Pie) as NPieSeries;
            pieSeries.LabelMode = PieLabelMode.Value;

            //fill in series points
            foreach (var value in values)
            {
                var (ofpType, risk) = value;
                pieSeries.AddDataPoint(new NDataPoint(risk, $"{GetOFPCaption(ofpType)} {risk.ToStringScientific()} год⁻¹", new NColorFillStyle(GetColorForOFP(ofpType))));
            }

            //configure the series' label style
            pieSeries.DataLabelStyle.Format = "<label>";
            pieSeries.DataLabelStyle.TextStyle.BackplaneStyle.Visible = false;

            //configure the Series to show its Legend items with ony series fill
            pieSeries.Legend.Mode = SeriesLegendMode.DataPoints;
            (pieSeries.Legend as NAutoLegend).Format = "<label>: <percent>";

            var doc = new Nevron.Chart.NDocument();
            doc.BackgroundStyle.FrameStyle.Visible = false;

            doc.Charts.Clear();
            doc.Charts.Add(chart);
            var legend = doc.Legends.Add();
            chart.DisplayOnLegend = legend;
            legend.SetPredefinedLegendStyle(PredefinedLegendStyle.Style1);
            legend.OuterLeftBorderStyle.Width = legend.OuterRightBorderStyle.Width = legend.OuterTopBorderStyle.Width = legend.OuterBottomBorderStyle.Width = legend.HorizontalBorderStyle.Width = legend.VerticalBorderStyle.Width = new NLength(0);
            legend.Data.CellMargins = new NMarginsL(new NLength(10, NGraphicsUnit.Pixel), new NLength(0), new NLength(10, NGraphicsUnit.Pixel), new NLength(0));
            return doc;
        }

        /// <summary>
        /// Compares exact types. Any type other than the two explosion and flash task classes,
        /// including derived classes, counts as Fire.
        /// </summary>
        private OFPType GetOFPType(Type dangerEventType)
        {
            if (dangerEventType == typeof(CExplosionCalcTask))
                return OFPType.Explosion;
            if (dangerEventType == typeof(CFlashCalcTask))
                return OFPType.Flash;
            else return OFPType.Fire;
        }

        private string GetOFPCaption(OFPType ofpType)
        {
            switch (ofpType)
            {
                case OFPType.Flash:
                    return "Вспышка";
                case OFPType.Explosion:
                    return "Взрыв";
                default:
                    return "Тепловой поток";
            }
        }

        /// <summary>
        /// Fire is orange, Flash is yellow, and every other kind is red. Only the RGB channels are
        /// passed on.
        /// </summary>
        private Nevron.GraphicsCore.NColor GetColorForOFP(OFPType ofpType)
        {
            var barColor = Color.Red;
            switch (ofpType)
            {
                case OFPType.Fire:
                    barColor = Color.DarkOrange;
                    break;
                case OFPType.Flash:
                    barColor = Color.Yellow;
                    break;
                default:
                    barColor = Color.Red;
                    break;
            }
            return new Nevron.GraphicsCore.NArgbColor(barColor.R, barColor.G, barColor.B);
        }
        /// <summary>
        /// Exports an 800×450 image at screen resolution and overwrites any file with the same
        /// name.
        /// </summary>
        public void SaveChartToPng(Nevron.Chart.NDocument chartDocument, string chartFileName)
        {
            // define the image size
            NSize imageSize = new NSize(800, 450);

            // create an image exporter
            NImageExporter exporter = new NImageExporter(chartDocument, imageSize);

            // set resolution - must be exported with 96 DPI if we need to use it in Nevron Chart Assistant WPF
            NResolution resolution = NResolution.ScreenResolution;

            // save the chart as a PNG image
            exporter.SaveToFile(chartFileName, imageSize, resolution, new NPngImageFormat());
        }
        #endregion

        #region Geometry
        public void OnGeometryChange()
        {
            UpdateEntities();
        }
        #endregion Geometry

        #region Visible
        /// <summary>
        /// Removes the old objects before creating and adding new ones, so the model holds only one
        /// block and one reference for this point.
        /// </summary>
        private void RecreateEntity()
        {
            ClearEntity();
            CreateEntity();
            AddToScene();
        }
        #endregion Visible

        #region Entities
        public void ClearEntity()
        {
            if (!(_entity is null))
                EyeShotEntityHelper.DisposeAndRemove(_entity);

            // Sub-entities are disposed here as well as the block and reference. The fields are
            // nulled afterwards so AddToScene can tell that nothing has been built.
            _subEntities?.ForEach(e => EyeShotEntityHelper.DisposeAndRemove(e));

            if (!(_block is null))
                EyeShotEntityHelper.DisposeAndRemove(_block);

            _entity = null;
            _subEntities = null;
            _block = null;
        }

        private void CreateEntity()
        {
            // The marker is a vertical line from z 0 to z 2 at the plan position, topped by a
            // joint of radius 0.25. Both take the current colour and point back to this object
            // through EntityData.
            _subEntities = new List<Entity>
            {
                new LinearPath(new[] { new Point3D(_Location.X, _Location.Y, 0), new Point3D(_Location.X, _Location.Y, 2) }) {LineWeight = 3, LineWeightMethod = colorMethodType.byEntity, ColorMethod = colorMethodType.byEntity, Color=Color, EntityData = this },
                new Joint(new Point3D(_Location.X, _Location.Y, 2), 0.25, 2) {ColorMethod = colorMethodType.byEntity, Color=Color, EntityData = this }
            }; //EyeShot DrawBillboard doesn't work in AR/Win mode!, Text3 as a Circle and a Center - as Cylinder
            // The reference and the block share the name getId(), which is what links the
            // reference to the block's geometry.
            _entity = new BlockReference(getId()) { EntityData = this };

            _block = new Block(getId());
            foreach (var e in _subEntities)
                _block.Entities.Add(e);
        }

        public void UpdateEntities()
        {
            RecreateEntity();
        }

        /// <summary>
        /// Adds the block before the reference that uses it. Does nothing if CreateEntity has not
        /// built the sub-entities.
        /// </summary>
        private void AddToScene()
        {
            if (_subEntities is null)
                return;
            EyeShotEntityHelper.AddToModel(_block);
            EyeShotEntityHelper.AddToModel(_entity);
        }

        /// <summary>
        /// Selecting the marker also makes the factory's field points visible, creating them first
        /// if they are empty. Deselecting only clears the entity's selected flag.
        /// </summary>
        public void SetSelectedEntity(bool selected)
        {
            if (_entity is null)
                return;
            _entity.Selected = selected;
            if (selected)
            {
                var factory = _model.getFirstObject<CFactory>();
                if ((!(factory is null)) && (!(factory.FieldPoints is null)))
                {
                    if (factory.FieldPoints.IsEmpty())
                        factory.CreateFieldPoints();
                    factory.FieldPoints.Visible = true;
                }
            }
        }

        public Entity GetEntity() { return _entity; }
        #endregion Entities
    }
}
