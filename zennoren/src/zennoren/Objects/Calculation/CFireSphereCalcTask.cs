/*
 * Models a fireball from an instantaneous release. CalculateIsolines derives the burning mass and
 * effective diameter, finds the distance where GetQ falls to 3.95 and tabulates PointsCount
 * distance/flux pairs. PrepareCalculationPoints runs that first, then collects mesh points either
 * from all zones or from rings at the tabulated distances. CalculateThis interpolates the table at
 * every mesh point for each initial point, zeroing points past the last distance or inside
 * buildings, and then calls GenerateReport. GenerateReport evaluates GetQ at each parametric
 * result's distance while _prReport is set, so GetQ writes its derivation into that result's
 * report. CreateFieldPoints later keeps the largest value per point across initial points.
 */
using telrara.Buses;
using telrara.Data;
using telrara.Objects;
using telrara.Project;
using LaTeX;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using Nevron.GraphicsCore;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.Zones;
using zennoren.Calculation;
using zennoren.Objects.Incidents;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using zennoren.BaseClasses.LaTeX;
using devDept.Geometry;


namespace zennoren.Objects.Calculation
{
    /// <summary>
    /// Needs a CDestructionIncident ancestor, since CalculateIsolines casts to it, and an object
    /// with an IBurnableSubstance, which GetQ reads.
    /// </summary>
    [NotSerializingClass]
    internal class CFireSphereCalcTask : CCalcTask, IFireSphereCalcTask
    {
        #region Variables
        /// <summary>
        /// Количество горючего вещества, поступившего в окружающее пространство
        /// </summary>
        protected double _m;
        /// <summary>
        /// Эффективный диаметр огненного шара
        /// </summary>
        protected double _Ds;

        /// <summary>
        /// Non-null only inside one GenerateReport iteration. GetQ writes its derivation only then,
        /// so its many calls from the distance search, the table and the chart produce no text.
        /// </summary>
        private StringBuilder _prReport;

        /// <summary>
        /// Filled by CalculateIsolines with distances rising with the index and flux falling,
        /// because GetQ decreases as r grows. Interpolation and the distance cutoff rely on the
        /// last entry being the farthest.
        /// </summary>
        public (double x, double Q)[] HeatFluxValues { get; protected set; } = new (double, double)[PointsCount];

        /// <summary>
        /// Filled with Dictionary.Add, so a second GenerateReport for the same result on this
        /// instance would throw on the duplicate key.
        /// </summary>
        public Dictionary<IParametricResult, double> HeatFluxValuesForParametricResults { get; protected set; } = new Dictionary<IParametricResult, double>();
        #endregion
                
        #region Settings
        private const int PointsCount = 16;
        #endregion

        #region Implementations of IObject
        public override void initialize()
        {
            base.initialize();

            // m
            CDoubleProperty prop = new CDoubleProperty("m", this, "_m");
            prop.DisplayName = Properties.Resources.FireSphereMass;
            prop.MeasureUnit = telrara.Properties.Resources.muKg;
            prop.Format = "0.#";
            prop.IsReadOnly = true;
            addProperty(prop);

            // Ds
            prop = new CDoubleProperty("Ds", this, "_Ds");
            prop.DisplayName = Properties.Resources.FireSphereDiameter;
            prop.MeasureUnit = telrara.Properties.Resources.muMeter;
            prop.Format = "0.#";
            prop.IsReadOnly = true;
            addProperty(prop);
        }
        #endregion

        #region Implementations of IFireSphereCalcTask
        /// <inheritdoc/>
        public double m => _m;

        /// <inheritdoc/>
        public double Ds => _Ds;
        #endregion

        #region Calculation and Visualizaion
        /// <inheritdoc/>
        public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            // Must come first, because the ring distances below and the later cutoff both read
            // HeatFluxValues.
            CalculateIsolines();

