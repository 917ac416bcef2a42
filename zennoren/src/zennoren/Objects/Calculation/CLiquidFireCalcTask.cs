/*
 * Computes heat flux from a burning spill over the calculation mesh, both in still air and at the
 * factory's wind velocity, and presents the results as field maps, a chart and a LaTeX report.
 * PrepareCalculationPoints first calls CalculateIsolines, which tabulates flux against distance
 * from the spill edge for each velocity. It then uses those tables to pick the mesh points that
 * need values. CalculateThis fills per-point flux for every wind state, reduced by the strongest
 * shield, and builds the parametric report. Field maps for each wind state are built only when the
 * task is selected. Clear must run before a recalculation, because several collections are filled
 * with Add, which throws on a repeated key.
 */
using telrara.Buses;
using telrara.Data;
using telrara.Objects;
using telrara.Project;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LaTeX;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.Zones;
using zennoren.Objects.Incidents;
using zennoren.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Calculation
{
    /// <summary>
    /// Класс для задачи расчетной оценки интенсивности теплового излучения при пожаре пролива ЛВЖ / ГЖ
    /// </summary>
    [NotSerializingClass]
    class CLiquidFireCalcTask : CCalcTask, ILiquidFireCalcTask
    {
        /// <summary>
        /// Effective fire diameter d = sqrt(4·F/π), where F is the incident's FlowingSquare. It is
        /// computed on first access and then cached for the life of the instance, so later changes
        /// to FlowingSquare are not picked up. For example, F = 100 gives sqrt(127.32) ≈ 11.28.
        /// </summary>
        private readonly Lazy<double> _fireDiameter;
        
        /// <summary>
        /// Высота пламени
        /// </summary>
        protected Dictionary<double, double> FireLength { get; private set; } = new Dictionary<double, double>();
        /// <summary>
        /// Keyed by wind velocity, with 0 for still air. Each array holds PointsCount pairs of
        /// (distance from the spill edge, flux), in ascending distance. The last X is the outer
        /// reach that other methods use as the edge of the affected zone.
        /// </summary>
        public Dictionary<double, (double X, double Q)[]> HeatFluxValuesByWind { get; protected set; } = new Dictionary<double, (double X, double Q)[]>();
        /// <summary>
        /// Backing field for the read-only conditional probability property. It is refreshed when
        /// the wind state changes and again at the end of CalculateThis.
        /// </summary>
        protected double _ConditionalProbabilityByWind;
        /// <summary>
        /// Per parametric result: flux in still air and flux at the factory wind velocity. Both
        /// values are +∞ when the result's distance lies inside the fire.
        /// </summary>
        public Dictionary<IParametricResult, (double, double)> HeatFluxValuesForParametricResults { get; protected set; } = new Dictionary<IParametricResult, (double, double)>();
        /// <summary>
        /// For each wind state and each fire init point, a list with one flux value per calculation
        /// mesh index. The list is not yet weighted by direction matching.
        /// </summary>
        public Dictionary<EWindState, Dictionary<Point2D, List<double>>> OFPValuesInPointsByWind { get; protected set; } = new Dictionary<EWindState, Dictionary<Point2D, List<double>>>();
        /// <summary>
        /// Chart curve for each velocity: resampled distances, each with flux recomputed exactly by
        /// GetQ rather than interpolated.
        /// </summary>
        public Dictionary<double, List<(double X, double Y)>> ChartPointsByWind { get; protected set; } = new Dictionary<double, List<(double X, double Y)>>();
        /// <summary>
        /// Mesh point indices for each wind velocity that fall inside the affected zone.
        /// CreateFieldPoints draws only these points.
        /// </summary>
        public Dictionary<double, HashSet<int>> PointsForEntityByWind { get; protected set; } = new Dictionary<double, HashSet<int>>();
        /// <summary>
        /// Indexed by mesh point. Each entry gives, for every wind direction, the weight with which
        /// the wind table applies at that point. A null entry means the weights have not been
        /// computed yet.
        /// </summary>
        public List<Dictionary<EWindDirection, double>> CalcPointsByWindMatching { get; protected set; } = new List<Dictionary<EWindDirection, double>>();
        private const int PointsCount = 16;
        /// <summary>
        /// Stores the combo box value as a pair of localized name and integer enum value. This is
        /// the shape the CComboBoxProperty items use.
        /// </summary>
        protected KeyValuePair<string, int> _ActiveWindState = new KeyValuePair<string, int>(EWindState.WINDLESSNESS.ToLocalizedString(), (int)EWindState.WINDLESSNESS);
        public Dictionary<EWindState, CFieldPoints> FieldPointsByWind { get; protected set; } = new Dictionary<EWindState, CFieldPoints>();
        /// <summary>
        /// Passed to the climate when conditional wind probabilities are requested.
        /// </summary>
        public bool IsConsideringWindless = true;


        public CLiquidFireCalcTask() : base()
        {
            _fireDiameter = new Lazy<double>(() => Math.Sqrt(4 * this.getObjectCast<CFlowingIncident>().FlowingSquare / Math.PI));
        }

        private double FireDiameter => _fireDiameter.Value;


        /// <summary>
        /// Active wind state for display and for the read-only probability. The getter casts the
        /// stored integer back to EWindState. The setter goes through setPropertyValue with the
        /// same name-and-value pair.
        /// </summary>
        public EWindState ActiveWindState
        {
            get => (EWindState)_ActiveWindState.Value;
            set => setPropertyValue(nameof(ActiveWindState), new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value));
        }

        #region Свойства
        public override void initialize()
        {
            base.initialize();

            // Combo box bound to _ActiveWindState. Its items follow the order in
            // EWindStateExtensions.WindStatesOrdered.
            var acWindState = new CComboBoxProperty(nameof(ActiveWindState), this, nameof(_ActiveWindState))
            {
                DisplayName = Resources.WindDirection,
                Category = "10_Calc",
                OnChange = _ =>
                {
                    // Refreshes the displayed conditional probability for the newly chosen state.
                    // If that state is missing from the climate's dictionary, the indexer throws.
                    _ConditionalProbabilityByWind = this.ConditionalProbabilitiesByWind[ActiveWindState];

                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);

                },
                OnChangedByUser = _ =>
                {
                    // A change made by the user is passed on to the CLiquidFireDanger child, so
                    // both stay on the same wind state.
                    if (base.getChildCast<CLiquidFireDanger>() is CLiquidFireDanger ld)
                        ld.ActiveWindState = this.ActiveWindState;
                },
                WidthEditField = 150,
                Items = EWindStateExtensions.WindStatesOrdered.ToDictionary(ws => ws.ToLocalizedString(), ws => (int)ws),
            };
            this.addProperty(acWindState);

            // Read-only display of _ConditionalProbabilityByWind, formatted with up to eight
            // decimals.
            var dpConditionalProbability = new CDoubleProperty("ConditionalProbabilityByWind", this, nameof(_ConditionalProbabilityByWind))
            {
                DisplayName = Resources.ConditionalProbability,
                Category = "20_Calc",
                Format = "0.########",
                IsReadOnly = true
            };
            this.addProperty(dpConditionalProbability);
        }
        #endregion

        /// <summary>
        /// Empties every result collection so that the next CalculateIsolines and CalculateThis can
        /// use Add again without duplicate-key exceptions.
        /// </summary>
        public override void Clear()
        {
            HeatFluxValuesByWind.Clear();
            HeatFluxValuesForParametricResults.Clear();
            OFPValuesInPointsByWind?.Clear();
            ChartPointsByWind?.Clear();
            CalcPointsByWindMatching?.Clear();
            PointsForEntityByWind?.Clear();
            // Field point objects are disposed before the dictionary is emptied, so no rendering
            // entities are left behind.
            FieldPointsByWind?.Values.ToList().ForEach(o => o.Dispose());
            FieldPointsByWind?.Clear();
            base.Clear();
        }

        /// <summary>
        /// Recomputed from the climate on every access; nothing is cached here.
        /// </summary>
        public Dictionary<EWindState, double> ConditionalProbabilitiesByWind => this.getObjectCast<IClimate>().ActualWindRates(IsConsideringWindless);

        #region Расчеты
        public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            // This must run first, because the offsets below are read from HeatFluxValuesByWind.
            CalculateIsolines();

            //Если сокращенный расчет по админу, используем точки всей карты (для возможности быстрого перехода между вариантами)
            if (ParameterBus.getParameter<bool>("CalculationFast", false))
            {
                // In fast mode, every point of every zone is used, whatever the distance. Both
                // velocity keys then share the same HashSet instance, so additions made through
                // one key also appear under the other.
                var mapPoints = new HashSet<int>(_model.getFirstObject<IFactory>().getDirectChildCast<IZonesManager>().GetAllChildsCast<IZone>().SelectMany(z => z.PointsForEntity));
                PointsForEntityByWind[0] = mapPoints;
                PointsForEntityByWind[_model.getFirstObject<IFactory>().WindVelocity] = mapPoints;
            }
            else
            {
                CFlowingIncident fire = this.getObjectCast<CFlowingIncident>();
                var riskPolygon = fire.RiskPolygon;
                //Получаем границы зоны отсутствия у человека первой БС и преобразовываем их в точки полилинии для расчета
                var distances = HeatFluxValuesByWind[0].Select(item => item.X).ToList();
                // The outermost offset is pulled 0.7 inward before offsetting.
                distances[distances.Count - 1] -= 0.7;

                //Для того, чтобы не производить расчеты во все зоны пожара, записываем линии равных расстояний Li от границы разлива, заполняем индексы точек,
                //для которых Li - точка будет хотя бы в одной зоне
                //Формируем его также для ОБЯ - вдруг ветер только 0.5~м/с или вообще штиль
                if (!PointsForEntityByWind.ContainsKey(0))
                    PointsForEntityByWind.Add(0, null);
                // AddPoint returns a mesh index. The set collects the indices of every offset
                // point and of the polygon's own outline points.
                PointsForEntityByWind[0] = new HashSet<int>(distances
                    .SelectMany(dist => Utils.GetOffsetPolygonPoints(riskPolygon, dist))
                    .Concat(Utils.GetPolylinePoints(riskPolygon.Points, 1, true))
                    .Select(p => calcMesh.AddPoint(p)));

                var calcFactory = _model.getFirstObject<IFactory>();

                // The wind set starts as a copy of the windless set, not the same instance.
                PointsForEntityByWind[calcFactory.WindVelocity] = new HashSet<int>(PointsForEntityByWind[0]);
                //Удвоенный отступ Pr - добавляем точки, в которых было выполнено условие Li < 2Pr в знамекнателе Qобщ, чтобы корректно рассчитывалась данная величина
                var minDistance = HeatFluxValuesByWind[0].Last().X;
                // Only wind-table distances beyond the still-air reach add new offset lines. The
                // points within that reach are already in the copied set.
                var doublePr = HeatFluxValuesByWind[calcFactory.WindVelocity].Select(item => item.X).Where(dist => dist > minDistance).ToList();
                if (doublePr.Any())
                    doublePr[doublePr.Count - 1] -= 0.7;
                // Each offset point is registered in the mesh and added to the wind set.
                foreach (var dist in doublePr.SelectMany(dist => Utils.GetOffsetPolygonPoints(riskPolygon, dist)))
                {
                    var i = calcMesh.AddPoint(dist);
                    PointsForEntityByWind[calcFactory.WindVelocity].Add(i);
                    // Pads the matching list with nulls so that index i exists. CalculateThis
                    // later computes weights for the null slots.
                    if (i >= CalcPointsByWindMatching.Count)
                        CalcPointsByWindMatching.AddRange(Enumerable.Repeat<Dictionary<EWindDirection, double>>(null, i - CalcPointsByWindMatching.Count + 1));
                }
            }
            // The danger child is created after the point sets exist. The children then prepare
            // their own points against the same mesh.
            Utils.CreateObject(nameof(CLiquidFireDanger), this);
            await ICalculatingObjectExtentions.PrepareCalculationPointsOfChilds(this, this, calcMesh, cancellationToken);
        }


        /// <summary>
        /// Выполняет собственно расчетную операцию
        /// </summary>
        protected override void CalculateThis()
        {
            // The mesh is indexed by the same integers that AddPoint returned and that
            // fire.DistancesFromRiskPolygon uses for each init point.
            CFlowingIncident fire = this.getObjectCast<CFlowingIncident>();
            CFactory factory = _model.getFirstObject<CFactory>();
            var calcMesh = factory.CalcMesh.Points2D;
            var shields = factory.GetAllShields();

            // Mesh points may have been added by other tasks, so the list is extended to one slot
            // per mesh point.
            if (CalcPointsByWindMatching.Count < calcMesh.Count)
                CalcPointsByWindMatching.AddRange(Enumerable.Repeat<Dictionary<EWindDirection, double>>(null, calcMesh.Count - CalcPointsByWindMatching.Count));

            for (var i = 0; i < calcMesh.Count; i++)
                //Флаг, не равный null, говорит о том, что для учета ветра уже были расчитаны соотношения - можем пропустить данную точку (или штиль - тогда всегда матчинг 360 - см. else)
                if (CalcPointsByWindMatching[i] == null)
                    if (fire.DistancesFromRiskPolygon.Min(distances => distances.Value[i].Item1) == 0)
                        CalcPointsByWindMatching[i] = Enum.GetValues(typeof(EWindDirection)).Cast<EWindDirection>().ToDictionary(wd => wd, m => 1.0);
                    else
                        CalcPointsByWindMatching[i] = Utils.PointByWindMatching(fire.RiskPolygon, calcMesh[i]);

            //Перебираем все расчеты для ветров и штиля, рассчитываем плотности тепловых потоков для всех точек (ОФП)
            //Матчинг учитывается не здесь, чтобы в графиках показывать безветренный тепловой поток
            foreach (EWindState windState in Enum.GetValues(typeof(EWindState)).Cast<EWindState>())
            {
                // WINDLESSNESS maps to the still-air table. Every other wind state maps to the
                // single factory wind velocity table.
                var windVelocity = windState == EWindState.WINDLESSNESS ? 0 : factory.WindVelocity;
                // Points farther than this distance from the edge get zero flux for this state.
                var distFromBorderMax = HeatFluxValuesByWind[windVelocity].Last().X;
                // Add throws if this state already has values, so Clear must run between
                // calculations.
                OFPValuesInPointsByWind.Add(windState, new Dictionary<Point2D, List<double>>());
                foreach (var p in fire.InitPoints)
                {
                    var list = new List<double>(calcMesh.Count);
                    for (var i = 0; i < calcMesh.Count; i++)
                    {
                        (double dist, Point2D shortestPath) = fire.DistancesFromRiskPolygon[p][i];
                        // A point on the spill edge takes the flux at the first, closest tabulated
                        // distance.
                        if (dist == 0)
                            list.Add(HeatFluxValuesByWind[windVelocity].First().Q);
                        else if (dist <= distFromBorderMax)
                        {
                            // The still-air table is used in calm conditions, and also when the
                            // point has weight 0 for this direction. The cast to EWindDirection
                            // relies on each non-calm EWindState having the same numeric value as
                            // a wind direction.
                            var Q = windState == EWindState.WINDLESSNESS || CalcPointsByWindMatching[i][(EWindDirection)windState] == 0 ? Utils.Interpolate(HeatFluxValuesByWind[0], dist) : Utils.Interpolate(HeatFluxValuesByWind[windVelocity], dist);
                            var path = new Segment2D(shortestPath, calcMesh[i]);
                            // Only the strongest shield on the straight path from the nearest edge
                            // point counts; shield rates are not combined. With no shields,
                            // DefaultIfEmpty gives 0, so Q is unchanged. FireLength[windVelocity]
                            // was filled when GetQ ran for this velocity in CalculateIsolines.
                            var sum = shields.Select(sh => sh.GetProtectRate(path, FireLength[windVelocity])).DefaultIfEmpty(0).Max();
                            Q *= (1 - sum);
                            list.Add(Q);
                        }
                        else
                            list.Add(0);
                    }
                    OFPValuesInPointsByWind[windState].Add(p, list);
                }
            }

            //Получаем текущую вероятность при условии ветра VCond
            _ConditionalProbabilityByWind = this.ConditionalProbabilitiesByWind[ActiveWindState];

            // Mesh indices of points belonging to shields. Each one is added to a zone set when it
            // lies within that zone's reach.
            var shieldsPoints = factory.GetShieldsPointsForEntity();

            //Формирование карты линий равной опасности
            //Находим границы зоны поражения с учетом ветра и без него
            var distFromBorderMaxZeroWind = HeatFluxValuesByWind[0].Last().X;
            var distFromBorderMaxVarWind = HeatFluxValuesByWind[factory.WindVelocity].Last().X;
            // These are references to the sets stored in PointsForEntityByWind, so Add below
            // changes the stored sets in place.
            var zeroWindHeatTreaten = PointsForEntityByWind[0];
            var windTreaten = PointsForEntityByWind[factory.WindVelocity];
            foreach (var i in shieldsPoints)
            {
                // Nearest distance from this point to any init point's risk polygon.
                var minDistToRiskPolygon = fire.DistancesFromRiskPolygon.Min(dist => dist.Value[i].Item1);
                if (minDistToRiskPolygon <= distFromBorderMaxVarWind)
                    windTreaten.Add(i);
                if (minDistToRiskPolygon <= distFromBorderMaxZeroWind)
                    zeroWindHeatTreaten.Add(i);
            }
            // The report runs after the flux tables and point sets are complete.
            GenerateReport();
        }

        /// <summary>
        /// The base field is hidden. Maps for each wind state are built on demand in
        /// SetSelectedEntity.
        /// </summary>
        public override void CreateFieldPoints()
        {
            FieldPoints.Visible = false;
        }

        /// <summary>
        /// Builds the map for one wind state from that state's point set. Callers reach it only
        /// when FieldPointsByWind has no entry for the state.
        /// </summary>
        private void CreateFieldPoints(EWindState windState)
        {
            CFactory factory = _model.getFirstObject<CFactory>();
            var calcMesh = factory.CalcMesh.Points;
            if (!FieldPointsByWind.ContainsKey(windState))
                FieldPointsByWind[windState] = new CFieldPoints();
            foreach (var i in windState == EWindState.WINDLESSNESS ? PointsForEntityByWind[0] : PointsForEntityByWind[factory.WindVelocity])
            {
                var p = calcMesh[i];
                // Takes the worst case: the highest flux among all init points at mesh index i.
                var Q = OFPValuesInPointsByWind[windState].Max(item => item.Value[i]);
                if (windState != EWindState.WINDLESSNESS)
                {
                    // The point's weight for this wind direction. The cast has the same enum value
                    // requirement as in CalculateThis.
                    var m = CalcPointsByWindMatching[i][(EWindDirection)windState];
                    if (m < 1)
                    {
                        var QMaxNoWind = OFPValuesInPointsByWind[EWindState.WINDLESSNESS].Max(item => item.Value[i]);
                        // Blends the wind flux with still-air flux by the matching weight. For
                        // example, m = 0.25, Q = 10 and QMaxNoWind = 6 give 2.5 + 4.5 = 7.
                        Q = m * Q + (1 - m) * QMaxNoWind;
                    }
                }

                FieldPointsByWind[windState].Add(p.X, p.Y, Q);
            }


            // The legend reads its ranges and smoothing from the configuration keys given here. It
            // starts hidden.
            FieldPointsByWind[windState].Legend = new ZennoRenLegend
            {
                Title = Resources.HeatFlux,
                Subtitle = telrara.Properties.Resources.mukVattPerM2,
                LegendRanges_key = "FireLegendRanges",
                LevelToStringConverter = level => $"{level:0.#}",
                IsSmooth_key = "IsFireLegendSmooth",
                Visible = false
            };

            FieldPointsByWind[windState].UpdateEntities();
        }

        /// <summary>
        /// Fills HeatFluxValuesByWind and ChartPointsByWind for still air and for the factory wind
        /// velocity.
        /// </summary>
        protected override void CalculateIsolines()
        {
            var factory = _model.getFirstObject<IFactory>();
            // Distinct keeps a zero wind velocity from being processed twice, which would make Add
            // throw.
            var windVelocities = new[] { 0, factory.WindVelocity }.Distinct();

            foreach (var windVelocity in windVelocities)
            {
                double minHeatDistance;
                // If flux at 1 unit from the edge is already below 3.95, the table spans a fixed
                // minHeatDistance of 3. Otherwise Dichotomy searches for the distance at which
                // GetQ reaches 3.95, within 0.05. It tries 50 and then 500 as its limit, and if
                // both fail, an ArgumentException is thrown.
                if (GetQ(1, windVelocity) < 3.95)
                    minHeatDistance = 3;
                else
                {
                    minHeatDistance = 1;
                    if (!Utils.Dichotomy(GetQ, 3.95, 0.05, ref minHeatDistance, 50, windVelocity) &&
                        !Utils.Dichotomy(GetQ, 3.95, 0.05, ref minHeatDistance, 500, windVelocity))
                        throw new ArgumentException("Calc minHeatDistance exception");
                }

                // Add throws on a repeated velocity, so this runs only after Clear.
                HeatFluxValuesByWind.Add(windVelocity, new(double X, double Q)[PointsCount]);
                for (var i = 0; i < PointsCount; i++)
                {
                    // Distances grow geometrically toward 1 + minHeatDistance, so they are dense
                    // near the edge. With minHeatDistance = 3: i = 15 gives 4, and i = 0 gives 1 +
                    // 3/1.2^15 ≈ 1.19.
                    var dist = 1 + Math.Pow(1.2, i - PointsCount + 1) * minHeatDistance;
                    
                    HeatFluxValuesByWind[windVelocity][i] = (dist, GetQ(dist, windVelocity));
                }

                // The chart resamples X positions from the table and recomputes each Q with GetQ,
                // so the curve is not interpolated.
                ChartPointsByWind.Add(windVelocity, this.CalcSmoothXValues(HeatFluxValuesByWind[windVelocity], 3)
                    .ConvertAll(x => (x, GetQ(x, windVelocity))));

            }
        }
        /// <summary>
        /// Высота пламени
        /// </summary>
        /// <param name="windVelocity"> Скорость ветра </param>
        protected virtual double GetFireLength(double u, double windVelocity, double d, double psi, double ro)
        {
            // u* ≥ 1 selects the wind formula, which adds the u^-0.21 factor. The still-air
            // formula uses exponent 0.61 instead of 0.67. GetFireLengthLog must choose its branch
            // on the same condition.
            if (u >= 1)
                return 55 * d * Math.Pow(psi / ro / Math.Sqrt(9.81 * d), 0.67) * Math.Pow(u, -0.21);
            else return 42 * d * Math.Pow(psi / ro / Math.Sqrt(9.81 * d), 0.61);
        }


        /// <summary>
        /// Receives numbers that are already formatted as LaTeX strings and puts them into the
        /// equation matching the GetFireLength branch.
        /// </summary>
        protected virtual string GetFireLengthLog(double u, string u0, string d0, string psi0, string Roa0, string L0)
        {
            var report = new StringBuilder();

            report.AddParagraph($"Длина пламени:");
            if (u >= 1)
                report.AddEquation($@"L = 55 \cdot d \cdot {{\left( \frac{{m'}}{{\rho_a \cdot \sqrt{{g \cdot d}}}} \right)}}^{{0{{,}}67}} \cdot u^{{-0{{,}}21}}_* 
                    = 55 \cdot {d0} \cdot {{\left( \frac{{{psi0}}}{{{Roa0} \cdot \sqrt{{9{{,}}81 \cdot {d0}}}}} \right)}}^{{0{{,}}67}} \cdot {u0}^{{-0{{,}}21}} = {L0}~\text{{м}}.");
            else report.AddEquation($@"L = 42 \cdot d \cdot {{\left( \frac{{m'}}{{\rho_a \cdot \sqrt{{g \cdot d}}}} \right)}}^{{0{{,}}61}} 
                    = 42 \cdot {d0} \cdot {{\left( \frac{{{psi0}}}{{{Roa0} \cdot \sqrt{{9{{,}}81 \cdot {d0}}}}} \right)}}^{{0{{,}}61}} = {L0}~\text{{м}}.");

            return report.ToString();
        }

        /// <summary>
        /// Вычисляет величину плотности теплового потока в зависимости от расстояния
        /// </summary>
        /// <param name="X">Координата истинная</param>
        private double GetQAndParams(double X, double windVelocity, out double u, out double ro_vapor,
                                            out double cos, out double sin, out double a, out double b, out double A,
                                            out double B, out double C, out double D, out double E, out double F,
                                            out double Fv, out double Fh, out double Fq, out double Tau)
        {
            // The substance type decides both the density used for u* and which GetEf overload
            // supplies Ef.
            var substance = this.getObjectCast<CFlowingIncident>().getObjectCast<IObjectWithSubstance>().Substance;

            var factory = _model.getFirstObject<IFactory>();
            double fireDiameter = FireDiameter;

            ro_vapor = 0;
            // IVapor is tested first and uses vapor density at the boiling temperature. ISolid
            // uses air density at the factory temperature. Any other substance throws
            // NotImplementedException.
            if (substance is IVapor v)
            {
                ro_vapor = v.getRo_vapor(v.Tkip);
                // u* = w / (psi·g·d/ρ)^0.333, which is close to a cube root. In still air, u* is
                // 0, so the still-air branches apply below.
                u = windVelocity > 0 ? windVelocity / Math.Pow(substance.psi * 9.81 * fireDiameter / (ro_vapor), 0.333) : 0;
            }
            else if (substance is ISolid)
                u = windVelocity > 0 ? windVelocity / Math.Pow(substance.psi * 9.81 * fireDiameter / (CAir.Ro(factory.T)), 0.333) : 0;
            else throw new NotImplementedException();

            // Side effect: this stores the flame length for the velocity. CalculateThis and the
            // report later read it from FireLength.
            FireLength[windVelocity] = GetFireLength(u, windVelocity, fireDiameter, substance.psi, factory.Ro);
            // For u* < 1 the flame is upright (cos 1, sin 0). For example, u* = 4 gives cos 0.5
            // and sin ≈ 0.866.
            cos = u < 1 ? 1 : Math.Pow(u, -0.5);
            sin = Math.Sqrt(1 - cos * cos);

            a = 2 * FireLength[windVelocity] / fireDiameter;
            // X is measured from the fire centre here, so b > 1 whenever the point is outside the
            // fire radius. At b = 1, D and F are 0 and the arctan terms divide by zero.
            b = 2 * X / fireDiameter;
            A = Math.Pow(a * a + (b + 1) * (b + 1) - 2 * a * (b + 1) * sin, 0.5);
            B = Math.Pow(a * a + (b - 1) * (b - 1) - 2 * a * (b - 1) * sin, 0.5);
            C = Math.Pow(1 + (b * b - 1) * cos * cos, 0.5);
            D = Math.Pow((b - 1) / (b + 1), 0.5);
            E = a * cos / (b - a * sin);
            F = Math.Pow(b * b - 1, 0.5);

            Fv = (1 / Math.PI) * (-E * Math.Atan(D) + E * ((a * a + (b + 1) * (b + 1) - 2 * b * (1 + a * sin)) / A / B) * Math.Atan(A * D / B) +
                cos / C * (Math.Atan((a * b - F * F * sin) / F / C) + Math.Atan(F * F * sin / F / C)));
            Fh = (1 / Math.PI) * (Math.Atan(1 / D) + sin / C * (Math.Atan((a * b - F * F * sin) / F / C) + Math.Atan(F * F * sin / F / C)) - (a * a +
                (b + 1) * (b + 1) - 2 * (b + 1 + a * b * sin)) / A / B * Math.Atan(A * D / B));

            // An unrecognised substance gives NaN for Ef, which makes the returned flux NaN.
            var Ef = substance is ILiquid ls ? ls.GetEf(fireDiameter, FireLength[windVelocity]) :
                     substance is IGas gs ? gs.GetEf(fireDiameter, EGasState.Liquified) :
                     substance is ISolid ss ? ss.GetEf() : double.NaN;

            Fq = Math.Sqrt(Fv * Fv + Fh * Fh);
            // Atmospheric transmission uses the distance from the fire edge, X − 0.5·d. For
            // example, 100 gives exp(−0.07) ≈ 0.932.
            Tau = Math.Exp(-0.0007 * (X - 0.5 * fireDiameter));

            return Ef * Fq * Tau;
        }

        /// <summary>
        /// Вычисляет судя по текущему свойству величину плотности теплового потока в зависимости от расстояния
        /// </summary>
        /// <param name="args">Параметры функции</param>
        public double GetQ(double r, params object[] args)
        {
            // args[0] must be a boxed double; unboxing any other type throws InvalidCastException.
            var windVelocity = (double)args[0];
            double fireDiameter = FireDiameter;
            // r is the distance from the spill edge, clamped to at least 0.1. Adding half the
            // diameter converts it to distance from the centre, which keeps b above 1.
            var distance = Math.Max(r, 0.1);
            var x = distance + 0.5 * fireDiameter;

            double u, ro_vapor, Fq, cos, sin, a, b, A, B, C, D, E, F, Fv, Fh, Tau;
            return GetQAndParams(x, windVelocity, out u, out ro_vapor, out cos, out sin, out a, out b, out A,
                                            out B, out C, out D, out E, out F, out Fv, out Fh, out Fq, out Tau);
        }

        /// <summary>
        /// Writes the full flux derivation into report and returns false when the point is inside
        /// the fire. Unlike GetQ, X is used directly as the distance from the fire centre.
        /// </summary>
        private bool CalcQForReport(double X, double windVelocity, StringBuilder report, out double Q, out string summary)
        {
            double fireRadius = FireDiameter;
            // A point within half the diameter of the centre is treated as inside the flame. The
            // method then returns +∞ and the summary "∞" without computing anything.
            if (X <= fireRadius / 2)
            {
                report.AddParagraph($@"Расстояние от геометрического центра пожара до облучаемого объекта {X}~м -- не превышает эффективный радиус пожара, т.е. облучаемый объект находится в зоне непосредственного воздействия пламени, тепловой поток не рассчитывается.");
                Q = double.PositiveInfinity;
                summary = "∞";

                return false;
            }

            double u, ro_vapor, Fq, cos, sin, a, b, A, B, C, D, E, F, Fv, Fh, Tau;
            Q = GetQAndParams(X, windVelocity, out u, out ro_vapor, out cos, out sin, out a, out b, out A,
                                            out B, out C, out D, out E, out F, out Fv, out Fh, out Fq, out Tau);
            var Q0 = Q.ToStringExToLatex("0.##");

            var substance = this.getObjectCast<IObjectWithSubstance>().Substance;
            var factory = _model.getFirstObject<IFactory>();

            // The summary string also goes into the parametric results table, labelled for still
            // air or for the wind velocity.
            if (windVelocity == 0)
            {
                report.AddParagraph($@"\textbf{{Расчет теплового потока при штиле.}}");
                summary = $"при~штиле:~{Q:0.##}~{telrara.Properties.Resources.mukVattPerM2}";
            }
            else
            {
                report.AddParagraph($@"\textbf{{Расчет теплового потока при ветре {windVelocity}~м/с.}}");
                summary = $"при~{windVelocity}~м/с:~{Q:0.##}~{telrara.Properties.Resources.mukVattPerM2}";
            }
            var fireDiameter0 = fireRadius.ToStringExToLatex("0.#");
            var U0 = u.ToStringExToLatex("0.##");
            var Roa0 = factory.Ro.ToStringExToLatex("0.##");

            report.AddParagraph($@"Параметр $u_*$:");
            // The report shows vapor density for IVapor substances and air density from the
            // factory for all others.
            if (substance is IVapor)
                report.AddEquation($@"u_* = \frac{{w_0}}{{\sqrt[3]{{\frac{{m' \cdot g \cdot d}}{{\rho_{{П}}}}}}}} = \frac{{{windVelocity}}}{{\sqrt[3]{{\frac{{{substance.Str(nameof(IBurnableSubstance.psi))} \cdot 9{{,}}81 \cdot {fireDiameter0}}}{{{ro_vapor:0.###}}}}}}} = {U0}.");
            else
                report.AddEquation($@"u_* = \frac{{w_0}}{{\sqrt[3]{{\frac{{m' \cdot g \cdot d}}{{\rho_a}}}}}} = \frac{{{windVelocity}}}{{\sqrt[3]{{\frac{{{substance.Str(nameof(IBurnableSubstance.psi))} \cdot 9{{,}}81 \cdot {fireDiameter0}}}{{{Roa0}}}}}}} = {U0}.");

            var cos0 = cos.ToStringExToLatex("0.###");
            var sin0 = sin.ToStringExToLatex("0.###");
            if (u >= 1)
            {
                report.AddParagraph($@"При $u_* \geqslant 1$ принимается:");
                report.AddEquation($@"\cos{{\theta}} = u^{{-0{{,}}5}}_* = {U0}^{{-0{{,}}5}} = {cos0}\text{{;}}");
                report.AddEquation($@"\sin{{\theta}} = \sqrt{{1 - \cos^2{{\theta}}}} = \sqrt{{1 - {cos0}^2}} = {sin0}.");
            }
            else
                report.AddParagraph($@"При $u_* < 1$ принимается: $\cos{{\theta}} = 1$; $\sin{{\theta}} = 0$.");

            //Величина определяется по формулам (П3.57, InRegulations)...(П3.58, InRegulations)			
            var FireLength0 = FireLength[windVelocity].ToStringExToLatex("0.#");
            // The flame-length text comes from the overridable GetFireLengthLog, so a subclass
            // changes the formula and its report together.
            report.Append(GetFireLengthLog(u, U0, fireDiameter0, substance.Str(nameof(IBurnableSubstance.psi)), Roa0, FireLength0));

            var X0 = X.ToStringExToLatex("0.#");
            report.AddParagraph($@"Расстояние от геометрического центра пожара до облучаемого объекта: ${X0}$~м.");

            var a0 = a.ToStringExToLatex("0.##");
            var b0 = b.ToStringExToLatex("0.##");
            var A0 = A.ToStringExToLatex("0.##");
            var B0 = B.ToStringExToLatex("0.##");
            var C0 = C.ToStringExToLatex("0.##");
            var D0 = D.ToStringExToLatex("0.##");
            var E0 = E.ToStringExToLatex("0.##");
            var F0 = F.ToStringExToLatex("0.##");

            report.AddParagraph($@"Расчетные величины:");
            report.AddEquation($@"a = \frac{{2L}}{{d}} = \frac{{2 \cdot {FireLength0}}}{{{fireDiameter0}}} = {a0}; \: b = \frac{{2X}}{{d}} = \frac{{2 \cdot {X0}}}{{{fireDiameter0}}} = {b0};");
            report.AddEquation($@"A = \sqrt{{a^2 + (b+1)^2 -2a(b+1) \cdot \sin\theta}} = ");
            report.AddEquation($@"= \sqrt{{{a0}^2 + ({b0}+1)^2 -2 \cdot {a0} \cdot({b0}+1) \cdot {sin0}}} = {A0};");
            report.AddEquation($@"B = \sqrt{{a^2 + (b-1)^2 -2a(b-1) \cdot \sin\theta}} = ");
            report.AddEquation($@"= \sqrt{{{a0}^2 + ({b0}-1)^2 -2 \cdot {a0} \cdot({b0}-1) \cdot {sin0}}} = {B0};");
            report.AddEquation($@"C = \sqrt{{1 + (b^2 - 1) \cdot \cos^2\theta}} = \sqrt{{1 + ({b0}^2 - 1) \cdot {cos0}^2}} = {C0};");
            report.AddEquation($@"D = \sqrt{{\frac{{b-1}}{{b+1}}}} = \sqrt{{\frac{{{b0} - 1}}{{{b0} + 1}}}} = {D0};");
            report.AddEquation($@"E = \frac{{a \cdot \cos\theta}}{{b - a \cdot \sin\theta}} = \frac{{{a0} \cdot {cos0}}}{{{b0} - {a0} \cdot {sin0}}} = {E0};");
            report.AddEquation($@"F = \sqrt{{b^2 - 1}} = \sqrt{{{b0}^2 - 1}} = {F0};");

            var Fv0 = Fv.ToStringExToLatex("0.###");
            report.AddParagraph($@"Фактор облученности для вертикальной площадки:");
            report.AppendLine($@"\begin{{multline*}}");
            report.AppendLine($@"F_V = \frac{{1}}{{\pi}} \cdot \left\{{ -E \cdot \arctan D + E \cdot \left[ \frac{{a^2 + (b+1)^2 - 2 \cdot b \cdot (1 + a \cdot \sin\theta)}}{{A \cdot B}} \right]\right. \times \\");
            report.AppendLine($@"\left. \times \arctan{{\left( \frac{{A \cdot D}}{{B}} \right)}} + \frac{{\cos\theta}}{{C}} \cdot \left[ \arctan{{\left( \frac{{a \cdot b - F^2 \cdot \sin\theta}}{{F \cdot C}} \right)}} + \arctan{{\left(\frac{{F^2 \cdot \sin\theta}}{{F \cdot C}}\right)}} \right] \right\}} = \\");
            report.AppendLine($@"= \frac{{1}}{{\pi}} \cdot \left\{{ -{E0} \cdot \arctan ({D0}) + {E0} \cdot \left[ \frac{{{a0}^2 + ({b0}+1)^2 - 2 \cdot {b0} \cdot (1 + {a0} \cdot {sin0})}}{{{A0} \cdot {B0}}} \right]\right. \times \\");
            report.AppendLine($@"\left. \times \arctan{{\left( \frac{{{A0} \cdot {D0}}}{{{B0}}} \right)}} + \frac{{{cos0}}}{{{C0}}} \cdot \left[ \arctan{{\left( \frac{{{a0} \cdot {b0} - {F0}^2 \cdot {sin0}}}{{{F0} \cdot {C0}}} \right)}} + \arctan{{\left(\frac{{{F0}^2 \cdot {sin0}}}{{{F0} \cdot {C0}}}\right)}} \right] \right\}} = \\");
            report.AppendLine($@"= {Fv0}.");
            report.AppendLine($@"\end{{multline*}}");

            var Fh0 = Fh.ToStringExToLatex("0.###");
            report.AddParagraph($@"Фактор облученности для горизонтальной площадки:");
            report.AppendLine($@"\begin{{multline*}}");
            report.AppendLine($@"F_H = \frac{{1}}{{\pi}} \cdot \left\{{ \arctan \left(\frac{{1}}{{D}}\right) + \frac{{\sin\theta}}{{C}} \cdot \left[ \arctan{{\left( \frac{{a \cdot b - F^2 \cdot \sin\theta}}{{F \cdot C}} \right)}} + \arctan{{\left(\frac{{F^2 \cdot \sin\theta}}{{F \cdot C}}\right)}} \right] - \right.\\");
            report.AppendLine($@"\left. - \left[ \frac{{a^2 + (b+1)^2 - 2 \cdot (b + 1 + a \cdot b \cdot \sin\theta)}}{{A \cdot B}} \right] \cdot \arctan{{\left( \frac{{A \cdot D}}{{B}} \right)}} \right\}} = \\");
            report.AppendLine($@"= \frac{{1}}{{\pi}} \cdot \left\{{ \arctan \left(\frac{{1}}{{{D0}}}\right) + \frac{{{sin0}}}{{{C0}}} \cdot \left[ \arctan{{\left( \frac{{{a0} \cdot {b0} - {F0}^2 \cdot {sin0}}}{{{F0} \cdot {C0}}} \right)}} + \arctan{{\left(\frac{{{F0}^2 \cdot {sin0}}}{{{F0} \cdot {C0}}}\right)}} \right] - \right.\\");
            report.AppendLine($@"\left. - \left[ \frac{{{a0}^2 + ({b0}+1)^2 - 2 \cdot ({b0} + 1 + {a0} \cdot {b0} \cdot {sin0})}}{{{A0} \cdot {B0}}} \right] \cdot \arctan{{\left( \frac{{{A0} \cdot {D0}}}{{{B0}}} \right)}} \right\}} = \\");
            report.AppendLine($@"= {Fh0}.");
            report.AppendLine($@"\end{{multline*}}");

            var Fv20 = (Fv * Fv).ToStringExToLatex("0.###");
            var Fh20 = (Fh * Fh).ToStringExToLatex("0.###");
            var Fq0 = Fq.ToStringExToLatex("0.###");
            report.AddParagraph($@"Угловой коэффициент облученности: $F_q = \sqrt{{F^2_V + F^2_H}} = \sqrt{{{Fv20} + {Fh20}}} = {Fq0}$.");

            var tau0 = Tau.ToStringExToLatex("0.###");
            report.AddParagraph($@"Коэффициент пропускания атмосферы:");
            report.AddEquation($@"\tau = \exp\left( -7 \cdot 10^{{-4}} \cdot \left( X - 0{{,}}5 \cdot d \right) \right) = \exp\left( -7 \cdot 10^{{-4}} \cdot \left( {X0} - 0{{,}}5 \cdot {fireDiameter0} \right) \right) = {tau0}.");

            // These GetEf overloads also write their own derivation of Ef into report.
            var Ef = substance is ILiquid ls ? ls.GetEf(fireRadius, FireLength[windVelocity], report) :
                     substance is IGas gs ? gs.GetEf(fireRadius, EGasState.Liquified, report) :
                     substance is ISolid ss ? ss.GetEf(report) : double.NaN;

            report.AddParagraph($@"Интенсивность теплового излучения: $q = E_f \cdot F_q \cdot \tau = {Ef:0.#} \cdot {Fq0} \cdot {tau0} = {Q0}~\text{{{telrara.Properties.Resources.mukVattPerM2}}}$.");

            return true;
        }

        protected override void GenerateReport()
        {
            var fire = this.getObjectCast<CFlowingIncident>();
            // Writes into the task's own LaTeX. Per-result text goes into separate builders below.
            _latex.AddParagraph($@"Площадь пожара: $F_{{П}} = {fire.StrF(nameof(CFlowingIncident.FlowingSquare))}$.");

            var FD = FireDiameter.ToStringExToLatex("0.#");
            _latex.AddParagraph($@"Эффективный диаметр площади пожара:");
            _latex.AddEquation($@"d = \sqrt{{\frac{{4 \cdot F_{{П}}}}{{\pi}}}} = \sqrt{{\frac{{4 \cdot {fire.Str(nameof(CFlowingIncident.FlowingSquare))}}}{{\pi}}}} = {FD}~\text{{м}}.");

            _latex.AddParagraph($@"Интенсивность теплового излучения от пожара в каждой точке территории объекта определена по формулам (П3.52)...(П3.62)~[3] в зависимости от расстояния от геометрического центра пожара до облучаемого объекта.");
            CFactory factory = _model.getFirstObject<CFactory>();
            if (factory.getDirectChildCast<IResultsManager>() is IResultsManager rm)
            {
                var resultParams = rm.getChildsCast<IParametricResult>();
                if (resultParams.Any())
                {
                    IDangerEvent de = this.getObjectCast<IDangerEvent>();
                    IObject sea = fire.getParent();
                    // Only results that list the fire's parent under ApparatesToGenerateReports
                    // get a section.
                    foreach (var rp in resultParams)
                        if (rp.ApparatesToGenerateReports.ContainsKey(sea.getId()))
                        {
                            StringBuilder sb = new StringBuilder();
                            var header = sea.Name.ToLatexValidString() + ". " + fire.Name.ToLatexValidString() + ". " + de.Name.ToLatexValidString();
                            using (new CLatexSubSubSection(sb, header))
                            {
                                // Still air is computed first. If the distance is inside the fire,
                                // the wind calculation is skipped and both values are stored as
                                // +∞.
                                if (CalcQForReport(rp.Distance, 0, sb, out double Q0, out var Q1Str))
                                {
                                    CalcQForReport(rp.Distance, factory.WindVelocity, sb, out double Qwind, out var Q2Str);

                                    // Add throws if this result already has an entry, so
                                    // GenerateReport runs once per Clear.
                                    TableContentForParametricResults.Add(rp, $"{Q1Str}; {Q2Str}");
                                    HeatFluxValuesForParametricResults.Add(rp, (Q0, Qwind));
                                }
                                else
                                {
                                    TableContentForParametricResults.Add(rp, Q1Str);
                                    HeatFluxValuesForParametricResults.Add(rp, (double.PositiveInfinity, double.PositiveInfinity));
                                }
                                rp.DangerEventsReports.TryAdd(de, sb);
                            }
                        }
                }
            }
        }

        public override Entity GetEntity()
        {
            // Returns null until SetSelectedEntity has built the map for the active wind state.
            if (FieldPointsByWind.TryGetValue(ActiveWindState, out var fieldPoints) && fieldPoints != null)
                return fieldPoints.GetEntity();
            else return null;
        }

        public override void UpdateEntities()
        {
            // Hides every map. A map reappears only through SetSelectedEntity(true).
            SetSelectedEntity(false);
        }

        public override void SetSelectedEntity(bool selected)
        {
            // All maps are hidden first, so at most one wind state's map is visible.
            foreach (var windFieldPoints in FieldPointsByWind)
                windFieldPoints.Value.Visible = false;

            // IsRiskVisible defaults to true when it is not configured. The active state's map is
            // built on first display.
            if (selected && ConfigBus.getParameter("IsRiskVisible", true))
            {
                if (!FieldPointsByWind.ContainsKey(ActiveWindState))
                    CreateFieldPoints(ActiveWindState);
                FieldPointsByWind[ActiveWindState].Visible = true;
            }
        }
        #endregion

        public override string ChartCaption => "Плотность теплового потока";
        public override string ScreenshotCaption => "Поле величин теплового потока";

        public override void AddSeries(NChartControl nChartControl)
        {
            // Without a parent, no series is added.
            if (_parent == null)
                return;

            NChart chart = nChartControl.Charts[0];
            // Holds 0 in still air and the factory wind velocity otherwise. This selects which
            // ChartPointsByWind curve is drawn and annotated.
            double noWindSpeed = ActiveWindState == EWindState.WINDLESSNESS ? 0 : _model.getFirstObject<IFactory>().WindVelocity;
            NLineSeries windlessSeries = (NLineSeries)chart.Series.Add(SeriesType.Line);
            windlessSeries.Name = Resources.SeriesNoWindName;
            windlessSeries.UseXValues = true;
            // The still-air curve is always drawn, as a dashed orange line.
            ChartPointsByWind[0].ForEach(p => windlessSeries.AddDataPoint(new NDataPoint(p.X, p.Y)));
            windlessSeries.DataLabelStyle.Visible = false;
            windlessSeries.BorderStyle.Color = System.Drawing.Color.Orange;
            windlessSeries.BorderStyle.Pattern = Nevron.GraphicsCore.LinePattern.Dash;
            windlessSeries.BorderStyle.Width = new Nevron.GraphicsCore.NLength(3, Nevron.GraphicsCore.NGraphicsUnit.Point);

            // The wind curve and the legend appear only when the active state is not calm.
            if (ActiveWindState != EWindState.WINDLESSNESS)
            {
                NLineSeries windSeries = (NLineSeries)chart.Series.Add(SeriesType.Line);
                windSeries.Name = Resources.SeriesByWindName;
                windSeries.UseXValues = true;
                ChartPointsByWind[noWindSpeed].ForEach(p => windSeries.AddDataPoint(new NDataPoint(p.X, p.Y)));
                windSeries.DataLabelStyle.Visible = false;
                windSeries.BorderStyle.Color = System.Drawing.Color.Red;
                windSeries.BorderStyle.Width = new Nevron.GraphicsCore.NLength(2, Nevron.GraphicsCore.NGraphicsUnit.Point);
            }

            nChartControl.Legends[0].Visible = ActiveWindState != EWindState.WINDLESSNESS;

            NLinearScaleConfigurator configurator1 = new NLinearScaleConfigurator();
            configurator1.Title.Text = Resources.DistanceFromBorderAxisTitle;
            chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator = configurator1;
            // Both axes show a fixed range from 0 to 100.
            chart.Axis(StandardAxis.PrimaryX).View = new NRangeAxisView(new Nevron.GraphicsCore.NRange1DD(0, 100), true, false);

            chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator.Title.Text = Resources.HeatFluxValuesAxisTitle;
            chart.Axis(StandardAxis.PrimaryY).View = new NRangeAxisView(new Nevron.GraphicsCore.NRange1DD(0, 100), true, false);

            // The paint callback marks points on the active curve at each configured legend
            // range's MaxLevel, falling back to the default fire ranges.
            nChartControl.Charts[0].PaintCallback = new ZennorenNevronPaintCallback(nChartControl, telrara.Properties.Resources.mukVattPerM2)
            {
                DrawingValues = Utils.GetValuesPointsOnSeries(ChartPointsByWind[noWindSpeed],
                ConfigBus.getParameter("FireLegendRanges", LegendDefaultSettings.FireLegendRanges).ConvertAll<double>(range => range.MaxLevel))
            };
        }

        public override object cloneSelf()
        {
            // The clone receives the same collection instances, not copies, so Clear or new
            // results on either object affect both.
            CLiquidFireCalcTask clone = base.cloneSelf() as CLiquidFireCalcTask;

            clone.FireLength = FireLength;
            clone.HeatFluxValuesByWind = HeatFluxValuesByWind;
            clone.FieldPointsByWind = FieldPointsByWind;
            clone.ChartPointsByWind = ChartPointsByWind;
            clone.OFPValuesInPointsByWind = OFPValuesInPointsByWind;
            clone.PointsForEntityByWind = PointsForEntityByWind;
            clone.CalcPointsByWindMatching = CalcPointsByWindMatching;

            return clone;
        }
    }
}
