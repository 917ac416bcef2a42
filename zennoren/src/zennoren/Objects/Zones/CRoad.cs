/*
 * Models a road as a polyline with a width, by default 6 and limited to 1–30. The road is drawn as
 * a region that grows the line by half the width on each side with round corners. A point counts
 * as inside when it lies within half the width of any segment. Editing the width rebuilds the
 * geometry, and a user edit also sends CALCULATION_FINISHED. The inherited Length becomes editable
 * with a minimum of 1, and a user edit of it sends an OBJECT_CHANGED query for this road.
 */
using System;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using telrara.Buses;
using telrara.Executors;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Zones;
using zennoren.Properties;

namespace zennoren.Objects.Zones
{
    public class CRoad : CCivilianPolylineZone, IRoad
    {
        #region fields

        protected double _Width = 6.0;

        #endregion
        #region methods

        public override string getDefaultName()
        {
            return Resources.Road;
        }

        #endregion

        #region polyline object

        #region image

        public override string ImageName => "Road.png";

        #endregion

        public override string PeopleZoneDistributionClassName => "CRoadDistribution";

        #endregion

        public override void initialize()
        {
            base.initialize();

            var width = new CDoubleProperty("Width", this, "_Width")
            {
                DisplayName = Resources.Width,
                Category = "10_Calc",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                MinValue = 1,
                MaxValue = 30,
                OnChange = _ => OnGeometryChange(),
                OnChangedByUser = _ => MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.CALCULATION_FINISHED, null),
            };
            addProperty(width);

            // сделать свойство Length доступным для редактирования
            var prop = getProperty("Length") as CDoubleProperty;
            // The cast gives null if Length is missing or is not a CDoubleProperty, and the block
            // is then skipped.
            if (prop != null)
            {
                prop.IsReadOnly = false;

                prop.MinValue = 1;
                prop.OnChangedByUser = _ => MessageBus.sendQuery(new CQuery((int)zennoren.Info.ZennoRenQueryCode.OBJECT_CHANGED, "Object", this));
            }
        }

        private void RecreateEntity()
        {
            // Selection has to be read before ClearEntity nulls _entity.
            bool bSelected = _entity != null && _entity.Selected;
            ClearEntity();
            CreateEntity();
            if (bSelected) SetSelectedEntity(bSelected);
            AddToScene();
        }

        public override void ClearEntity()
        {
            Entity e = _entity;
            e?.DisposeAndRemove();
            _entity = null;
        }

        private void CreateEntity()
        {
            if (_Vertices == null) return;

            // The polyline is turned into a region with tolerance 0.1. It is then offset by half
            // the width, so width 6 gives 3 on each side with rounded corners.
            var path = Utils.GetLineRegion(_Vertices.ToArray(), 0.1);
            _entity = new Region(path.QuickOffset(_Width / 2.0, cornerType.Round, 0.1));

            _entity.EntityData = this;
        }

        public override void UpdateEntities()
        {
            RecreateEntity();
        }

        public override bool IsPointInside(Point2D point)
        {
            // Consecutive vertex pairs form the segments. With width 6, a point within 3 of any
            // segment is inside. A single vertex forms no segment, so the result is false.
            for (int i = 1; i < _Vertices.Count; i++)
                if (point.DistanceTo(new Segment2D(_Vertices[i - 1], _Vertices[i])) <=  _Width / 2.0) 
                    return true;
            return false;
        }

        private void AddToScene()
        {
            if (_entity == null) return;

            // The road is drawn in the transparency variant of its color.
            _entity.AddToModel(this.TransparencyColor(Color));
        }

        public override void SetSelectedEntity(bool selected)
        {
            if (_entity != null)
            {
                _entity.Selected = selected;
                // The transparency color is reapplied whenever selection changes, before the base
                // handling runs.
                _entity.Color = this.TransparencyColor(Color);
            }

            base.SetSelectedEntity(selected);
        }
    }
}