            // Fast mode adds every zone's calculation points into the existing set instead of
            // building rings.
            if (ParameterBus.getParameter("CalculationFast", defaultValue: false))
            {
                _model.getFirstObject<IFactory>()
                    .getDirectChildCast<IZonesManager>()
                    .GetAllChildsCast<IZone>().ForEach(z => PointsForEntity.UnionWith(z.CalcPoints));
            }
            else
            {
                // Pulls the outermost ring 0.7 inside the last tabulated distance, which
                // CalculateThis uses as the cutoff beyond which flux is zero.
                var dists = HeatFluxValues.Select(item => item.x).ToList();
                dists[dists.Count - 1] -= 0.7;

                var incident = getObjectCast<CIncident>();

                // Replaces the set with the mesh indices of every ring vertex around InitPoint.
                // AddPoint returns an index, and the set drops repeats.
                PointsForEntity = new HashSet<int>(
                    dists.
                    SelectMany(dist => Utils.GetCirclePolygon(incident.InitPoint, dist).Points).
                    Select(p => calcMesh.AddPoint(p)));
            }


            Utils.CreateObject("CFireSphereDanger", this);

            // Children are prepared last, after Utils.CreateObject above has run.
            await this.PrepareCalculationPointsOfChilds(this, calcMesh, cancellationToken);
        }

        protected override void CalculateThis()
        {
            // Chart x values come from CalcSmoothXValues over the table, and each is paired with
            // an exact GetQ value rather than an interpolated one.
            ChartPoints = this.CalcSmoothXValues(HeatFluxValues, 3).ConvertAll(x => (x, GetQ(x)));

            CFactory factory = _model.getFirstObject<CFactory>();

            var points = factory.CalcMesh.Points2D;
            var incident = getObjectCast<CIncident>();


            IEnumerable<IBuilding> buildings = factory.GetAllShields().
                Where(o => o is IBuilding).
                Select(o => o as IBuilding);

            // определение максимального ранга опасности на проверяемой точке сетки
            double dangerouslessDistance = HeatFluxValues.Last().x;

            // For each initial point, Zip pairs mesh points with that point's distances index by
            // index, giving a list in mesh order. Zip stops at the shorter of the two sequences.
            foreach (var InitPoint in incident.InitPoints)
                OFPValuesInPoints.Add(InitPoint, points.
                    Zip(incident.DistancesFromInitPoint[InitPoint], (cp, distance) =>
                        {
                            if (distance > dangerouslessDistance)
                                return 0.0;

                            // Within the cutoff, the flux is interpolated from HeatFluxValues
                            // rather than recomputed with GetQ.
                            double value = Utils.Interpolate(HeatFluxValues, distance);

                            // Проверяем что точка не находится внутри здания
                            if (buildings.Any(b => b.Polygon.IsPointInside(cp)))
                                // если здание то 0
                                value = 0.0;

                            return value;
                        }).
                    ToList());

            // Outside fast mode, building points are added when their nearest initial point lies
            // within the cutoff distance.
            if (!ParameterBus.getParameter("CalculationFast", defaultValue: false))
            {
                // добавляем расчетные точки которые дальше расчетных точек потенциально опасного объекта
                IEnumerable<int> calcPonts = buildings.
                    SelectMany(b => b.PointsForEntity).
                    Where(i => incident.DistancesFromInitPoint.Min(distances => distances.Value[i]) <= dangerouslessDistance);

                calcPonts.ToList().ForEach(i => PointsForEntity.Add(i));
            }

            // Runs after the table and the point values exist; it calls GetQ, which needs _Ds.
            GenerateReport();
        }
        /// <inheritdoc/>
        public override void CreateFieldPoints()
        {
            // Each kept index becomes a 3D point whose Z is the largest value over all initial
            // points. For example, values 5.2 and 8.1 from two initial points give Z = 8.1.
            List<Point2D> calcMeshPoints = _model.getFirstObject<CFactory>().CalcMesh.Points2D;

            var calcPoints3d = PointsForEntity.Select(i =>
            {
                Point2D point2D = calcMeshPoints[i];
                double HeatFluxValuesMax = OFPValuesInPoints.Max(item => item.Value[i]);
                return new Point3D(point2D.X, point2D.Y, HeatFluxValuesMax);
            });

            // Legend ranges and smoothing are read through the given keys, and the legend starts
            // hidden.
            var legend = new BaseClasses.Graphic.ZennoRenLegend()
            {
                Title = Properties.Resources.HeatFlux,
                Subtitle = telrara.Properties.Resources.mukVattPerM2,
                LegendRanges_key = "FireLegendRanges",
                LevelToStringConverter = (level) => string.Format("{0:0.#}", level),
                IsSmooth_key = "IsFireLegendSmooth",
                Visible = false
            };

            FieldPoints.AddRange(calcPoints3d);
            FieldPoints.Legend = legend;
            FieldPoints.UpdateEntities();
        }

