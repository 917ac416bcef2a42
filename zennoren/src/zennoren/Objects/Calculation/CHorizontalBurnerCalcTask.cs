/*
 * Models the heat flux from a horizontal jet fire as a step profile: the burner flux up to the
 * flame length _Lf, 10 from _Lf to 1.5·_Lf, and zero beyond that. CalculateIsolines runs first
 * from PrepareCalculationPoints and sets _QInTheBurner and the HeatFluxValues table.
 * CalculateThis, CreateFieldPoints and GenerateReport then read that state. Prepared points go
 * into PointsForEntity; per-point fluxes are stored in OFPValuesInPoints, one list per incident
 * init point. GenerateReport writes a LaTeX paragraph for each parametric result that targets the
 * incident's apparate.
 */
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.TreeEvents;
using devDept.Geometry;
using zennoren.Properties;

using telrara.Buses;
using telrara.Objects;
using telrara.Project;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using zennoren.Objects.Incidents;
using LaTeX;
using static zennoren.Utils;

namespace zennoren.Objects.Calculation
{
    /// <summary>
    /// Horizontal-burner variant of the burner task; it replaces only the flux profile, the point
    /// selection and the report wording.
    /// </summary>
    [NotSerializingClass]
    class CHorizontalBurnerCalcTask : CBurnerCalcTask
    {
        /// <summary>
        /// Flux inside the flame length, taken from the substance's GetEf in CalculateIsolines; it
        /// stays zero until that method has run.
        /// </summary>
        double _QInTheBurner;

        public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            // Runs before point selection because the ranges below use _Lf, and CalculateThis
            // later needs _QInTheBurner.
            CalculateIsolines();
            if (ParameterBus.getParameter<bool>("CalculationFast"))
            {
                //Для быстрого расчёта считаем для всех контрольных точек.
                _model.getFirstObject<IFactory>()
                    .getDirectChildCast<BaseClasses.Zones.IZonesManager>()
                    .GetAllChildsCast<BaseClasses.Zones.IZone>()
                    .ForEach(z => PointsForEntity.UnionWith(z.CalcPoints));
            }
            else
            {
                //Для точного используем только точки на заданных расстояниях от места разгерметизации.
                var incident = getObjectCast<CIncident>();
                // Distances are sampled inside the flame and at 0.7 m on both sides of each step
                // boundary, _Lf and 1.5·_Lf, so both levels of each step get points; for _Lf = 20
                // the last four are 19.3, 20.7, 29.3 and 30.7.
                var Ranges = new double[] { 0.2 * _Lf, 0.4 * _Lf, 0.6 * _Lf, 0.8 * _Lf, 0.9 * _Lf, _Lf - 0.7, _Lf + 0.7, 1.5 * _Lf - 0.7, 1.5 * _Lf + 0.7 };
                if (incident is ILinearIncident)
                {
                    // Linear incidents take offset contours around the object's polyline vertices
                    // instead of circles, so distances are measured from the whole line.
                    var initLine = getObject<IObjectWithSubstance>() as IPolylineObject;
                    var offsetInitLinePoints = initLine.Vertices;
                    Ranges
                        .SelectMany(r => GetOffsetPolygonPoints(offsetInitLinePoints, false, r))
                        .ToList()
                        .ForEach(p => PointsForEntity.Add(calcMesh.AddPoint(p)));
                }
                else
                {
                    Ranges
                        .SelectMany(r => GetCirclePolygon(incident.InitPoint, r).Points)
                        .ToList()
                        .ForEach(p => PointsForEntity.Add(calcMesh.AddPoint(p)));
                }
            }

            // Creates the child danger object before the children prepare their own points on the
            // same mesh.
            CreateObject("CBurnerDanger", this);

            await this.PrepareCalculationPointsOfChilds(this, calcMesh, cancellationToken);
        }

