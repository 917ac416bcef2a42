#if IncidentDiagnosticInfo
using System;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Incidents;
using zennoren.Properties;
using System.Drawing;
using LaTeX;
using telrara.Buses;
using telrara.Objects;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Incidents
{
    internal class CArmatureFireIncident : CFlowingIncident
                                         , IArmatureFireIncident
    {
        const double DEFAULT_FLOWING_SQUARE = 5;

        protected Entity _fireEntity;

        public CArmatureFireIncident()
        {
            IsNameIndexEnabled = false;

            _FlowingSquare = DEFAULT_FLOWING_SQUARE;
        }

        public override void Destroy()
        {
            base.Destroy();

            _fireEntity?.DisposeAndRemove();
            _fireEntity = null;
        }

        public override string getDefaultName()
        {
            return Resources.ArmatureFire;
        }

        public string ImageName => "ArmatureFireEvent.png";

        protected override void CalculateIncidentProperties()
        {
            if (getObject<ITankFixedCover>() is ITankFixedCover tankFixedCover)
            {
                _FlowingSquare = Math.Min(DEFAULT_FLOWING_SQUARE,
                    3.141592653589793 * tankFixedCover.D * tankFixedCover.D / 4);
            }

            RiskPolygon = Utils.GetCirclePolygon(InitPoint as Point2D, Math.Sqrt(_FlowingSquare / Math.PI));
            RiskPolygon.UpdateBoundingRect();
            this.UpdateEntities();

            _latex.AddParagraph("Площадь пожара на дыхательной арматуре " +
                "принимается равной " +
                "$" + CLatexExtentions.StrF(this, "FlowingSquare") + "$.");
        }

        public override void CalculateInitPoints()
        {
            if (getObject<ITankFixedCover>() is ITankFixedCover tankFixedCover)
            {
                InitPoint = new Point3D(((Point2D)((IPointObject)tankFixedCover).Location).X,
                                        ((Point2D)((IPointObject)tankFixedCover).Location).Y,
                                        ((IPointObject)tankFixedCover).Location.Z + tankFixedCover.H);
            }
        }

        protected override void CalcRiskPolygon()
        {
            RiskPolygon = Utils.GetCirclePolygon(InitPoint as Point2D, Math.Sqrt(_FlowingSquare / Math.PI));
            RiskPolygon.UpdateBoundingRect();
            this.UpdateEntities();

            _latex.AddParagraph("Площадь пожара на дыхательной арматуре " +
                "принимается равной " +
                "$" + CLatexExtentions.StrF(this, "FlowingSquare") + "$.");
        }

        public override string ScreenshotCaption
        {
            get
            {
                return "Площадь пожара";
            }
        }

        public override void ClearEntity()
        {
            _fireEntity?.DisposeAndRemove();
            _fireEntity = null;

            base.ClearEntity();
        }

        protected override void CreateEntity()
        {
            if (RiskPolygon is null)
            {
                return;
            }

            _fireEntity = devDept.Eyeshot.Entities.Region.CreatePolygon(RiskPolygon.Points);

            _fireEntity.EntityData = this;
            _fireEntity.Translate(0, 0, InitPoint.Z + 0.1);
        }

        protected override void AddToScene()
        {
            if (RiskPolygon is null)
            {
                return;
            }

            _fireEntity?.AddToModel(Color.Red);
        }

        /// <summary>
        /// Всё из множ. наследования коробится, потому заново задаём
        /// </summary>
        public override void SetSelectedEntity(bool selected)
        {
            bool bRisk = selected && ConfigBus.getParameter("IsRiskVisible", true);

            if (bRisk && (FieldPoints.IsEmpty() && PointsForEntity.Any()))
            {
                CreateFieldPoints();
            }

            FieldPoints.Visible = bRisk;
            if (_fireEntity is not null) _fireEntity.Visible = selected && !bRisk;
        }
    }
}
#endif