        protected override void CalculateIsolines()
        {
            // Casts to CDestructionIncident, so this task works only under a destruction incident.
            _m = getObjectCast<CDestructionIncident>().m_vaporInstantly;

            string mText = this.Str("m");
            _latex.AddParagraph($"Масса продукта, поступившего в окружающее пространство: ${mText}$~{telrara.Properties.Resources.muKg}.");

            // Example: m = 1000 gives 1000^0.325 ≈ 9.44, so _Ds ≈ 61.2; the property m returns the
            // _m just set.
            _Ds = 6.48 * Math.Pow(m, 0.325);

            _latex.AddParagraph("Эффективный диаметр огненного шара:");
            _latex.AddEquation($"D_s = 6{{,}}48 \\cdot m^{{0{{,}}325}} = 6{{,}}48 \\cdot {mText}^{{0{{,}}325}} = {this.StrF("Ds")}.");

            _latex.AddParagraph(
                "Интенсивность теплового излучения от огненного шара в каждой точке территории объекта определена в соответствии с разделом~XI приложения~3~[3] в " +
                "зависимости от расстояния от точки на поверхности земли непосредственно под центром огненного шара.");

            // Flux level that ends the table: the search below finds the distance at which GetQ
            // drops to this value.
            const double minHeatFlux = 3.95;

            double r = 1;

            // If the flux at distance 1 is already below the level, r becomes 3 with no search.
            // Otherwise Dichotomy is tried with 50 and then 500 as its last argument, at tolerance
            // 0.05, updating r by ref. If both calls return false, ArgumentException stops the
            // calculation.
            if (GetQ(r) < minHeatFlux)
                r = 3;
            else
            {
                if (!Utils.Dichotomy(GetQ, minHeatFlux, 0.05, ref r, 50.0) &&
                    !Utils.Dichotomy(GetQ, minHeatFlux, 0.05, ref r, 500.0))
                    throw new ArgumentException("Calc minHeatDistance exception");
            }

            //шкала расчета Q(R) (10-7)
            for (int i = 0; i < PointsCount; i++)
            {
                // Distances grow geometrically toward 1 + r, because 1.2^(i − 15) runs from about
                // 1/15.4 at i = 0 to 1 at i = 15. With r = 200 this gives about 14.0 at i = 0,
                // 167.7 at i = 14 and 201 at i = 15.
                double x = 1.0 + Math.Pow(1.2, i - PointsCount + 1) * r;

                HeatFluxValues[i] = (x, GetQ(x));
            }
        }
        /// <summary>
        /// Рассчет интенсивности теплового излучения для пожара пролива в форме огненного шара
        /// </summary>
        /// <param name="r">расстояние от точки на поверхности земли непосредственно под центром огненного шара</param>
        /// <returns>Интенсивность теплового излучения,[кВт/м^2]</returns>
        /// <remarks>
        /// Методика определения расчетных величин пожарного риска на производственных объектах (Основные положения) утвержденная Приказом МЧС России от 10.07.2009 N 404
        /// Раздел 10. Определение расчетных значений параметров поражающих факторов при пожаре, вызванном воспламенением легковоспламеняющихся и горючих жидкостей и газов при разгерметизации оборудования (пожар пролива)
        /// приложении 3
        /// http://www.consultant.ru/document/cons_doc_LAW_88740/94636340fe06e85c7fa3baf7a341584df7aa8aee/
        /// </remarks>
        public double GetQ(double r, params object[] a)
        {
            #region огненный шар
            // табл.11 придожения 3, средняя поверхностная плотность потока излучения пламени, кВ/м2  
            double Ef;
            // Ef depends only on the substance's CalcEfMethod: 450 for hydrogen, 330 for ceSPG and
            // 350 for any other method.
            IBurnableSubstance sub = getObjectCast<IObjectWithSubstance>().Substance;
            if (sub.CalcEfMethod == ECalcEfMethod.ceHydrogen)
                Ef = 450;
            else if (sub.CalcEfMethod == ECalcEfMethod.ceSPG)
                Ef = 330;
            else
                Ef = 350;

            string EfStr = Ef.ToString();

            // The height H equals _Ds here, as the report equations show, so the squared slant
            // distance is Ds² + r².
            double denominator = _Ds * _Ds + r * r;

            // Example: Ds = 61.2 and r = 100 give a denominator ≈ 13745, F ≈ 0.0681 and a slant ≈
            // 117.2. Then t = exp(−0.0007 · 86.6) ≈ 0.941, so with Ef = 350 the result is ≈ 22.4
            // kW/m².
            double F = _Ds * _Ds / 4 / denominator;

            double t = Math.Exp(-0.0007 * (Math.Sqrt(denominator) - _Ds / 2));

            // Both F and t fall as r grows, so the result decreases with distance; the table and
            // the dichotomy search depend on that.
            double result = Ef * F * t;
            #endregion

            // Derivation text is emitted only while GenerateReport has set _prReport.
            if (_prReport != null)
            {
                string dsStr = this.Str("Ds");
                string rStr = r.ToStringExToLatex("0.#");
                string FqStr = F.ToStringExToLatex("0.###");
                string tStr = t.ToStringExToLatex("0.###");
                string qStr = result.ToStringExToLatex("0.##");

                _prReport.AddParagraph($"Среднеповерхностная интенсивность теплового излучения пламени $E_f$ в соответствии с прил.3 [3] принимается равной ${EfStr}$~{telrara.Properties.Resources.mukVattPerM2}.");

                _prReport.AddParagraph("Угловой коэффициент облученности:");
                _prReport.AddEquation($"F_q = \\frac{{D_S^2}}{{4\\left(H^2 + r^2\\right)}} = \\frac{{{dsStr}^2}}{{4\\left({dsStr}^2 + {rStr}^2\\right)}} = {FqStr}.");

                _prReport.AddParagraph("Коэффициент пропускания атмосферы:");
                _prReport.AddEquation($"\\tau = \\exp \\left[ -7 \\cdot 10^{{-4}} \\cdot \\left( \\sqrt{{r^2 + H^2}} - \\frac{{D_S}}{{2}} \\right) \\right] = \\exp \\left[ -7 \\cdot 10^{{-4}} \\cdot \\left( \\sqrt{{{rStr}^2 + {dsStr}^2}} - \\frac{{{dsStr}}}{{2}} \\right) \\right] = {tStr}.");

                _prReport.AddParagraph("Интенсивность теплового излучения:");
                _prReport.AddEquation($"q = E_f \\cdot F_q \\cdot \\tau = {EfStr} \\cdot {FqStr} \\cdot {tStr} = {qStr}~\\text{{{telrara.Properties.Resources.mukVattPerM2}}}.");
            }

            return result;
        }
        #endregion

