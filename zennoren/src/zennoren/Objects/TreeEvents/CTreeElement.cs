/*
 * Common base for event-tree nodes. Each node holds a conditional probability _P, a risk list
 * indexed by mesh point and the set of point indices it covers, and exposes the probability as a
 * read-only property. Calculate runs in a fixed order: CalculateThis on the node, then the
 * children, then CalculateAfterChilds to merge their results, checking cancellation between steps.
 * The merged values feed CreateFieldPoints, which SetSelectedEntity calls lazily the first time
 * the element is shown while selected.
 */
using telrara.Buses;
using telrara.Objects;
using devDept.Eyeshot.Entities;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Objects.Calculation;
using zennoren.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using telrara.Common;

namespace zennoren.Objects.TreeEvents
{
    public abstract class CTreeElement : CObject, ITreeElement
    {
        protected double _P;                // условная вероятность

        /// <summary>
        /// Признак того, что ветвь находится на положительном (Да) выходе из Ветвления/Узла, а не на отрицательном (Нет)
        /// </summary>
        protected bool _IsOnPositiveBranch = true;

        /// <summary>
        /// Индексы точек поля расписываемых данным объектом
        /// </summary>
        public HashSet<int> PointsForEntity { get; protected set; } = new HashSet<int>();

        /// <summary>
        /// Объект графики полей поражений
        /// </summary>
        public CFieldPoints FieldPoints { get; protected set; } = new CFieldPoints();

        public CTreeElement()
        {
            IsNameIndexEnabled = false;
        }

        public virtual string ImageName => "";

        public override void initialize()
        {
            base.initialize();

            // The name is hidden; the conditional probability is shown read-only with up to eight
            // decimals, and the positive-branch flag is stored as a property but kept invisible.
            getProperty("Name").IsVisible = false;

            var conditionalProbability = new CDoubleProperty("ConditionalProbability", this, nameof(_P))
            {
                Category = "01_Params",
                DisplayName = Resources.ConditionalProbability,
                Format = "0.########",
                IsReadOnly = true,
            };
            addProperty(conditionalProbability);

            var isOnPositiveBranch = new CBoolProperty("IsOnPositiveBranch", this, nameof(_IsOnPositiveBranch))
            {
                IsVisible = false,
            };
            addProperty(isOnPositiveBranch);
        }

        /// <summary>
        /// ClearEntity runs first, then the base teardown, then Clear resets _P, risk values, field
        /// points, the point set and the children.
        /// </summary>
        public override void Destroy()
        {
            ClearEntity();
            base.Destroy();
            Clear();
        }

        public override bool isCreatable()
        {
            return true;
        }

        public double P { get => _P; set => _P = value; }
        public bool IsOnPositiveBranch { get => _IsOnPositiveBranch; set => _IsOnPositiveBranch = value; }

        protected abstract void CalculateThis();

        #region ICalculatingObject members
        virtual public void Clear()
        {
            _P = 0;
            // Null-conditional because RiskValuesInPoints stays null until a calculation assigns
            // it.
            RiskValuesInPoints?.Clear();
            FieldPoints.Dispose();
            PointsForEntity?.Clear();
            this.ClearChilds(this);
        }

        virtual public async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            await this.PrepareCalculationPointsOfChilds(this, calcMesh, cancellationToken);
        }

        /// <summary>
        /// Cancellation is checked before and after each stage, so a cancelled run never reaches
        /// CalculateAfterChilds with partly calculated children.
        /// </summary>
        public virtual async Task Calculate(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            CalculateThis();
            cancellationToken.ThrowIfCancellationRequested();

            await this.CalculateChilds(this, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            CalculateAfterChilds();
        }

        /// <summary>
        /// Рассчитывает суммарные значения ОФП и индексов точек поля расписываемых
        /// объектом, используя данные дочерних объектов
        /// </summary>
        protected virtual void CalculateAfterChilds()
        {
            // Only children that have risk values take part; the point count comes from the first
            // of them, and the others must be at least as long. Example: [1e-6, 2e-6] and [3e-6,
            // 0] give [4e-6, 2e-6]. With no such child, RiskValuesInPoints keeps its previous
            // value while PointsForEntity becomes empty.
            var childs = getChildsCast<CTreeElement>()
                .Where(ch => ch.RiskValuesInPoints != null && ch.RiskValuesInPoints.Any());

            if (childs.Any())//если одного нет - то нет и остальных
            {
                RiskValuesInPoints = Enumerable.Range(0, childs.First().RiskValuesInPoints.Count)
                .Select(i => childs.Sum(child => child.RiskValuesInPoints[i]))
                .ToList();
            }

            PointsForEntity = new HashSet<int>();
            foreach (var child in childs)
            {
                PointsForEntity.UnionWith(child.PointsForEntity);
            }
        }

        /// <summary>
        /// Рассчитывает индексы точек поля расписываемых объектом
        /// по заданным значениям ОФП
        /// </summary>
        virtual public void CreateFieldPoints()
        {
            var p = _model.getFirstObject<CFactory>().CalcMesh.Points;

            // RiskValuesInPoints is indexed by mesh point, so it must cover every index in
            // PointsForEntity.
            foreach (var ptIndex in PointsForEntity)
            {
                var pt = p[ptIndex];
                var danger = RiskValuesInPoints[ptIndex];
                FieldPoints.Add(pt.X, pt.Y, danger);
            }

            // The legend works on log10 of the risk: 1e-6 maps to level -6 and is labelled through
            // ToPowerOfTenString(-6); it starts hidden.
            FieldPoints.Legend = new ZennoRenLegend
            {
                Title = Resources.PotentialRisk,
                Subtitle = telrara.Properties.Resources.muPerYear,
                ValueConverter = (double v) => Math.Log10(v),
                LegendRanges_key = "PotentialRiskLegendRanges",
                LevelToStringConverter = (double level) => CCommonFunctions.ToPowerOfTenString((int)level),
                IsSmooth_key = "IsPotentialRiskLegendSmooth",
                Visible = false,
            };
            FieldPoints.UpdateEntities();
        }

        #endregion
        #region IRiskObject members
        
        /// <summary>
        /// Рассчитанные значения ОФП в узлах расчётной сетки.
        /// </summary>
        public List<double> RiskValuesInPoints { get;protected set; }
        #endregion

        #region ISelectedEntityObject members
        public void CalculateProbability()
        {
            CalculateThis();
        }

        public void ClearEntity()
        {
        }

        public void UpdateEntities()
        {
        }

        public void SetSelectedEntity(bool selected)
        {
            // The field shows only when the element is selected and the IsRiskVisible setting
            // (default true) allows it; points are built on first show, when the field is still
            // empty and there are covered points, and deselecting hides them without discarding
            // them.
            var makeVisible = selected && ConfigBus.getParameter("IsRiskVisible", true);
            
            if (makeVisible && FieldPoints.IsEmpty() && PointsForEntity.Any())
            {
                CreateFieldPoints();
            }
            
            FieldPoints.Visible = makeVisible;
        }
        #endregion
        #region IDiagramObject members
        virtual public string ScreenshotCaption => getDefaultName();
        public Entity GetEntity()
        {
            return null;
        }

        public RectangleF GridCell { get; set; }

        public void OnGeometryChange()
        {
        }
        #endregion
    }
}
