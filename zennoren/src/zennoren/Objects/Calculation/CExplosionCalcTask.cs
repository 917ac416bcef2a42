/*
 * Computes the effects of a fuel-air cloud explosion: overpressure and compression-phase impulse
 * as functions of distance from the cloud centre, together with a LaTeX justification of each
 * step. CalculateIsolines derives the explosion class, the effective energy and the flame speed,
 * then fills DPValues and IValues with 16 distance/value pairs. PrepareCalculationPoints calls it
 * first and uses those distances to place mesh points. CalculateThis then interpolates the tables
 * at distances from each initiation point and calls GenerateReport, which puts GetP and GetI into
 * report-writing mode by setting _prReport. CreateFieldPoints and AddSeries turn the stored values
 * into the pressure field and the chart.
 */
using telrara.Buses;
using telrara.Data;
using telrara.Objects;
using telrara.Project;
using devDept.Geometry;
using devDept.Graphics;
using LaTeX;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using Nevron.GraphicsCore;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.Zones;
using zennoren.Calculation;
using zennoren.Objects.Incidents;
using zennoren.Objects.TreeEvents;
using zennoren.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Calculation
{
    /// <summary>
    /// Задача расчета последствий в результате взрыва облака ТВС
    /// </summary>
    [NotSerializingClass]
    class CExplosionCalcTask : CCalcTask, IExplosionCalcTask
    {
        // Масса горючего вещества, содержащегося в облаке, с концентрацией между НКПР и ВКПР
        private double _MT = 0;

        // Удельное энерговыделение облаков газовоздушной смеси, кДж/кг
        // Эффективный энергозапас горючей смеси, МДж
        private double _E = 0;                          

        // Класс взрыва (режима сгорания облака)
        private int _explosionClass;

        // Скорость звука
        private const double C0 = 340.0;

        // Величина коэффициента расширения газа при сгорании (углеводороды)
        private const double _sigma = 7.0;

        // Скорость распространения фронта пламени по горючей смеси
        private double _u = 0;

        // Количество расчетных расстояний
        private const int PointsCount = 16;

        // Отчет для текущего результата оценки
        private StringBuilder _prReport;

        /// <summary>
        /// Registers hidden properties bound by field name to _E, _MT and _u. The report formulas
        /// in CalculateIsolines, GetP and GetI read these values back through the names "E", "MT"
        /// and "u" with Str and StrF, so the names must stay in step with the fields.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            CDoubleProperty E = new CDoubleProperty("E", this, nameof(_E)) { MeasureUnit = telrara.Properties.Resources.muMJ, Format = "0.##", IsVisible = false };
            addProperty(E);

            CDoubleProperty MT = new CDoubleProperty("MT", this, nameof(_MT)) { MeasureUnit = telrara.Properties.Resources.muKg, Format = "0.###", IsVisible = false };
            addProperty(MT);

            CDoubleProperty u = new CDoubleProperty("u", this, nameof(_u)) { MeasureUnit = telrara.Properties.Resources.muMPerS, Format = "0.#", IsVisible = false };
            addProperty(u); 
        }


        /// <summary>
        /// Pairs of (distance, overpressure in Pa) filled by CalculateIsolines in order of growing
        /// distance. The table supplies both the distances used to place points and the source that
        /// OFPValuesInPoints is interpolated from.
        /// </summary>
        public (double, double)[] DPValues { get; protected set; } = new (double, double)[PointsCount];

        /// <summary>
        /// Impulse counterpart of DPValues: (distance, Pa·s) pairs at the same distances, drawn
        /// directly as the impulse series in AddSeries.
        /// </summary>
        public (double, double)[] IValues { get; protected set; } = new (double, double)[PointsCount];

        /// <summary>
        /// Множество пар "точка инициирования" - "значения импульса фазы сжатия на расстояниях от нее"
        /// </summary>
        public Dictionary<Point2D, List<double>> OFPValuesInPoints_I { get; private set; } = new Dictionary<Point2D, List<double>>();

        /// <summary>
        /// Значения избыточного давления и импульса фазы сжатия для каждого результата оценки
        /// </summary>
        public Dictionary<IParametricResult, (double, double)> CalcValuesForParametricResults { get; protected set; } = new Dictionary<IParametricResult, (double, double)>();

        /// <summary>
        /// Empties both dictionaries before the base clear. GenerateReport fills
        /// CalcValuesForParametricResults with Dictionary.Add, which throws if a result from an
        /// earlier run is still present.
        /// </summary>
        public override void Clear()
        {
            OFPValuesInPoints_I?.Clear();
            CalcValuesForParametricResults?.Clear();
            base.Clear();
        }


        #region Вычисление параметров

        /// <summary>
        /// Предварительный расчет
        /// </summary>
        public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            // вычисление параметров взрыва и значений давления и импульса на расчетных расстояниях
            CalculateIsolines();

            // если быстрый расчет - все расчетные точки зон
            if (ParameterBus.getParameter("CalculationFast", false))
            {
                // In fast mode every calculation point of every zone is merged into
                // PointsForEntity instead of building rings, so no new mesh points are added here.
                _model.getFirstObject<IFactory>().getDirectChildCast<IZonesManager>().GetAllChildsCast<IZone>()
                    .ForEach(z => PointsForEntity.UnionWith(z.CalcPoints));                        
            }
            // иначе точки на расчетных расстояниях
            else
            {
                // The distances come from DPValues, so CalculateIsolines above must already have
                // run. The farthest distance is reduced by 0.7, which puts the outer ring 0.7
                // inside the largest tabulated distance rather than on it.
                List<double> distances = DPValues.Select(item => item.Item1).ToList();
                distances[distances.Count - 1] -= 0.7;

                //чтобы точки внешней не "выходили "за минимальное значение
                CExplosionEvent explosionEvent = getObjectCast<CExplosionEvent>();

                // Point-type incidents get one circle around the event's initiation point per
                // distance. Linear incidents instead get an offset polygon around the vertices of
                // the incident polyline.
                if (!(explosionEvent.getObject<IIncident>() is ILinearIncident))
                {
                    // Each polygon point is added to the mesh, and the returned indices replace
                    // PointsForEntity. Because the indices are collected in a HashSet, repeated
                    // indices collapse to one entry.
                    PointsForEntity = new HashSet<int>(distances.SelectMany(dist => Utils.GetCirclePolygon(explosionEvent.InitPoint, dist).Points).Select(p => calcMesh.AddPoint(p)));
                }
                else
                {
                    // The same object is taken as IObjectWithSubstance and then viewed as a
                    // polyline to read its vertices for the offsets.
                    IPolylineObject incident = this.getObject<IObjectWithSubstance>() as IPolylineObject;
                    List<Point3D> vertices = incident.Vertices;
                    PointsForEntity = new HashSet<int>(distances.SelectMany(dist => Utils.GetOffsetPolygonPoints(vertices, false, dist)).Select(p => calcMesh.AddPoint(p)));
                }
            }
            // создание опасности взрыва
            Utils.CreateObject("CExplosionDanger", this);

            // Children prepare their own points only after this task's points are set and the
            // CExplosionDanger object has been created.
            await this.PrepareCalculationPointsOfChilds(this, calcMesh, cancellationToken);
        }


        /// <summary>
        /// Загальна функція, що викликається у Run
        /// Розрахунок результатів роботи об'єкту
        /// Для кожного розрахункового завдання є своя специфіка побудови результату
        /// В тому числі - обчислення і формування деталізованого розрахункового обґрутування (report - LaTeX) 
        /// </summary>
        protected override void CalculateThis()
        {
            // вычисляем избыточное давление взрыва (кПа) для графика на сглаженном наборе расстояний
            ChartPoints = this.CalcSmoothXValues(DPValues, 3)
                .ConvertAll(x => (x, GetP(x) * 0.001));

            // интерполируем давление и импульс на расстояниях от точек инициирования
            CExplosionEvent fEvent = getObjectCast<CExplosionEvent>();
            // Field values are interpolated from the 16-entry tables rather than computed with
            // fresh GetP and GetI calls. Each list keeps the position order of the event's
            // distance list for that initiation point. The chart points above call GetP at
            // smoothed distances and convert Pa to kPa with the factor 0.001.
            OFPValuesInPoints = fEvent.DistancesFromInitPoint.ToDictionary(initpoint => initpoint.Key, initpoint => initpoint.Value.ConvertAll(distance => Utils.Interpolate(DPValues, distance)));
            OFPValuesInPoints_I = fEvent.DistancesFromInitPoint.ToDictionary(initpoint => initpoint.Key, initpoint => initpoint.Value.ConvertAll(distance => Utils.Interpolate(IValues, distance)));

            // Runs last because report building calls GetP and GetI, which depend on _E, _u and
            // _explosionClass set during CalculateIsolines.
            GenerateReport();
        }


        /// <summary>
        /// Raises each of this task's mesh points to a height equal to its overpressure, so the
        /// field surface can be drawn from Point3D values.
        /// </summary>
        public override void CreateFieldPoints()
        {
            var calcMeshPoints = _model.getFirstObject<CFactory>().CalcMesh.Points;
            IEnumerable<Point3D> points = PointsForEntity.Select(i =>
            {
                var p = calcMeshPoints[i];
                // Takes the highest pressure over all initiation points, so the field shows the
                // worst case. Each initiation point's list is indexed by the mesh point index i.
                var level = OFPValuesInPoints.Max(item => item.Value[i]);
                return new Point3D(p.X, p.Y, level);
            });

            // The legend divides values by 1000 to show kPa and reads its ranges and smoothing
            // from the explosion legend settings keys. It starts hidden.
            var legend = new ZennoRenLegend
            {
                Title = Resources.DPSeriesTitle,
                Subtitle = telrara.Properties.Resources.mukPa,
                ValueConverter = v => v / 1000,
                LegendRanges_key = nameof(LegendDefaultSettings.ExplosionLegendRanges),
                LevelToStringConverter = level => $"{level:0.#}",
                IsSmooth_key = nameof(LegendDefaultSettings.IsExplosionLegendSmooth),
                Visible = false
            };
            FieldPoints.AddRange(points);
            FieldPoints.Legend = legend;
            // The legend is attached before UpdateEntities so the rebuilt entities can use it.
            FieldPoints.UpdateEntities();
        }


        /// <summary>
        /// Вычисление параметров взрыва облака и значений давления и импульса на расчетных расстояниях
        /// </summary>
        protected override void CalculateIsolines()
        {
            // Only vapour substances are handled; any other substance stops the calculation with
            // NotSupportedException.
            CFlowingIncident incident = this.getObjectCast<CFlowingIncident>();
            IVapor substance = incident.getObjectCast<IObjectWithSubstance>().Substance as IVapor;
            if (substance == null)
            {
                throw new NotSupportedException();
            }

            var industrialZone = incident.IndustrialZone;
            // The class is the sensitivity class plus the clutter class value minus 2, with a
            // floor of 1. For example, sensitivity 2 and clutter 3 give class 3, while sensitivity
            // 1 and clutter 1 give 0, which is raised to 1.
            _explosionClass = Math.Max(1, substance.SensitivityClass + (int)industrialZone.ClutterClass - 2);

            _latex.AddParagraph($"{substance.SubstanceName.ToLatexValidString()} по степени своей чувствительности к возбуждению взрывных процессов относится к классу {substance.SensitivityClass} ([{3}], табл.~П3.1).");
            _latex.AddParagraph("Класс загроможденности пространства -- " + industrialZone.ClutterClass.ToLocalizedString() + ".");
            _latex.AddParagraph($"Ожидаемый режим сгорания облака -- {_explosionClass}."); 

            // Удельное энерговыделение
            _E = 44 * substance.CorrectBeta;
            // _E first holds the specific energy 44·β and is overwritten below with the cloud
            // total, so StrF("E") prints different values in successive report lines. With β = 1
            // the specific value is 44.
            _latex.AddParagraph("Удельное энерговыделение:");
            _latex.AddEquation("E_{УД} = E_{УД0} \\cdot \\beta = 44 \\cdot " + substance.Str(nameof(IVapor.CorrectBeta)) + " = " + this.StrF("E") + ".");

            // Масса горючего вещества, содержащегося в облаке, с концентрацией между НКПР и ВКПР
            _MT = incident.m_vapor * 0.1;
            _latex.AddParagraph("Масса горючего вещества, содержащегося в облаке, с концентрацией между нижним и верхним концентрационными пределами распространения пламени:");
            // Only a tenth of the vapour mass is counted as lying between the flammability limits;
            // m_vapor = 1000 gives M_T = 100.
            _latex.AddEquation("M_{Т} = m_{п} \\cdot Z = " + incident.Str(nameof(incident.m_vapor)) + " \\cdot 0{,}1 = " + this.StrF("MT") + ".");

            _latex.AddParagraph("Эффективный энергозапас горючей смеси:");
            // The formula text is built before _E changes, so the equation shows the specific
            // energy on the left and the product on the right.
            string formula = "E = M_{Т} \\cdot E_{УД} = " + this.Str("MT") + " \\cdot " + this.Str("E");
            // Continuing the example, 100 · 44 = 4400, which becomes 8800 after the ground-level
            // doubling below.
            _E = _MT * _E;
            _latex.AddEquation(formula + " = " + this.StrF("E") + ".");

            _latex.AddParagraph("При расчете параметров сгорания облака, расположенного на поверхности земли, величина эффективного энергозапаса удваивается:");
            // The same ordering applies here: the old value is captured in the text before _E is
            // doubled.
            formula = "E = " + this.Str("E") + " \\cdot 2";
            _E *= 2;
            _latex.AddEquation(formula + " = " + this.StrF("E") + ".");

            // Скорость распространения фронта пламени по горючей смеси
            switch (_explosionClass)
            {
                // Classes 2 to 5 use the coefficient 43 and class 6 uses 26, each multiplied by
                // m_vapor to the power 1/6. For m_vapor = 1000 this gives about 136 or 82. Any
                // other class, including class 1, leaves u as NaN, which GetP and GetI never read
                // because class 1 takes their class-1 branch.
                case 2:
                case 3:
                case 4:
                case 5:
                    _u = 43 * Math.Pow(incident.m_vapor, 1.0 / 6.0);
                    _latex.AddParagraph("Видимая скорость фронта пламени:");
                    _latex.AddEquation("u = 43 \\cdot M^{1/6} = 43 \\cdot {" + incident.Str(nameof(incident.m_vapor)) + "}^{1/6} = " + this.StrF("u") + ".");
                    break;
                case 6:
                    {
                        _u = 26 * Math.Pow(incident.m_vapor, 1.0 / 6.0);
                        _latex.AddParagraph("Видимая скорость фронта пламени:");
                        _latex.AddEquation("u = 26 \\cdot M^{1/6} = 26 \\cdot {" + incident.Str(nameof(incident.m_vapor)) + "}^{1/6} = " + this.StrF("u") + ".");
                        break;
                    }
                default:
                    _u = Double.NaN;
                    break;
            }

            // для классов 5 и 6 скорость не должна быть больше, чем для класса 4
            // для 2,3,4 должны выполняться заданные интервалы для скоростей для классов
            int umin = 0;
            // Lower bounds of 500, 300 and 200 for classes 2, 3 and 4 replace a smaller computed
            // speed. For example, 136 becomes 300 for class 3. Classes 5 and 6 keep umin at 0, and
            // a NaN speed fails both comparisons below and stays NaN.
            switch (_explosionClass)
            {
                case 2:
                    umin = 500;
                    break;
                case 3:
                    umin = 300;
                    break;
                case 4:
                    umin = 200;
                    break;
            }
            if (_u < umin)
            {
                _u = umin;
                _latex.AddParagraph("Скорость фронта пламени принимается максимальной для данного режима сгорания облака: $u = " + this.StrF("u") + "$.");
            }
            // Caps classes 5 and 6 at 150. With m_vapor = 10^6, class 5 gives 43 · 10 = 430, which
            // is cut to 150.
            if (_explosionClass >= 5 && _u > 150)
            {
                _u = 150;
                _latex.AddParagraph("Скорость фронта пламени для классов 5 или 6 не должна превышать значения нижней границы диапазона скорости фронта пламени класса~4, поэтому принимается равной $u = 150$~м/с.");
            }

            // бинарный поиск для 50
            double rmax = 4950.0;
            // rmin fixes the outermost tabulated distance as 1 + rmin. If the pressure at distance
            // 1 is already below 4950, rmin is 3. Otherwise Utils.Dichotomy refines rmin against
            // GetP starting from 1. If that search reports failure, a second search with other
            // arguments runs, and its failure aborts the calculation with ArgumentException.
            double rmin;
            if (GetP(1.0) < rmax)
            {                
                rmin = 3;
            }
            else
            {
                rmin = 1.0;
                if (!Utils.Dichotomy(GetP, rmax, 50, ref rmin, 50))
                {
                    rmax = 4500;
                    rmin = 5000;
                    if (!Utils.Dichotomy(GetP, rmax, 500, ref rmin, 500))
                    {
                        throw new ArgumentException("Calc minDPDistance exception");
                    }
                }
            } 

            _latex.AddParagraph("Избыточное давление взрыва и импульс фазы сжатия в каждой точке территории объекта определены по формулам (П3.39)...(П3.46)~[3] в зависимости от расстояния от центра облака.");
            // Distances grow geometrically as d = 1 + 1.4^(i−15)·rmin, so the last entry is 1 +
            // rmin and each earlier offset is 1.4 times smaller. With rmin = 3 the entries run
            // from about 1.02 to 4. _prReport is null here, because only GenerateReport sets it,
            // so these calls write no report text.
            for (var i = 0; i < PointsCount; ++i)
            {
                var d = 1.0 + Math.Pow(1.4, i - PointsCount + 1) * rmin;
                DPValues[i] = (d, GetP(d));
                IValues[i] = (d, GetI(d));
            }
        }


        /// <summary>
        /// Вычисление давления при взрыве облака
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public double GetP(double r, params object[] a)
        {
            // A non-positive distance is replaced by 0.1 before scaling.
            if (r <= 0)
            {
                r = 0.1;
            }
            string r_ = r.ToStringExToLatex("0.#");
            // rx divides r by the cube root of E·10^6/101300. For E = 100 that root is about 9.96,
            // so r = 50 gives rx ≈ 5.02.
            var rx = r / Math.Pow(_E * 1e6 / 101300, 1.0 / 3.0);
            string rx_ = rx.ToStringExToLatex("0.###");

            _prReport?.AddParagraph("Безразмерное расстояние:");
            _prReport?.AddEquation("R_x = \\frac{R}{(E/P_0)^{1/3}} = \\frac{" + r_ + "}{(" + this.Str("E") + " \\cdot 10^6/101300)^{1/3}} = " + rx_ + ".");

            double res;
            string res_;
            if (_explosionClass > 1)
            {
                _prReport?.AddParagraph($"Безразмерное давление $P_{{x1}}$ для класса~{_explosionClass} режима сгорания облака.");
                // For classes above 1, rx is floored at 0.34. P_x1 grows with the square of the
                // flame speed, and the result is the smaller of P_x1 and the class-1 curve P_x2.
                // For example, u = 200 and rx = 5.02 give (200/340)²·6/7·(0.83/5.02 − 0.14/5.02²)
                // ≈ 0.346·0.857·0.160 ≈ 0.047.
                if (rx < 0.34)
                {
                    rx = 0.34;
                    rx_ = "0{{,}}34";
                    _prReport?.AddParagraph("Так как $R_x < 0{,}34$, $R_x$ принимается равным 0{,}34.");
                }
                var px1 = _u * _u / C0 / C0 * (_sigma - 1) / _sigma * (0.83 / rx - 0.14 / rx / rx);
                var px1_ = px1.ToStringExToLatex("0.###");
                _prReport?.AddEquation("P_{x1} = \\left( \\frac{u^2}{C^2_0} \\right) \\cdot \\left( \\frac{\\sigma-1}{\\sigma} \\right) \\cdot \\left( \\frac{0{,}83}{R_x} - \\frac{0{,}14}{R^2_x} \\right) = \\left( \\frac{" + this.Str("u") + "^2}{340^2} \\right) \\cdot \\left( \\frac{7-1}{7} \\right) \\cdot \\left( \\frac{0{,}83}{" + rx_ + "} - \\frac{0{,}14}{{" + rx_ + "}^2} \\right) = " + px1_ + ".");

                double px2;
                string px2_;
                CalcDimensionlessPressure("P_{x2}", out px2, out px2_, rx, rx_);
                // On a tie, P_x2 is taken.
                if (px1 < px2)
                {
                    res = px1;
                    res_ = px1_;
                }
                else
                {
                    res = px2;
                    res_ = px2_;
                }
                _prReport?.AddEquation("P_x = \\min (P_{x1},\\ P_{x2}) = \\min (" + px1_ + ",\\ " + px2_ + ") = " + res_ + ".");
            }
            else
            {
                CalcDimensionlessPressure("P_x", out res, out res_, rx, rx_);
            }

            // The dimensionless pressure times 101300 Pa gives the overpressure in Pa; 0.047
            // becomes about 4800 Pa.
            double dp = res * 101300; // избыточное давление взрыва
            string dp_ = dp.ToStringExToLatex("e3");
            _prReport?.AddEquation("\\Delta P = P_x \\cdot P_0 = " + res_ + " \\cdot 101300 = " + dp_ + "~\\text{Па}.");

            return dp;
        }


        /// <summary>
        /// Вычисление импульса фазы сжатия
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public double GetI(double r, params object[] a)
        {
            // Uses the same scaling as GetP. A non-positive r is not replaced here, but class 1
            // treats any rx ≤ 0.2 as 0.53 and higher classes floor rx at 0.34, so the logarithm
            // only sees positive values.
            var rx = r / Math.Pow(_E * 1e6 / 101300, 1.0 / 3.0);
            string rx_ = rx.ToStringExToLatex("0.##");

            double res;
            string res_;
            if (_explosionClass > 1)
            {
                _prReport?.AddParagraph($"Безразмерный импульс $I_{{x1}}$ для класса~{_explosionClass} режима сгорания облака.");
                if (rx < 0.34)
                {
                    rx = 0.34;
                    rx_ = "0{{,}}34";
                }

                // W = u/C0·(σ−1)/σ. For u = 200, W ≈ 0.504 and W(1−0.4W) ≈ 0.403. I_x1 is then
                // compared with the class-1 curve and the smaller value wins, as in GetP. The
                // report prints the definition of W after the I_x1 lines.
                double w = _u / C0 * (_sigma - 1) / _sigma;
                string w_ = w.ToStringExToLatex("0.###");
                var ix1 = w * (1 - 0.4 * w) * (0.06 / rx + 0.01 / rx / rx - 0.0025 / rx / rx / rx);
                string ix1_ = ix1.ToStringExToLatex("0.###");
                if (_prReport != null)
                {
                    _prReport?.AddEquation("I_{x1} = W \\cdot (1 - 0{,}4 \\cdot W) \\cdot \\left(\\frac{0{,}06}{R_x} + \\frac{0{,}01}{R^2_x} - \\frac{0{,}0025}{R^3_x}\\right) =");
                    _prReport?.AddEquation("= " + w_ + " \\cdot (1 - 0{,}4 \\cdot " + w_ + ") \\cdot \\left(\\frac{0{,}06}{" + rx_ + "} + \\frac{0{,}01}{{" + rx_ + "}^2} - \\frac{0{,}0025}{{" + rx_ + "}^3}\\right) = " + ix1_ + ";");
                    _prReport?.AddEquation("W = \\frac{u}{C_0} \\cdot \\frac{\\sigma - 1}{\\sigma} = \\frac{" + this.Str("u") + "}{340} \\cdot \\frac{7 - 1}{7} = " + w_ + ".");
                }

                double ix2;
                string ix2_;
                CalcDimensionlessImpulse("I_{x2}", out ix2, out ix2_, rx, rx_);

                if (ix1 < ix2)
                {
                    res = ix1;
                    res_ = ix1_;
                }
                else
                {
                    res = ix2;
                    res_ = ix2_;
                }
                _prReport?.AddEquation("I_x = \\min (I_{x1},\\ I_{x2}) = \\min (" + ix1_ + ",\\ " + ix2_ + ") = " + res_ + ".");
            }
            else
            {
                CalcDimensionlessImpulse("I_x", out res, out res_, rx, rx_);
            }

            // Converts back to a dimensional impulse: I_x · 101300^(2/3) · (E·10^6)^(1/3) / 340,
            // using the same energy scaling as rx.
            var iplus = (res * Math.Pow(101300, 2.0 / 3.0) * Math.Pow(_E * 1e6, 1.0 / 3.0)) / C0; // импульс фазы сжатия            
            if (_prReport != null)
            {
                string iplus_ = iplus.ToStringExToLatex("0.#");
                _prReport?.AddParagraph("Импульс фазы сжатия:");
                _prReport?.AddEquation(@"I^+ = \frac{I_x \cdot P^{2/3}_0 \cdot E^{1/3}}{C_0}
                    = \frac{" + res_ + @" \cdot 101300^{2/3} \cdot {(" + this.Str("E") + @" \cdot 10^6)}^{1/3}}{340} = " + iplus_ + "~\\text{Па·с}.");
            }
            return iplus;
        }

        #endregion


        #region Внешний вид и представление данных расчета

        protected override void GenerateReport()
        {
            // Builds a report only for parametric results whose ApparatesToGenerateReports
            // contains the id of the incident's parent. If there is no results manager or the
            // result list is empty, nothing is added.
            IResultsManager resultsManager = _model.getFirstObject<CFactory>().getDirectChildCast<IResultsManager>();
            // это новый обсчет превышения объекта с конкретным результатом
            if (resultsManager != null)
            {
                List<IParametricResult> parametricResults = resultsManager.getChildsCast<IParametricResult>();
                if (parametricResults.Any())
                {
                    IDangerEvent thisDangerEvent = getObjectCast<IDangerEvent>();
                    CFlowingIncident incident = thisDangerEvent.getObjectCast<CFlowingIncident>();
                    IObject incidentOwner = incident.getParent();

                    foreach (var parametricResult in parametricResults)
                    {
                        if (parametricResult.ApparatesToGenerateReports.ContainsKey(incidentOwner.getId()))
                        {
                            // A fresh builder for each result turns on report output in GetP and
                            // GetI.
                            _prReport = new StringBuilder();

                            string header =
                                incidentOwner.Name.ToLatexValidString() + ". " +
                                incident.Name.ToLatexValidString() + ". " +
                                thisDangerEvent.Name.ToLatexValidString();

                            // Everything GetP and GetI write inside this block goes under a
                            // sub-subsection titled with the owner, incident and event names.
                            using (new CLatexSubSubSection(_prReport, header))
                            {
                                double dp = GetP(parametricResult.Distance);
                                double ip = GetI(parametricResult.Distance);

                                // The table text shows pressure divided by 1000, in kPa, and
                                // impulse in Pa·s, each with at most one decimal.
                                TableContentForParametricResults.Add(parametricResult, $"{dp / 1000:0.#}~кПа; {ip:0.#}~Па·с");
                                // Add throws if this result is already present; Clear empties the
                                // dictionary between runs.
                                CalcValuesForParametricResults.Add(parametricResult, (dp, ip));

                                // TryAdd keeps any report already stored for this event and does
                                // not replace it.
                                parametricResult.DangerEventsReports.TryAdd(thisDangerEvent, _prReport);
                            }
                            // Resetting to null keeps later GetP and GetI calls from writing into
                            // a finished report.
                            _prReport = null;
                        }
                    }
                }
            }
        }

        public override string ChartCaption => "Избыточное давление взрыва и импульс фазы сжатия";

        public override string ScreenshotCaption => "Поле величин избыточного давления взрыва";

        /// <summary>
        /// Draws two line series on the first chart. Pressure comes from ChartPoints in kPa on the
        /// primary Y axis in blue. Impulse comes from the raw IValues table on the secondary Y axis
        /// in green, so each axis colour matches its series. The paint callback receives the upper
        /// level of each configured explosion legend range so values can be drawn on the pressure
        /// curve.
        /// </summary>
        public override void AddSeries(NChartControl nChartControl)
        {
            var chart = nChartControl.Charts[0];
            nChartControl.Legends[0].Visible = true;

            //серия ИД
            var dpSeries = (NLineSeries)chart.Series.Add(SeriesType.Line);
            dpSeries.Name = Resources.DPSeriesTitle;

            dpSeries.UseXValues = true;
            ChartPoints.ForEach(p => dpSeries.AddDataPoint(new NDataPoint(p.Item1, p.Item2)));
            dpSeries.DataLabelStyle.Visible = false;
            dpSeries.BorderStyle.Color = System.Drawing.Color.Blue;
            dpSeries.BorderStyle.Width = new NLength(2, NGraphicsUnit.Point);

            //серия импульса
            var iSeries = (NLineSeries)chart.Series.Add(SeriesType.Line);
            iSeries.Name = Resources.ImpulseSeriesTitle;

            iSeries.UseXValues = true;
            foreach (var (x, y) in IValues)
            {
                iSeries.AddDataPoint(new NDataPoint(x, y));
            }
            iSeries.DataLabelStyle.Visible = false;
            iSeries.BorderStyle.Color = System.Drawing.Color.Green;
            iSeries.BorderStyle.Width = new NLength(2, NGraphicsUnit.Point);

            // Moving the impulse series to the secondary axis keeps its Pa·s values off the kPa
            // scale.
            iSeries.DisplayOnAxis(StandardAxis.PrimaryY, false);
            iSeries.DisplayOnAxis(StandardAxis.SecondaryY, true);

            var xAxisConfigurator = new NLinearScaleConfigurator();
            xAxisConfigurator.Title.Text = Resources.DistanceFromCloudCenterAxisTitle;
            chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator = xAxisConfigurator;
            // Both the X axis and the primary Y axis start with a 0 to 100 view.
            chart.Axis(StandardAxis.PrimaryX).View = new NRangeAxisView(new NRange1DD(0, 100), true, false);

            chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator.Title.Text = Resources.DPValuesAxisTitle;
            chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator.InnerMajorTickStyle.LineStyle.Color = System.Drawing.Color.Blue;
            chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator.OuterMajorTickStyle.LineStyle.Color = System.Drawing.Color.Blue;
            (chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator as NStandardScaleConfigurator).LabelStyle.TextStyle.FillStyle = new NColorFillStyle(System.Drawing.Color.Blue);
            chart.Axis(StandardAxis.PrimaryY).View = new NRangeAxisView(new NRange1DD(0, 100), true, false);

            chart.Axis(StandardAxis.SecondaryY).Visible = true;
            chart.Axis(StandardAxis.SecondaryY).ScaleConfigurator.Title.Text = Resources.ImpulseValuesAxisTitle;
            chart.Axis(StandardAxis.SecondaryY).ScaleConfigurator.InnerMajorTickStyle.LineStyle.Color = System.Drawing.Color.Green;
            chart.Axis(StandardAxis.SecondaryY).ScaleConfigurator.OuterMajorTickStyle.LineStyle.Color = System.Drawing.Color.Green;
            chart.Axis(StandardAxis.SecondaryY).ScaleConfigurator.MajorGridStyle.SetShowAtWall(ChartWallType.Back, false);
            (chart.Axis(StandardAxis.SecondaryY).ScaleConfigurator as NStandardScaleConfigurator).LabelStyle.TextStyle.FillStyle = new NColorFillStyle(System.Drawing.Color.Green);


            //отрисовка значений в точках
            nChartControl.Charts[0].PaintCallback = new ZennorenNevronPaintCallback(nChartControl, telrara.Properties.Resources.mukPa) { DrawingValues = Utils.GetValuesPointsOnSeries(ChartPoints, ConfigBus.getParameter(nameof(LegendDefaultSettings.ExplosionLegendRanges), LegendDefaultSettings.ExplosionLegendRanges).ConvertAll(range => range.MaxLevel)) };
        }

        #endregion


        #region Helper methods

        // Определение безразмерного давления при взрыве облака
        private void CalcDimensionlessPressure(string pxSymbol, out double res, out string res_, double rx, string rx_)
        {
            // The class-1 pressure curve is also used as the P_x2 cap for higher classes. Below rx
            // = 0.2472 the value is fixed at 18.6; otherwise it is the exponential of a cubic in
            // ln rx. At rx = 1 all log terms vanish and the result is e^−0.9278 ≈ 0.395.
            _prReport?.AddParagraph("Безразмерное давление $" + pxSymbol + "$ для класса~1 режима сгорания облака.");
            if (rx < 0.2472)
            {
                res = 18.6;
                res_ = "18{,}6";
                _prReport?.AddParagraph("При $R_x = " + rx_ + "$ величина $" + pxSymbol + "$ полагается равной 18,6.");
            }
            else
            {
                double lr = Math.Log(rx);
                res = Math.Exp(-0.9278 - 1.5415 * lr + 0.1953 * lr * lr - 0.4818 * lr * lr * lr);
                res_ = res.ToStringExToLatex("0.###");
                _prReport?.AddEquation(pxSymbol + " = \\exp{\\left( -0{,}9278 - 1{,}5415 \\cdot \\ln(R_x) + 0{,}1953 \\cdot (\\ln(R_x))^2 - 0{,}4818 \\cdot (\\ln(R_x))^3 \\right)} =");
                _prReport?.AddEquation("= \\exp{\\left( -0{,}9278 - 1{,}5415 \\cdot \\ln(" + rx_ + ") + 0{,}1953 \\cdot (\\ln(" + rx_ + "))^2 - 0{,}4818 \\cdot (\\ln(" + rx_ + "))^3 \\right)} = " + res_ + ".");
            }
        }


        // Вычисление безразмерного импульса при взрыве облака
        private void CalcDimensionlessImpulse(string ixSymbol, out double res, out string res_, double rx, string rx_)
        {
            // Three ranges apply: rx ≤ 0.2 gives 0.53, rx up to 0.8 uses a cubic in ln rx, and
            // larger rx uses a quadratic. At rx = 1 the result is e^−3.2656 ≈ 0.038.
            _prReport?.AddParagraph("Безразмерный импульс $" + ixSymbol + "$ для класса~1 режима сгорания облака.");
            if (rx <= 0.2)
            {
                res = 0.53;
                res_ = "0{,}53";
                _prReport?.AddParagraph("При $R_x = " + rx_ + "$ величина $" + ixSymbol + "$ полагается равной 0,53.");
            }
            else if (rx <= 0.8)
            {
                double lr = Math.Log(rx);
                res = Math.Exp(-3.3228 - 1.3689 * lr - 0.9057 * lr * lr - 0.4818 * lr * lr * lr);
                res_ = res.ToStringExToLatex("0.###");
                _prReport?.AddEquation(ixSymbol + " = \\exp{\\left( -3{,}3228 - 1{,}3689 \\cdot \\ln(R_x) - 0{,}9057 \\cdot (\\ln(R_x))^2 - 0{,}4818 \\cdot (\\ln(R_x))^3 \\right)} =");
                _prReport?.AddEquation("= \\exp{\\left( -3{,}3228 - 1{,}3689 \\cdot \\ln(" + rx_ + ") - 0{,}9057 \\cdot (\\ln(" + rx_ + "))^2 - 0{,}4818 \\cdot (\\ln(" + rx_ + "))^3 \\right)} = " + res_ + ".");
            }
            else
            {
                double lr = Math.Log(rx);
                res = Math.Exp(-3.2656 - 0.9641 * lr - 0.0108 * lr * lr);
                res_ = res.ToStringExToLatex("0.###");
                _prReport?.AddEquation(ixSymbol + " = \\exp{\\left( -3{,}2656 - 0{,}9641 \\cdot \\ln(R_x) - 0{,}0108 \\cdot (\\ln(R_x))^2 \\right)} =");
                _prReport?.AddEquation("= \\exp{\\left( -3{,}2656 - 0{,}9641 \\cdot \\ln(" + rx_ + ") - 0{,}0108 \\cdot (\\ln(" + rx_ + "))^2 \\right)} = " + res_ + ".");
            }
        }

        #endregion
    }
}
