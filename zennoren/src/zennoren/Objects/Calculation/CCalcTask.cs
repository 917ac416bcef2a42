/*
 * Serves as the abstract base for a calculation node that keeps per-point results, chart points,
 * field display data and report text for one calculation. Calculate checks for cancellation, runs
 * the subclass's CalculateThis synchronously, and only then awaits the child calculations, so each
 * child runs after this node's own step. Clear deletes child objects and empties the cached
 * collections. SetSelectedEntity builds the field display lazily from PointsForEntity. Clones
 * share the result collections with the original rather than copying them.
 */
using telrara.Buses;
using telrara.Executors;
using telrara.Objects;
using telrara.Project;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.People;
using zennoren.Properties;
using Nevron.Chart.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using LaTeX;
using zennoren.BaseClasses.Zones;
using zennoren.BaseClasses.Results;

namespace zennoren.Objects.Calculation
{
            [NotSerializingClass]
    internal abstract class CCalcTask : CObject, ICalcTask
    {
                public CCalcTask()
        {
            IsNameIndexEnabled = false;
        }

        public string ImageName { get => "CalcTask.png"; }


        #region InitTools

        public override void initialize()
        {
            base.initialize();
            // The base initialize must run first so that the Name property exists before it is
            // hidden here.
            getProperty("Name").IsVisible = false;
        }

        #endregion


        #region Destroy

        public override void Destroy()
        {
            // Order matters: the display entity is cleared first, then the base teardown runs, and
            // only then does Clear release children and cached results.
            ClearEntity();
            base.Destroy();
            Clear();
        }

        #endregion

        #region Clear

        public virtual void Clear()
        {
            // ClearChilds is applied to this task first, and any children still counted afterwards
            // are removed by the delete query below.
            this.ClearChilds(this);

            if (getChildCount() > 0)
            {
                // DELETE_OBJECT is the query used here to delete the collected child objects.
                var query = new CQuery((int)telrara.Data.CQueryType.DELETE_OBJECT);
                // The query runs without a confirmation dialog or a cursor change, and with undo
                // locked.
                query.setParameter("IsShowQueryDialog", false);
                query.setParameter("IsChangeCursorAfterDeleting", false);
                query.setParameter("Objects", getChildsCast<IObject>());
                query.setParameter("IsLockUndo", true);
                MessageBus.sendQuery(query);
            }

            // FieldPoints is disposed, but the reference is kept, so later calls such as
            // SetSelectedEntity still go through this same object.
            FieldPoints?.Dispose();
            PointsForEntity?.Clear();
            OFPValuesInPoints?.Clear();
            ChartPoints?.Clear();
            _latex?.Clear();
            // This collection is cleared without a null check, so it must never be set to null
            // through the protected setter.
            TableContentForParametricResults.Clear();
        }

        public async Task Calculate(CancellationToken cancellationToken)
        {
            // Cancellation is checked only here, before this node's own step, because
            // CalculateThis receives no token.
            cancellationToken.ThrowIfCancellationRequested();

            CalculateThis();

            await this.CalculateChilds(this, cancellationToken);
        }
        public abstract Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken);

        protected abstract void CalculateThis();

        protected abstract void CalculateIsolines();

        protected abstract void GenerateReport();

        /// <summary>
        /// CFireSphereDanger reads entry.Value[i] as the value at calculation-mesh point i and
        /// averages across entries, so each list must cover every mesh point.
        /// </summary>
        public Dictionary<Point2D, List<double>> OFPValuesInPoints { get; protected set; } = new Dictionary<Point2D, List<double>>();

        public List<double> RiskValuesInPoints { get; }

        public HashSet<int> PointsForEntity { get; protected set; } = new HashSet<int>();

        protected StringBuilder _latex = new StringBuilder();

        public Dictionary<IParametricResult, string> TableContentForParametricResults { get; protected set; } = new Dictionary<IParametricResult, string>();

        /// <summary>
        /// It has no initial value and stays null until a subclass assigns it, which is why Clear
        /// uses a null check.
        /// </summary>
        public List<(double x, double y)> ChartPoints { get; protected set; }

        public CFieldPoints FieldPoints { get; protected set; } = new CFieldPoints();
        
        public void ClearEntity()
        {

        }

        public virtual void UpdateEntities()
        {

        }

        public virtual void SetSelectedEntity(bool selected)
        {
            // The field is shown only while the task is selected and the IsRiskVisible setting
            // (default true) allows it. It is built the first time it is shown, while still empty
            // and with points to draw.
            var showRisk = selected && ConfigBus.getParameter("IsRiskVisible", true);
            if (showRisk && FieldPoints.IsEmpty() && PointsForEntity.Any()) CreateFieldPoints();
            FieldPoints.Visible = showRisk;
        }

        public override string getDefaultName()
        {
            return "CCalcTask";
        }

        public override bool isCreatable()
        {
            return true;
        }

        public string LatexCode
        {
            get => _latex.ToString();
        }

        public abstract void AddSeries(NChartControl nChartControl);

        public abstract string ChartCaption { get; }

        public abstract string ScreenshotCaption { get; }

                        public virtual Entity GetEntity()
        {
            return FieldPoints?.GetEntity();
        }

        public void OnGeometryChange()
        { }

        #endregion

        public override object cloneSelf()
        {
            // The assignments below share the collections and the LaTeX builder instead of copying
            // them, so a Clear on either object empties both.
            var result = base.cloneSelf() as CCalcTask;
            result.OFPValuesInPoints = OFPValuesInPoints;
            result.PointsForEntity = PointsForEntity;
            result.FieldPoints = FieldPoints;
            result.ChartPoints = ChartPoints;
            result._latex = _latex;
            return result;
        }

        public abstract void CreateFieldPoints();
    }
}
