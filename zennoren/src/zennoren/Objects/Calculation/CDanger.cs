/*
 * Provides the abstract base for a danger result that turns a parent calculation's values into a
 * death probability at each calculation-mesh point and into an expected count of dead civilians.
 * Calculate checks for cancellation and awaits the subclass's CalculateThis, and runs no child
 * calculations. DangerValuesInPoints is indexed by mesh point. Both CalcCiviliansDeadCount and
 * field-point creation read it by index, so it must be filled before either runs. A read-only
 * CiviliansDeadCount property, registered in initialize, shows the count that subclasses refresh
 * through UpdateCiviliansDeadCount.
 */
using telrara.Buses;
using telrara.Objects;
using telrara.Project;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.People;
using zennoren.BaseClasses.Zones;
using zennoren.Properties;
using Nevron.Chart.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using LaTeX;
using zennoren.BaseClasses.Results;

namespace zennoren.Objects.Calculation
{
    [NotSerializingClass]
    internal abstract class CDanger : CObject, IDanger
    {
                /// <summary>
                /// This floor is used in place of zero on charts. CFireSphereDanger substitutes it
                /// when the probit is not positive, so the value stays plottable on a logarithmic
                /// axis.
                /// </summary>
                protected const double CHART_DANGER_MINIMUM = 1e-12;

                /// <summary>
                /// This is the size of the DangerValues table. Subclasses fill this many entries,
                /// so their source tables need at least 16.
                /// </summary>
                protected const int PointsCount = 16;

                public CDanger()
        {
            IsNameIndexEnabled = false;
        }

        public string ImageName { get => "Danger.png"; }


        #region InitTools

        public override void initialize()
        {
            base.initialize();
            getProperty("Name").IsVisible = false;
            // The property is bound to the protected _CiviliansDeadCount field through its name
            // string, and it is read-only because the value is computed, not entered.
            var civDeadHumCount = new CDoubleProperty("CiviliansDeadCount", this, "_CiviliansDeadCount");
            civDeadHumCount.DisplayName = Resources.CiviliansDeadCount;
            civDeadHumCount.Category = "10_Calc";
            civDeadHumCount.Format = "0.##";
            civDeadHumCount.MeasureUnit = telrara.Properties.Resources.muMan;
            civDeadHumCount.IsReadOnly = true;
            addProperty(civDeadHumCount);
        }
        #endregion

        #region Destroy

        public override void Destroy()
        {
            ClearEntity();
            base.Destroy();
            Clear();
        }
        #endregion

        public override string getDefaultName()
        {
            return Resources.DeathProbability;
        }

        public override bool isCreatable()
        {
            return true;
        }

        public string LatexCode
        {
            get => _latex.ToString();
        }

        /// <summary>
        /// Unlike CCalcTask.Clear, this removes no child objects. It only empties the cached
        /// results, and PointsForEntity and FieldPoints keep their references.
        /// </summary>
        public virtual void Clear()
        {
            PointsForEntity?.Clear();
            FieldPoints?.Dispose();
            DangerValuesInPoints?.Clear();
            ChartPoints?.Clear();
            _latex?.Clear();
            TableContentForParametricResults.Clear();
        }

        public async Task Calculate(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await CalculateThis();
        }
        public abstract Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken);

        public abstract double MaxDistanceBetweenLinearInitPoints { get; }


        protected abstract Task CalculateThis();

        protected abstract void CalculateIsolines();

        protected abstract void GenerateReport();

        protected StringBuilder _latex = new StringBuilder();

        public Dictionary<IParametricResult, string> TableContentForParametricResults { get; protected set; } = new Dictionary<IParametricResult, string>();

        public List<double> RiskValuesInPoints { get; }

        public List<double> DangerValuesInPoints { get; protected set; } = new List<double>();

        /// <summary>
        /// This fixed table holds PointsCount pairs. The second item holds whatever the subclass
        /// writes, which in CFireSphereDanger is a probability, not a heat flux.
        /// </summary>
        public (double Distance, double heatFlux) [] DangerValues { get; protected set; } = new (double Distance, double heatFlux)[PointsCount];

        public HashSet<int> PointsForEntity { get; protected set; } = new HashSet<int>();

        public CFieldPoints FieldPoints { get; protected set; } = new CFieldPoints();

        public List<(double x, double y)> ChartPoints { get; protected set; }

        /// <summary>
        /// The count is rebuilt from zero on every call, so the call can be repeated after results
        /// change. Only enabled Static-category groups and zone distributions with positive Qim
        /// count, and the filter chooses which linked zones apply.
        /// </summary>
        protected virtual void CalcCiviliansDeadCount(Func<IZone, bool> zoneDistributionFilter)
        {
            _CiviliansDeadCount = 0;
            foreach (var pg in
                _model.getFirstObject<IFactory>()
                .getDirectChildCast<IPeopleManager>()
                .getChildsCast<IPeopleGroup>()
                .Where(pg => pg.IsEnabled && pg.PeopleCategory == EPeopleCategory.Static))
            {
                foreach (var zd in pg.getChildsCast<IPeopleZoneDistribution>().Where(zd => zd.Qim > 0))
                {
                    if (zoneDistributionFilter(zd.LinkedZone))
                    {
                        // Each qualifying zone adds its mean probability times the part of the
                        // group that is there (its share Qim of the time), so a group spread over
                        // several zones is counted once in all. An empty CalcPoints makes Average
                        // throw.
                        var averageDanger = zd.LinkedZone.CalcPoints.Average(i => DangerValuesInPoints[i]);
                        // For example, 10 people with Qim 0.5 in a zone whose mean danger is 0.02
                        // add 10 × 0.5 × 0.02 = 0.1 to the count.
                        _CiviliansDeadCount += averageDanger * pg.PeopleCount * zd.Qim;
                    }
                }
            }
        }

        /// <summary>
        /// Subclasses implement this by calling CalcCiviliansDeadCount with their own zone filter.
        /// </summary>
        public abstract void UpdateCiviliansDeadCount();

        public virtual void ClearEntity()
        {

        }

        public virtual void UpdateEntities()
        {

        }

        public virtual void SetSelectedEntity(bool selected)
        {
            var showRisk = selected && ConfigBus.getParameter("IsRiskVisible", true);
            if (showRisk && FieldPoints.IsEmpty() && PointsForEntity.Any()) CreateFieldPoints();
            FieldPoints.Visible = showRisk;
        }

        public abstract void AddSeries(NChartControl nChartControl);

        public abstract string ChartCaption { get; }

        public abstract string ScreenshotCaption { get; }

                        public virtual Entity GetEntity()
        {
            return FieldPoints?.GetEntity();
        }

                protected double _CiviliansDeadCount;

                public virtual double CiviliansDeadCount
        {
            get => _CiviliansDeadCount;
        }

        public void OnGeometryChange()
        { }

        public override object cloneSelf()
        {
            // The result collections, the DangerValues array and the LaTeX builder are shared with
            // the clone, not copied, so changing them through either object affects both.
            var result = base.cloneSelf() as CDanger;
            result.DangerValuesInPoints = DangerValuesInPoints;
            result.PointsForEntity = PointsForEntity;
            result.FieldPoints = FieldPoints;
            result.ChartPoints = ChartPoints;
            result.DangerValues = DangerValues;
            result._latex = _latex;
            return result;
        }

        public abstract void CreateFieldPoints();
    }
}