        protected override void CalculateThis()
        {
            double extendedLf = 1.5 * _Lf;
            double qInExtendedZone = 10;
            // Stepped chart: the duplicated x values at _Lf and 1.5·_Lf make vertical drops
            // instead of sloped segments.
            this.ChartPoints = new List<(double, double)>
                {
                    (0, _QInTheBurner),
                    (this._Lf, _QInTheBurner),
                    (_Lf, qInExtendedZone),
                    (extendedLf, qInExtendedZone),
                    (extendedLf, 0)
                };
            var factory = _model.getFirstObject<CFactory>();
            var calcMeshPoints = factory.
                                 CalcMesh
                                 .Points2D;
            var incident = this.getObjectCast<CIncident>();

            var shields = factory.GetAllShields();

            var gd = incident.getObject<IObjectWithSubstance>();

            // Height of the leaking object, passed to each shield's IsProtectFromBurner; object
            // types not listed below get 1E6.
            double apparateHeight;
            if (gd is ITankFixedCover fct)
            {
                apparateHeight = fct.H;
            }
            else if (gd is ITankFloatCover ftc)
            {
                apparateHeight = ftc.H;
            }
            else if (gd is CTankSphericalGas tsg)
            {
                apparateHeight = tsg.D / 2;
            }
            else if (gd is ICistern cstr)
            {
                apparateHeight = cstr.D / 2;
            }
            else if (gd is IFlexibleConnection ||
                     gd is IFuelStationSection)
            {
                apparateHeight = 2;
            }
            else if (gd is IPumper)
            {
                apparateHeight = 1;
            }
            else if (gd is IPipeline pl)
            {
                apparateHeight = pl.d / 2;
            }
            else if (gd is IMagistral mgstr)
            {
                apparateHeight = mgstr.D / 2;
            }
            else
            {
                apparateHeight = 1E6;
            }

            foreach (var initPoint in incident.InitPoints)
            {
                var incidentDistances = incident.DistancesFromInitPoint[initPoint];
                // Zip pairs mesh points with distances by position and stops at the shorter
                // sequence, so both must list points in the same order.
                var fv = calcMeshPoints
                    .Zip(incidentDistances,
                        (cp, distance) =>
                        {
                            // The boundaries are inclusive: with _Lf = 20, a distance of 15 gives
                            // _QInTheBurner, 25 and exactly 30 give 10, and 31 gives 0.
                            if (distance > extendedLf)
                                return 0;

                            var fluxValue = distance <= _Lf ?
                                            _QInTheBurner :
                                            qInExtendedZone;

                            var path = new Segment2D(initPoint, cp);
                            // Any single shield that blocks the straight segment from the init
                            // point to the mesh point sets the flux to zero, whatever the
                            // distance.
                            if (shields.Any(sh => sh.IsProtectFromBurner(path, apparateHeight)))
                            {
                                return 0;
                            }

                            return fluxValue;
                        })
                    .ToList();

                // One list per init point, keyed by that point; a repeated init point would make
                // Add throw.
                OFPValuesInPoints.Add(initPoint, fv);
            }

            if (!ParameterBus.getParameter<bool>("CalculationFast"))
                //При точном расчёте добавляем точки экранов, находящиеся ближе безопасного расстояния
            {
                // The table's last entry is the zero-flux point at 1.5·_Lf set in
                // CalculateIsolines, so shield points within that reach of any init point are
                // added.
                var dangerouslessDistance = HeatFluxValues.Last().Item1;
                PointsForEntity.UnionWith(factory
                            .GetShieldsPointsForEntity()
                            .Where(i => incident.DistancesFromInitPoint.Any(d => d.Value[i] <= dangerouslessDistance)));
            }

            GenerateReport();
        }

        public override void CreateFieldPoints()
        {
            var fieldMeshPoints = _model.getFirstObject<CFactory>().CalcMesh.Points;
            var FieldPoint3Ds = PointsForEntity
                .Select(i =>
                {
                    var p = fieldMeshPoints[i];
                    // The field level is the largest flux over all init points at that mesh index,
                    // the envelope of every release position.
                    var level = OFPValuesInPoints.Max(item => item.Value[i]);
                    return new Point3D(p.X, p.Y, level);
                });

            // The legend starts hidden; its ranges and smoothing are read through the named
            // settings keys.
            ZennoRenLegend legend = new ZennoRenLegend
            {
                Title = Resources.HeatFlux,
                Subtitle = telrara.Properties.Resources.mukVattPerM2,
                LegendRanges_key = "FireLegendRanges",
                LevelToStringConverter = level => string.Format("{0:0.#}", level),
                IsSmooth_key = "IsFireLegendSmooth",
                Visible = false
            };

            FieldPoints.AddRange(FieldPoint3Ds);

            FieldPoints.Legend = legend;
            // Runs after the legend is assigned, so the entities are rebuilt with it.
            FieldPoints.UpdateEntities();
        }

