/*
 * Acts as the container of apparatus objects under a factory and drives their calculation.
 * Preparation and calculation take every enabled descendant apparatus and run each one on a task
 * scheduler. The scheduler is limited to the processor count, or to one task when
 * IsParallelTasksCalculation is false. After calculation the manager sums risk point by point
 * across apparatuses and unions the mesh indices they touched. Those results become a field-point
 * layer only when the manager is first selected, so Calculate must run before SetSelectedEntity
 * can show anything. Danger events of enabled apparatuses are grouped lazily in tree order, and
 * the grouping is rebuilt after Clear.
 */
using telrara.Common;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static telrara.Buses.ConfigBus;

namespace zennoren.Objects
{
    class CApparatesManager : CObject, IApparatesManager
    {
        /// <summary>
        /// Built on the first read of EnabledApparatesDangerEvents and replaced in Clear so that
        /// stale groups are dropped. The false argument makes the Lazy non-thread-safe.
        /// </summary>
        Lazy<CApparatesDangerEvents> _enabledApparatesDangerEvents;

        public CApparatesManager()
        {
            IsNameIndexEnabled = false;
            _enabledApparatesDangerEvents = new Lazy<CApparatesDangerEvents>(() => { return GetEnabledApparatesDangerEvents(); }, false);
        }
        public override string getDefaultName()
        {
            return Resources.ApparatesManager;
        }
        public override bool isCreatable()
        {
            return true;
        }

        public string ImageName { get => "ApparatesManager.png"; }

