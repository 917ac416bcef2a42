/*
 * Models a horizontal cylindrical gas cistern on top of the gas tank base, adding a length and an
 * underground flag. initialize registers the L and IsUnderGround properties and gives D a new
 * user-change handler. User edits to L or D call OnGeometryChange and post a viewport invalidate
 * message. CreatePolygon builds the plan footprint, and UpdateEntities rebuilds the 3D entity
 * while keeping its selection. The underground flag changes the temperature source, whether
 * Hliquid is shown, how deep the entity sits and whether it is visible.
 */
using telrara.Objects;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zennoren.Objects
{
    class CCisternGas : CTankGas, zennoren.BaseClasses.Apparates.ICistern
    {
        /// <summary>
        /// Cylinder length along its axis in meters; the L property declares 0.2 to 30 as its
        /// range.
        /// </summary>
        protected double _L;
        protected bool _IsUnderGround;

        public CCisternGas()
        {
            _V = 10;
            _L = 4.26;
            _D = 2;
            // Hliquid starts equal to D, the largest value the D handler below allows.
            _Hliquid = _D;
        }

        override public string getDefaultName()
        {
            return Properties.Resources.Cistern;
        }

        override public void initialize()
        {
            base.initialize();

            addProperty(
                new CDoubleProperty("L", this, "_L")
                {
                    DisplayName = Properties.Resources.Length,
                    Category = "10_Calc",
                    isInReport = true,
                    Format = "0.##",
                    MeasureUnit = telrara.Properties.Resources.muMeter,
                    MinValue = 0.2,
                    MaxValue = 30,
                    isAffectsTheResult = true,
                    OnChangedByUser = (_) =>
                    {
                        OnGeometryChange();
                        telrara.Buses.MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_INVALIDATE, null);
                    }
                }
            );

            // When the user shrinks D, a liquid level above it is pulled down and announced. For
            // example, changing D from 2 to 1.5 with Hliquid at 2 sets Hliquid to 1.5.
            IProperty prop = getProperty("D");
            if (prop != null)
                prop.setOnChangedByUser((_) =>
                {
                    OnGeometryChange(); telrara.Buses.MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_INVALIDATE, null); if (_D < _Hliquid) { Hliquid = _D; telrara.Buses.MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this); }
                });

            addProperty(
                new CBoolProperty("IsUnderGround", this, "_IsUnderGround")
                {
                    DisplayName = Properties.Resources.IsUnderGround,
                    Category = "10_Calc",
                    OnChange = (_) =>
                    {
                        UpdatePropertiesCondition();
                        UpdateEntities();
                    },
                    OnChangedByUser = (_) =>
                    {
                        telrara.Buses.MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_INVALIDATE, null);
                        this.ClearEventsTree();
                        telrara.Buses.MessageBus.sendMessage(30, this);
                    }
                }
            );

            // Limits the Override3DModel file list to files for which GetCylinderType returns 0.
            if (getProperty("Override3DModel") is CComboBoxFileListProperty p3dm)
                p3dm.SpecificFilter = file_name => zennoren.Utils.GetCylinderType(file_name) == 0;

            UpdatePropertiesCondition();
        }

        /// <summary>
        /// H is the cylinder length rather than a vertical height; the defaults give R = 1 and H =
        /// 4.26.
        /// </summary>
        public override void GetRH(out double R, out double H)
        {
            R = _D / 2;
            H = _L;
        }

        override public string ImageName => "Cistern.png";

        public double L
        {
            get { return _L; }
            set { setPropertyValue("L", value); }
        }
        public bool IsUnderGround
        {
            get { return _IsUnderGround; }
            set { setPropertyValue("IsUnderGround", value); }
        }

        public override double t
        {
            get
            {
                // With _T_by_atm set, the first IFactory in the model serves as the climate.
                // Underground cisterns take Tmean, others take T, and the result is cached in _t.
                // With no model or no factory, the stored _t is returned.
                if (_T_by_atm)
                {
                    zennoren.BaseClasses.IClimate climate = _model?.getFirstObject<zennoren.BaseClasses.IFactory>();
                    if (climate != null)
                        return _t = IsUnderGround ? climate.Tmean : climate.T;
                }
                return _t;
            }
            set { base.t = value; }
        }

        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            base.UpdatePropertiesCondition(bWithChilds);
            IProperty prop = getProperty("Hliquid");
            if (prop != null)
                prop.IsVisible = prop.IsVisible && !_IsUnderGround;
            IProperty prop_IsUnderGround = getProperty("IsUnderGround");
            if (prop_IsUnderGround != null)
                prop_IsUnderGround.isInReport = _IsUnderGround;

            if (IsChangeNotificationEnabled)
                telrara.Buses.MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
        }

        /// <summary>
        /// The footprint is an L by D rectangle centred on the origin, rotated about Z by
        /// _Orientation and then moved to _Location. With the defaults, _Square = 4.26 * 2 = 8.52.
        /// </summary>
        protected override void CreatePolygon()
        {
            Polygon = new Polygon2D(new List<Point2D>
            {
                new Point2D(-L / 2, -D / 2),
                new Point2D(L / 2, -D / 2),
                new Point2D(L / 2, D / 2),
                new Point2D(-L / 2, D / 2)
            });

            Transformation T = new Transformation();
            T.Rotation(_Orientation, Vector3D.AxisZ);
            Polygon.TransformBy(T);

            T.Translation(_Location.X, _Location.Y, 0);
            Polygon.TransformBy(T);
            Polygon.UpdateBoundingRect();

            Vertices = new List<Point3D>(Polygon.Points.Select(p => new Point3D(p.X, p.Y, 0)));

            _Square = _L * _D;
        }

        void RecreateEntity()
        {
            // Selection is read before ClearEntity drops the old entity, so it can be reapplied to
            // the new one.
            bool selected = _entity != null && _entity.Selected;
            ClearEntity();
            CreateEntity();
            if (selected)
                SetSelectedEntity(selected);
            AddToScene();
        }

        void CreateEntity()
        {
            double tankPosZ = 0;
            if (IsDrawOverride3DModel && CreateOverride3DModel())
            {
                BlockReference blockRef = new BlockReference(getId());
                _entity = blockRef;
            }
            else
            {
                // The mesh is built along Z. Rotating it by π/2 about Y lays it along X from 0 to
                // L, the shift by -L/2 centres it to match the footprint, and raising it by D/2
                // puts its bottom at z = 0.
                Mesh center = Mesh.CreateCylinder(D / 2, L, 30);
                center.Rotate(Math.PI / 2, Vector3D.AxisY);
                center.Translate(-L / 2, 0, D / 2);
                center.LightWeight = true;
                center.LineWeight = float.NaN;
                _entity = center;
            }

            if(_IsUnderGround)
                tankPosZ = -D;
            _entity.Rotate(_Orientation, Vector3D.AxisZ);
            _entity.Translate(_Location.X, _Location.Y, tankPosZ);
            _entity.EntityData = this;
        }

        public override void UpdateEntities()
        {
            RecreateEntity();
            (_parent as zennoren.BaseClasses.Apparates.IFlexibleConnection)?.UpdateEntities();
            // The parent is refreshed when it is an IFlexibleConnection, before visibility is
            // applied.
            UpdateVisible();
        }

        public override void SetSelectedEntity(bool selected)
        {
            if (_entity == null)
                return;

            _entity.Selected = selected;
            // && binds tighter than ||, so a selected entity is always visible. Otherwise it is
            // visible only when enabled and either above ground or the IsHideUnderGroundApparates
            // setting is off.
            _entity.Visible = selected || (!_IsUnderGround || !telrara.Buses.ConfigBus.getParameter<bool>("IsHideUnderGroundApparates",false) )  && IsEnabled;

            base.SetSelectedEntity(selected);
        }
    }
}