        protected override void CalculateIsolines()
        {
            // The base call runs first, before _Df and _Lf are read below.
            base.CalculateIsolines();
            var incidentSubstance = getObjectCast<IObjectWithSubstance>()?.Substance;
            if (incidentSubstance is IGas gas)
            {
                // Gas needs a gas state from either a technological apparatus or a gas main; any
                // other owner throws.
                var gasState = getObjectCast<ITechApparateGas>()?.GasState
                               ?? getObjectCast<BaseClasses.Apparates.IMagistralGas>()?.GasState
                               ?? throw new NotImplementedException();

                // Gas and liquid branches call differently shaped GetEf overloads; the liquid one
                // also takes the flame length.
                _QInTheBurner = gas.GetEf(_Df, gasState, _latex);
            }
            else if (incidentSubstance is ILiquid liquid)
            {
                _QInTheBurner = liquid.GetEf(_Df, _Lf, _latex);
            }
            else
            {
                throw new NotImplementedException();
            }

            // Indices 0–10 place 11 points from 0 to _Lf at the burner flux; for _Lf = 20 they are
            // at 0, 2, …, 20.
            for (int i = 0; i <= 10; i++)
            {
                HeatFluxValues[i] = (_Lf * i / 10, _QInTheBurner);
            }

            // Indices 11–15 continue at 10 through 20, 24, 26 and 30 for _Lf = 20, then drop to
            // zero at 30; the shared distance at index 15 forms the final step.
            HeatFluxValues[11] = (_Lf, 10);
            HeatFluxValues[12] = (_Lf * 1.2, 10);
            HeatFluxValues[13] = (_Lf * 1.3, 10);
            HeatFluxValues[14] = (_Lf * 1.5, 10);
            HeatFluxValues[15] = (_Lf * 1.5, 0);

            _latex.AddParagraph($"Согласно прил.~3 [3], за пределами 30° сектора на расстояниях от $L_F$ до $1{{,}}5~L_F$ тепловое излучение от горизонтального факела принимается 10~кВт/м².");
        }

        protected override void GenerateReport()
        {
            var resultsManager = _model.getFirstObject<CFactory>()
                                 .getDirectChildCast<IResultsManager>();
            // No report is written when the factory has no results manager or it has no parametric
            // results.
            if (resultsManager is not null)
            {
                var results = resultsManager.getChildsCast<IParametricResult>();
                if (results.Any())
                {
                    var de = getObjectCast<IDangerEvent>();

                    var incident = de.getObjectCast<CIncident>();
                    // Results are matched by the id of the incident's parent, so only results that
                    // list this apparatus get a section.
                    var apparate = incident.getParent();
                    foreach (var result in results)
                    {
                        if (result.ApparatesToGenerateReports.ContainsKey(apparate.getId()))
                        {
                            // A fresh builder for each matching result; the field is cleared after
                            // use so no later call appends to a finished report.
                            _prReport = new StringBuilder();
                            // Section title joins the apparatus, incident and danger event names,
                            // each made LaTeX-safe.
                            string prSubSubSubSectionTitle = apparate.Name.ToLatexValidString() + ". "
                                                           + incident.Name.ToLatexValidString() + ". "
                                                           + de.Name.ToLatexValidString();

                            using (new CLatexSubSubSection(_prReport, prSubSubSubSectionTitle))
                            {
                                string res;
                                // The report value depends only on result.Distance; shields are
                                // not checked here, unlike the field values in CalculateThis.
                                // Inside _Lf, "∞" marks direct flame contact, where no flux is
                                // computed.
                                if (result.Distance <= _Lf)
                                {
                                    _prReport.AddParagraph(
                                        $"Расстояние от места разгерметизации ({result.Distance}~м) не превышает длину факела ({_Lf:0.#}~м), т.е. облучаемый объект находится в зоне непосредственного воздействия пламени, тепловой поток не рассчитывается.");

                                    res = "∞";
                                }
                                else if (result.Distance <= 1.5 * _Lf)
                                {
                                    _prReport.AddParagraph(
                                        $"Расстояние от места разгерметизации ({result.Distance}~м) находится в пределах от $L_f$ до $1{{,}}5~L_f$, тепловое излучение от горизонтального факела составляет 10~кВт/м².");
                                    res = "10~кВт/м²";
                                }
                                else
                                {
                                    _prReport.AddParagraph(
                                        $"Расстояние от места разгерметизации ({result.Distance}~м) превышает $1{{,}}5~L_f$, тепловое излучение от горизонтального факела принимается равным нулю.");
                                    res = "0";
                                }

                                TableContentForParametricResults.Add(result, res);
                                // TryAdd keeps any report already stored for this danger event on
                                // the result.
                                result.DangerEventsReports.TryAdd(de, _prReport);
                            }

                            _prReport = null;
                        }
                    }
                }
            }
        }
    }
}
