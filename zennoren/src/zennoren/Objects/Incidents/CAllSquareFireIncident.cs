#if IncidentDiagnosticInfo
using System;
using System.Linq;
using System.Drawing;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Incidents;
using zennoren.Properties;
using LaTeX;
using telrara.Buses;
using telrara.Objects;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Incidents
{
    // "Пожар на открытой поверхности, разлитие ГЛС"
    internal class CAllSquareFireIncident : CFlowingIncident
                                          , IAllSquareFireIncident
    {
        protected Entity _fireEntity;

        public CAllSquareFireIncident()
        {
            IsNameIndexEnabled = false;
        }

        public override string getDefaultName()
        {
            return Resources.AllSquareFire;
        }

        public virtual string ImageName => "AllSquareFireEvent.png";

        protected override void CalculateIncidentProperties()
        {
            _FlowingSquare = 0;

            switch (getObject<ITank>())
            {
                case CCisternLiquid cisternLiquid:
                    _FlowingSquare = cisternLiquid.L * cisternLiquid.D;
                    break;
                case ITank tank:
                    _FlowingSquare = Math.PI * tank.D * tank.D / 4;
                    break;
                default:
                    return;
            }

            CalcRiskPolygon();

            _latex.AddParagraph("Площадь пожара принимается равной площади резервуара и составляет " +
                "$" + CLatexExtentions.StrF(this, "FlowingSquare") + "$.");
        }

        public override void Destroy()
        {
            base.Destroy();

            _fireEntity?.DisposeAndRemove();
            _fireEntity = null;
        }

        public override void CalculateInitPoints()
        {
            var obj = getObject<ITank>();
            if (obj is CCisternLiquid cl)
            {
                InitPoint = new Point3D(((Point2D)((IPointObject)cl).Location).X,
                                        ((Point2D)((IPointObject)cl).Location).Y,
                                        ((IPointObject)cl).Location.Z + cl.D);
            }
            else if (obj is ITankFixedCover tankFixedCover)
            {
                InitPoint = new Point3D(((Point2D)((IPointObject)tankFixedCover).Location).X,
                                        ((Point2D)((IPointObject)tankFixedCover).Location).Y,
                                        ((IPointObject)tankFixedCover).Location.Z + tankFixedCover.H);
            }
            else if (obj is ITankFloatCover tankFloatCover)
            {
                InitPoint = new Point3D(((Point2D)((IPointObject)tankFloatCover).Location).X,
                                        ((Point2D)((IPointObject)tankFloatCover).Location).Y,
                                        ((IPointObject)tankFloatCover).Location.Z + tankFloatCover.H);
            }
            else if (obj is not null)
            {
                throw new NotImplementedException();
            }
        }

        protected override void CalcRiskPolygon()
        {
            RiskPolygon = null;

            if (getObject<ITechApparateLiquid>() is IPolygonObject po)
            {
                RiskPolygon = po.Polygon;
                RiskPolygon.UpdateBoundingRect();
                this.UpdateEntities();
            }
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

            _fireEntity = Utils.RegionFromPoints(RiskPolygon.Points);
            _fireEntity.Selectable = false;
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