        #region ICalculatingObject
        /// <summary>
        /// Returns early when there is no results manager or no parametric results.
        /// </summary>
        protected override void GenerateReport()
        {
            IResultsManager manager = _model.getFirstObject<CFactory>().getDirectChildCast<IResultsManager>();

            if (manager is null)
                return;

            List<IParametricResult> prs = manager.getChildsCast<IParametricResult>();

            if (!prs.Any())
                return;

            IDangerEvent thisDE = getObjectCast<IDangerEvent>();

            CIncident incident = thisDE.getObjectCast<CIncident>();

            IObject parent = incident.getParent();

            foreach (var pr in prs)
            {
                // Only results that list the id of the object above the incident get a report.
                if (!pr.ApparatesToGenerateReports.ContainsKey(parent.getId()))
                    continue;

                // A fresh builder is created per result, and GetQ below writes into it through the
                // field.
                _prReport = new StringBuilder();

                string index = $"{parent.Name.ToLatexValidString()}. {incident.Name.ToLatexValidString()}. {thisDE.Name.ToLatexValidString()}";

                using (new CLatexSubSubSection(_prReport, index))
                {
                    double fireSphereQ = GetQ(pr.Distance);
                    TableContentForParametricResults.Add(pr, string.Format("{0:0.##}~{1}", fireSphereQ, telrara.Properties.Resources.mukVattPerM2));
                    HeatFluxValuesForParametricResults.Add(pr, fireSphereQ);

                    // TryAdd keeps any report already stored for this danger event.
                    pr.DangerEventsReports.TryAdd(thisDE, _prReport);
                }

                // Cleared so that GetQ calls outside this loop write nothing.
                _prReport = null;
            }
        }
        #endregion