        /// <summary>
        /// A null input yields null; otherwise the result of getObject&lt;CFactory&gt;() on the
        /// candidate is returned.
        /// </summary>
        public override IObject castToParent(IObject obj)
        {
            if (obj == null)
                return null;

            CFactory f = obj.getObject<CFactory>();

            return f;
        }
        public override void initialize()
        {
            base.initialize();

            setCanBeDeletedByUser(false);

            getProperty("Name").IsVisible = false;
        }
        public override void Destroy()
        {
            ClearEntity();

            base.Destroy();
            Clear();
        }
        /// <summary>
        /// Resets the results in this order: risk values, the field-point layer, touched indices
        /// and the danger-event cache, and then removes the children.
        /// </summary>
        public void Clear()
        {
            RiskValuesInPoints?.Clear();
            FieldPoints.Dispose();
            PointsForEntity?.Clear();
            _enabledApparatesDangerEvents = new Lazy<CApparatesDangerEvents>(() => { return GetEnabledApparatesDangerEvents(); }, false);
            this.ClearChilds(this);
        }
        /// <summary>
        /// Enabled when at least half of the direct deactivatable children are enabled. With 3 of 5
        /// enabled, 3 &gt;= 2 gives true; with 2 of 5, 2 &gt;= 3 gives false; with no children, 0
        /// &gt;= 0 gives true.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                List<IDeactivatableObject> list = getChildsCast<IDeactivatableObject>();
                int enabledCount = list.Where(x => x.IsEnabled).Count();
                return enabledCount >= list.Count - enabledCount;
            }
            set
            {
                // Setting the value applies it to every direct child.
                getChildsCast<IDeactivatableObject>().ForEach(o => o.IsEnabled = value);
            }
        }
        public List<IObjectWithSubstance> GetApparatesByTechnologicalLines()
        {
            List<IObjectWithSubstance> res = new List<IObjectWithSubstance>();

            // Depth-first pre-order: each apparatus is added before its own sub-apparatuses.
            void addChildApparates(IObject root)
            {
                foreach (IObjectWithSubstance o in root.getChildsCast<IObjectWithSubstance>())
                {
                    res.Add(o);
                    addChildApparates(o);
                }
            }

            addChildApparates(this);

            return res;
        }
        /// <summary>
        /// Indices into the factory mesh points that received risk; Calculate fills them and
        /// CreateFieldPoints reads them.
        /// </summary>
        public HashSet<int> PointsForEntity { get; protected set; } = new HashSet<int>();
        public CFieldPoints FieldPoints { get; protected set; } = new CFieldPoints();
        public async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var apparates = GetAllChildsCast<IObjectWithSubstance>()
                .Where(app => app.IsEnabled);

            LimitedConcurrencyLevelTaskScheduler ltsp = new LimitedConcurrencyLevelTaskScheduler(getParameter<bool>("IsParallelTasksCalculation", true) ? Environment.ProcessorCount : 1);
            TaskFactory factory = new TaskFactory(ltsp);
            // StartNew with an async lambda yields Task<Task>. Unwrap makes WhenAll wait for each
            // inner preparation to finish rather than only start.
            await Task.WhenAll(apparates.Select(ch => factory.StartNew(async () => await ch.PrepareCalculationPoints(calcMesh, cancellationToken)).Unwrap()));
        }
        public CApparatesDangerEvents EnabledApparatesDangerEvents => _enabledApparatesDangerEvents.Value;

        /// <summary>
        /// Walks the children recursively and records each enabled apparatus whose incidents hold
        /// non-duplicate danger events.
        /// </summary>
        CApparatesDangerEvents GetEnabledApparatesDangerEvents()
        {
            ZennoRenObjectComparer treeEventComparer = new ZennoRenObjectComparer();
            void getApparatesDangerEvents(List<IObjectWithSubstance> apparates, CApparatesDangerEvents groupedEvents)
            {
                // Sorts the list from getChildsCast in place so that siblings are visited in
                // comparer order.
                apparates.Sort(treeEventComparer);

                foreach (IObjectWithSubstance ap in apparates)
                {
                    if (ap.IsEnabled)
                    {
                        List<IIncident> incidents = ap.getChildsCast<IIncident>();

                        List<(IIncident incident, List<IDangerEvent> dangerEvents)> incidentGroupedDangerEvents = new List<(IIncident incident, List<IDangerEvent> dangerEvents)>();
                        foreach (IIncident inc in incidents)
                        {
                            // Duplicate tree events are left out, and an incident left with none
                            // is skipped.
                            var dangerEvents = inc.GetAllChildsCast<IDangerEvent>().
                                Where(x => !(x is ITreeEventDuplicate)).ToList();

                            if (dangerEvents.Any())
                                incidentGroupedDangerEvents.Add((inc, dangerEvents));
                        }

                        if (incidentGroupedDangerEvents.Any())
                            groupedEvents.Add((ap, incidentGroupedDangerEvents));
                    }

                    // The descent happens outside the IsEnabled check, so sub-apparatuses of a
                    // disabled apparatus are still visited.
                    getApparatesDangerEvents(ap.getChildsCast<IObjectWithSubstance>(), groupedEvents);
                }
            }

            CApparatesDangerEvents res = new CApparatesDangerEvents();
            getApparatesDangerEvents(getChildsCast<IObjectWithSubstance>(), res);
            return res;
        }
        public async Task Calculate(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var childs = GetAllChildsCast<IObjectWithSubstance>()
                .Where(app => app.IsEnabled).ToList();

            LimitedConcurrencyLevelTaskScheduler ltsp = new LimitedConcurrencyLevelTaskScheduler(getParameter<bool>("IsParallelTasksCalculation", true) ? Environment.ProcessorCount : 1);
            TaskFactory factory = new TaskFactory(ltsp);
            // These static shared members are reset, to a fresh source and to the number of
            // apparatuses about to run, before any task starts.
            IObjectWithSubstanceExtentions.TaskCompletionSource = new TaskCompletionSource<bool>();
            IObjectWithSubstanceExtentions.ApparatesCountdown = childs.Count;
            await Task.WhenAll(childs.Select(ch => factory.StartNew(async () => await ch.Calculate(cancellationToken)).Unwrap()));

            cancellationToken.ThrowIfCancellationRequested();

            // A deferred query, re-evaluated on each use below.
            var apparates = childs.Where(ch => ch.RiskValuesInPoints != null && ch.RiskValuesInPoints.Any());
            if (apparates.Any())
            {
                // Point-wise sum: the length comes from the first apparatus with results, and
                // every other list needs at least that many entries. For example, [1e-6, 0] and
                // [2e-6, 3e-7] give [3e-6, 3e-7]. If no apparatus has results, the previous
                // RiskValuesInPoints is kept.
                RiskValuesInPoints =
                    Enumerable.Range(0, apparates.First().RiskValuesInPoints.Count).Select(i =>
                        apparates.Sum(apparate => apparate.RiskValuesInPoints[i])).ToList();
            }

            // The set is replaced rather than cleared, then filled with the union of indices from
            // apparatuses that have results.
            PointsForEntity = new HashSet<int>();
            foreach (var apparate in apparates)
                PointsForEntity.UnionWith(apparate.PointsForEntity);
        }
        /// <summary>
        /// Uses the mesh of the first CFactory in the model. RiskValuesInPoints must be indexed
        /// like its Points, since each touched index supplies both a position and a summed risk.
        /// </summary>
        void CreateFieldPoints()
        {
            List<System.Drawing.Point> pts = _model.getFirstObject<CFactory>().CalcMesh.Points;
            foreach (int index in PointsForEntity)
            {
                System.Drawing.Point pt = pts[index];
                double val = RiskValuesInPoints[index];

                FieldPoints.Add(pt.X, pt.Y, val);
            }
            FieldPoints.Legend = new ZennoRenLegend()
            {
                Title = Resources.PotentialRisk,
                Subtitle = telrara.Properties.Resources.muPerYear,
                ValueConverter = v => Math.Log10(v),
                LegendRanges_key = "PotentialRiskLegendRanges",
                LevelToStringConverter = level => CCommonFunctions.ToPowerOfTenString((int)level),
                IsSmooth_key = "IsPotentialRiskLegendSmooth",
                Visible = false
            };
            FieldPoints.UpdateEntities();
        }

        #region ICalculatingObject
        public List<double> RiskValuesInPoints { get; protected set; }

        public void ClearEntity()
        {

        }

        public void UpdateEntities()
        {

        }

        public void SetSelectedEntity(bool selected)
        {
            // IsRiskVisible defaults to true. The layer is built once, on the first selection
            // where it is still empty and points exist; deselecting only hides it.
            bool isRiskVisible = selected && getParameter<bool>("IsRiskVisible", true);
            if (isRiskVisible && FieldPoints.IsEmpty() && PointsForEntity.Any())
                CreateFieldPoints();
            FieldPoints.Visible = isRiskVisible;
        }

        public string ScreenshotCaption => getDefaultName();

        public devDept.Eyeshot.Entities.Entity GetEntity()
        {
            return null;
        }

        public void OnGeometryChange()
        {
            
        }
        #endregion
    }
}
