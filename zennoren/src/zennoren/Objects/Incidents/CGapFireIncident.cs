/*
 * Models a fire in the ring gap of a floating-roof tank as a red flat region that covers the
 * tank's whole footprint. CalculateInitPoints puts the ignition point on the tank's top.
 * CalculateIncidentProperties or CalcRiskPolygon then take the tank outline as the risk polygon
 * and rebuild the graphics. CreateEntity and AddToScene draw that polygon just above the ignition
 * height. Selection switches between this region and the risk field points, so at most one of them
 * is visible at a time.
 */
using System;
using System.Linq;
using telrara.Buses;
using telrara.Objects;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Incidents;
using zennoren.Properties;
using System.Drawing;
using telrara.Common;
using LaTeX;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Incidents
{
    /// <summary>
    /// Пожар в кольцевом зазоре резервуара со стационарной(плавающей)
    /// крышей с отказом системы пожаротушения 
    /// </summary>
    internal class CGapFireIncident : CFlowingIncident, IGapFireIncident
    {
        protected Entity _fireEntity;

        public CGapFireIncident()
        {
            IsNameIndexEnabled = false;
        }

        public override void Destroy()
        {
            base.Destroy();
            // Dereferenced with a null check. After ClearEntity has run, _fireEntity is null
            // here.
            _fireEntity?.DisposeAndRemove();
            _fireEntity = null;
        }

        public override string getDefaultName()
        {
            return Resources.GapFire;
        }

        public string ImageName => "GapFireEvent.png";

        protected override void CalculateIncidentProperties()
        {
            var tank = getObject<ITankFloatCover>();
            if (tank != null)
            {
                // Area of a circle of diameter D: for D = 20 this gives π·400/4 ≈ 314.2, the value
                // the report sentence below quotes through FlowingSquare.
                _FlowingSquare = Math.PI * tank.D * tank.D / 4;
                RiskPolygon = tank.Polygon;
                RiskPolygon.UpdateBoundingRect();
                UpdateEntities();
            }

            // Appended even when no tank is found, so the report always receives this sentence.
            _latex.AddParagraph("Площадь пожара в кольцевом зазоре резервуара консервативно принимается равной " +
                "площади резервуара и составляет $" + this.StrF(nameof(FlowingSquare)) + "$.");
        }

        public override void CalculateInitPoints()
        {
            var tank = getObject<ITankFloatCover>();
            if (tank != null)
            {
                // Z is raised by the tank height H, so with Location.Z = 0 and H = 12 the point
                // sits at 12.
                InitPoint = new Point3D(tank.Location.X, tank.Location.Y, tank.Location.Z + tank.H);
            }
        }

        protected override void CalcRiskPolygon()
        {
            // The linked liquid apparatus is used only if it also carries a polygon; otherwise the
            // previous RiskPolygon stays, yet the entities are still rebuilt and the text still
            // added.
            var tank = getObject<zennoren.BaseClasses.ITechApparateLiquid>() as zennoren.BaseClasses.IPolygonObject;
            if (tank != null)
            {
                RiskPolygon = tank.Polygon;
                RiskPolygon.UpdateBoundingRect();
            }
            UpdateEntities();
            _latex.AddParagraph("Площадь пожара в кольцевом зазоре резервуара консервативно принимается равной " +
                "площади резервуара и составляет $" + this.StrF(nameof(FlowingSquare)) + "$.");
        }

        #region IImagedObject

        public override string ScreenshotCaption => "Площадь пожара";

        #endregion

        public override void ClearEntity()
        {
            _fireEntity?.DisposeAndRemove();
            _fireEntity = null;

            base.ClearEntity();
        }

        protected override void CreateEntity()
        {
            // Without a polygon nothing is built; AddToScene tests the same condition, so it does
            // not reach a _fireEntity that was never created.
            if (RiskPolygon == null) return;

            _fireEntity = devDept.Eyeshot.Entities.Region.CreatePolygon(RiskPolygon.Points);
            // EntityData ties the drawn region back to this incident.
            _fireEntity.EntityData = this;

            // The region is built at Z = 0; moving it to 0.1 above InitPoint, which for the tank
            // is its top, places it just over that level.
            _fireEntity.Translate(0, 0, InitPoint.Z + 0.1);
        }
        protected override void AddToScene()
        {
            if (RiskPolygon == null) return;

            _fireEntity.AddToModel(Color.Red);
        }

        public override void SetSelectedEntity(bool selected)
        {
            var isRiskVisible = selected && ConfigBus.getParameter<bool>("IsRiskVisible", true);
            // Field points are built lazily, only the first time the risk display is requested and
            // only if the children supplied mesh indices.
            if (isRiskVisible && FieldPoints.IsEmpty() && PointsForEntity.Any())
            {
                CreateFieldPoints();
            }
            FieldPoints.Visible = isRiskVisible;

            if (_fireEntity != null)
            {
                // The fire region shows only when selected and the risk field is hidden, so the
                // two displays never appear together.
                _fireEntity.Visible = selected && !isRiskVisible;
            }
        }
    }
}