        #region IGraphicEnitity
        public override string ChartCaption => "Плотность теплового потока";
        public override string ScreenshotCaption => "Поле величин теплового потока";
        #endregion

        #region ILineChartObject
        /// <inheritdoc/>
        public override void AddSeries(NChartControl nChartControl)
        {
            NChart chart = nChartControl.Charts[0];

            // Создание NLineSeries.
            NLineSeries lineSeries = (NLineSeries)chart.Series.Add(SeriesType.Line);

            lineSeries.UseXValues = true;

            ChartPoints.ForEach(p => lineSeries.AddDataPoint(new NDataPoint(p.x, p.y)));
            // Turn off data labels.
            lineSeries.DataLabelStyle.Visible = false;
            lineSeries.BorderStyle.Color = Color.Red;
            lineSeries.BorderStyle.Width = (NLength)(new NLength(2.0F, NGraphicsUnit.Point));

            // Настраиваем оси графика

            // Прячем легенду
            nChartControl.Legends[0].Visible = false;

            // Установка названия Назначение оси расстояния и названия основных и промежуточных меток
            var distAxisConfigurator = new NLinearScaleConfigurator();
            distAxisConfigurator.Title.Text = Properties.Resources.DistanceFromFireSphereCenterAxisTitle;
            // Установка конфигурации масштаба X оси
            chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator = distAxisConfigurator;
            // Both axes are fixed to the range 0–100 instead of being scaled from the table.
            chart.Axis(StandardAxis.PrimaryX).View = new NRangeAxisView(new NRange1DD(0, 100), true, false);

            // Установка названия Назначение оси HeatFluxValues и названия основных и промежуточных меток
            var HeatFluxAxisConfigurator = chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator;
            HeatFluxAxisConfigurator.Title.Text = Properties.Resources.HeatFluxValuesAxisTitle;
            // Установка конфигурации масштаба Y оси
            chart.Axis(StandardAxis.PrimaryY).View = new NRangeAxisView(new NRange1DD(0, 100), true, false);

            // Вставляем PaintCallback на графике
            nChartControl.Charts[0].PaintCallback = new ZennorenNevronPaintCallback(nChartControl, telrara.Properties.Resources.mukVattPerM2)
            {
                // "Получение" точек изолинии находящихся в границах шкалы HeatFluxAxisScale и добавление этих точек в коллекцию DrawingValues
                DrawingValues = Utils.GetValuesPointsOnSeries(ChartPoints, ConfigBus.getParameter<LegendRangesList>("FireLegendRanges", LegendDefaultSettings.FireLegendRanges).ConvertAll(range => range.MaxLevel))
            };
        }
        #endregion
    }
}
