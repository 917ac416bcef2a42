/*
 * Models a horizontal liquid cistern: a cylinder of diameter D lying along its length L, either on
 * the ground or buried. initialize adds the length and underground properties and hooks geometry
 * and notification handlers onto inherited ones. CreatePolygon builds the 2D footprint and
 * CreateEntity builds the 3D mesh from the same L, D, orientation and location. The underground
 * flag changes the 3D depth, which properties are shown, the temperature source and entity
 * visibility, and it suppresses the standard incident tree. SetStandardEventsTree creates the
 * standard incidents and IsIncidentsQrateModified compares them back against the same V-dependent
 * rates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Buses;
using telrara.Common;
using telrara.Objects;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.Objects.Incidents;
using zennoren.Properties;
using zennoren.BaseClasses.Incidents;

namespace zennoren.Objects
{
    class CCisternLiquid : CTankLiquid, ICistern
    {
        /// <summary>
        /// Cistern length in metres; the 3D cylinder and the footprint rectangle both run along it.
        /// </summary>
        protected double _L;
        /// <summary>
        /// When true, the 3D body is sunk by D, Hliquid is hidden, temperature uses the mean
        /// climate value and no standard incidents are made.
        /// </summary>
        protected bool _IsUnderGround;

        public CCisternLiquid() : base()
        {
            // Defaults describe a full 60 m3 cistern: 10 m long, 2.8 m across, with the liquid
            // level set equal to D.
            _V = 60;
            _L = 10;
            _D = 2.8;
            _Hliquid = _D;
        }

        public override String getDefaultName()
    {
        return Resources.Cistern;
    }

    public override void initialize()
        {
            base.initialize();

            // Length is limited to 0.2–30 m and does not mark results stale; a user edit rebuilds
            // the geometry and announces a model change.
            var L = new CDoubleProperty("L", this, "_L")
            {
                DisplayName = Resources.Length,
                Category = "10_Calc",
                isInReport = true,
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                MinValue = 0.2,
                MaxValue = 30,
                isAffectsTheResult = false,                
                OnChangedByUser = (v) =>
                {
                    OnGeometryChange();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
                }
            };
            addProperty(L);
            // Replaces the inherited diameter handler so a shrinking D also clamps the liquid
            // level. For example, with Hliquid 2.8 and D reduced to 2.0, Hliquid becomes 2.0 and a
            // property change is broadcast so listeners see it.
            getProperty("D")?.
                setOnChangedByUser((v) =>
                {
                    OnGeometryChange();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
                    if (_D < _Hliquid) 
                    { 
                        Hliquid = _D; 
                        MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this); 
                    }
                });

            // Two handlers: OnChange refreshes property visibility and the 3D entity, and
            // OnChangedByUser also clears the events tree, because a buried cistern gets no
            // standard incidents.
            var IsUnderGround = new CBoolProperty("IsUnderGround", this, "_IsUnderGround")
            {
                DisplayName = Resources.IsUnderGround,
                Category = "10_Calc",
                OnChange = (v) => 
                {
                    UpdatePropertiesCondition(false);   
                    UpdateEntities();
                },
                OnChangedByUser = (v) =>
                {
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
                    this.ClearEventsTree();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged, this);
                }
            };
            addProperty(IsUnderGround);


            (getProperty("Override3DModel") as CComboBoxFileListProperty)?.then(p => p.SpecificFilter = 
            (string file_name) =>
            {
                // Only 3D model files whose cylinder type is 0 are offered as overrides for this
                // cistern.
                return Utils.GetCylinderType(file_name) == 0;
            });


            UpdatePropertiesCondition(false);
        }

        public override String ImageName
        {
            get { return "Cistern.png"; }
        }


        /// <summary>
        /// The cistern lies on its side, so its length is reported as the cylinder height and half
        /// of D as its radius.
        /// </summary>
        public override void GetRH(out double R, out double H)
        {
            R = D / 2;
            H = L;
        }

        public double L { get { return _L; } set { setPropertyValue("L", value); } }

        public bool IsUnderGround { get { return _IsUnderGround; } set { setPropertyValue("IsUnderGround", value); } }

        /// <summary>
        /// With atmospheric temperature on, the value comes from the first factory object: its mean
        /// temperature for a buried cistern, else its current one. The result is cached in _t,
        /// which is returned when no factory is found.
        /// </summary>
        public override double t
        {
            get
            {
                if (_T_by_atm)
                {
                    var climate = _model?.getFirstObject<IFactory>();

                    if (climate != null)
                        return _t = IsUnderGround ? climate.Tmean : climate.T;
                }

                return _t;
            }

            set => base.t = value;
        }
       
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            base.UpdatePropertiesCondition(bWithChilds);

            // Hliquid is hidden for a buried cistern, and the underground flag appears in the
            // report only when it is set.
            getProperty("Hliquid")?.then(p => p.IsVisible = !_IsUnderGround); 
            getProperty("IsUnderGround")?.then(p => p.isInReport = _IsUnderGround);

            // The property-changed broadcast is sent only while change notification is enabled.
            if (IsChangeNotificationEnabled)
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
        }

        protected override void CreatePolygon()
        {
            // Footprint is an L by D rectangle centred on the origin, rotated by the orientation
            // and then moved to the location. For the defaults its corners are (±5, ±1.4), and its
            // area becomes 10 × 2.8 = 28.
            Polygon = new Polygon2D(new List<Point2D> { new Point2D(-L / 2, -D / 2), new Point2D(L / 2, -D / 2), new Point2D(L / 2, D / 2), new Point2D(-L / 2, D / 2) });
            var transformation = new Transformation();
            transformation.Rotation(_Orientation, Vector3D.AxisZ);
            Polygon.TransformBy(transformation);
            // Translation is applied after the rotation as a separate transform, so the rectangle
            // turns about its own centre rather than about the world origin.
            transformation.Translation(_Location.X, _Location.Y, 0);
            Polygon.TransformBy(transformation);
            Polygon.UpdateBoundingRect();
            Vertices = new List<Point3D>(Polygon.Points.Select(p => new Point3D(p.X, p.Y, 0)));
            _Square = _L * _D;
        }

        /// <summary>
        /// Rebuilds the 3D entity from scratch and restores its selected state, which would
        /// otherwise be lost with the old entity.
        /// </summary>
        private void RecreateEntity()
        {
            bool objectSelected = _entity != null && _entity.Selected;
            ClearEntity();
            CreateEntity();
            if (objectSelected) SetSelectedEntity(objectSelected);
            AddToScene();
        }

        private void CreateEntity()
        {
            double depend = 0;

            if (IsDrawOverride3DModel && CreateOverride3DModel())
            {
                _entity = new BlockReference(getId());
            }
            else
            {
                // Eyeshot builds the cylinder along Z from 0 to L with 30 slices. Rotating it by
                // 90° about Y lays it along X, and the shift by -L/2 and +D/2 centres it
                // lengthwise with its bottom on z = 0.
                var mesh = Mesh.CreateCylinder(D / 2, L, 30);
                mesh.LightWeight = true;
                mesh.LineWeight = float.NaN;
                mesh.Rotate(Math.PI / 2, Vector3D.AxisY);
                mesh.Translate(-L / 2, 0, D / 2);
                _entity = mesh;
            }

            // A buried cistern is lowered by its full diameter, so with D = 2.8 it spans z = -2.8
            // to 0 and its top sits at ground level.
            if (_IsUnderGround) depend = -D;

            // Orientation and location apply to both the override block and the mesh; EntityData
            // links the scene entity back to this object.
            _entity.Rotate(_Orientation, Vector3D.AxisZ);
            _entity.Translate(_Location.X, _Location.Y, depend);
            _entity.EntityData = this;
        }

        public override void UpdateEntities()
        {
            RecreateEntity();
            (_parent as IFlexibleConnection)?.UpdateEntities();
            UpdateVisible();
        }

        public override void SetSelectedEntity(bool selected)
        {
            if (_entity == null) return;
            // A selected entity is always visible. Otherwise it is visible only when enabled, and
            // a buried one is also hidden while the IsHideUnderGroundApparates setting is on.
            _entity.Visible = selected || ((!_IsUnderGround || !ConfigBus.getParameter<bool>("IsHideUnderGroundApparates")) && IsEnabled);
            _entity.Selected = selected;
            base.SetSelectedEntity(selected);
        }


        /// <summary>
        /// Standard incident rates switch at V = 450: the default 60 m3 cistern gets 0.0005,
        /// 0.00005 and 0.000008, and larger ones get the lower second values.
        /// </summary>
        private double StandardQrateOfDepressurizationIncident_25 => V < 450 ? 0.0005 : 0.000088;
        private double StandardQrateOfDepressurizationIncident_100 => V < 450 ? 0.00005 : 0.000012;
        private double StandardQrateOfDestructionIncident => V < 450 ? 0.000008 : 0.000005;
        private double StandardQrateOfAllSquareFireIncident => 0.00009;

        public override void SetStandardEventsTree()
        {
            // The tree is always cleared first, so calling this again does not duplicate
            // incidents, and a buried or non-standard cistern is left with none.
            this.ClearEventsTree();

            if (IsUnderGround || !this.IsUsingStandardEventsTree) return;


            // Every incident's frequency is tied to the QLive property, and UpdateQ recomputes it
            // from the rate just set.
            var propertyOnWhichIncidentDepends = getProperty("QLive") as CDoubleProperty;

            // Create table of factors of danger
            // 1) Depressurization if diameter is 25mm
            (Utils.CreateObject("CDepressurizationIncident", this) as CDepressurizationIncident).then(e =>
            {
                e.d = 25; e.SetCorrespondingName();
                e.Qrate = StandardQrateOfDepressurizationIncident_25;
                e.PropertyOnWhichDepends = propertyOnWhichIncidentDepends;
                e.UpdateQ();
                MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE, "Incident", e);
            });

            // 2) Depressurization if diameter is 100mm
            (Utils.CreateObject("CDepressurizationIncident", this) as CDepressurizationIncident).then(e =>
            {
                e.d = 100; e.SetCorrespondingName();
                e.Qrate = StandardQrateOfDepressurizationIncident_100;
                e.PropertyOnWhichDepends = propertyOnWhichIncidentDepends;
                e.UpdateQ();
                MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE, "Incident", e);
            });

            // 3) Destruction 
            (Utils.CreateObject("CDestructionIncident", this) as CDestructionIncident).then(e =>
            {
                e.Qrate = StandardQrateOfDestructionIncident;
                e.PropertyOnWhichDepends = propertyOnWhichIncidentDepends;
                e.UpdateQ();
                MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE, "Incident", e);
            });



            // 4) AllSquareFire
            (Utils.CreateObject("CAllSquareFireIncident", this) as CAllSquareFireIncident).then(e =>
            {
                // Unlike the other three incidents, the full-surface fire is not sent to the
                // events-tree query; a CAllSquareFireEvent is created as its child instead.
                e.Qrate = StandardQrateOfAllSquareFireIncident;
                e.PropertyOnWhichDepends = propertyOnWhichIncidentDepends;
                e.UpdateQ();
                Utils.CreateObject("CAllSquareFireEvent", e);
            });

            // Налив при высокой температуре
            if (t > Liquid.Tkip)
            {
                (this as ICistern).then(c =>
                {
                    if (!c.IsUnderGround)
                    {
                        // 5) if temperature is higher than the liquid boiling temperature
                        if (getObjectCast<IFactory>().ExternalIncidentCalcRule != ExternalIncidentCalcRule.NoExternalIncident)
                            (Utils.CreateObject("CExternalIncident", this) as CExternalIncident).then(i =>
                            {
                                i.PropertyOnWhichDepends = propertyOnWhichIncidentDepends;
                                MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE, "Incident", i);
                            });
                    }
                });
            }
        }

        /// <summary>
        /// Reports true when any existing standard incident has a rate that differs from the
        /// standard value beyond the approximate-equality tolerance.
        /// </summary>
        public override bool IsIncidentsQrateModified
        {
            get
            {
                var depressurizationIncidents = getChildsCast<CDepressurizationIncident>();
                // Depressurization incidents are matched by hole diameter, 25 or 100 mm; a missing
                // incident counts as unmodified.
                foreach (var (diameter, q) in new[] { (25d, StandardQrateOfDepressurizationIncident_25), (100, StandardQrateOfDepressurizationIncident_100) })
                {
                    var incident = depressurizationIncidents.FirstOrDefault(i => i.d == diameter);
                    if (incident != null && !telrara.Common.CCommonFunctions.EqualsApproximately(incident.Qrate, q))
                        return true;
                }

                // Destruction and full-surface fire are looked up only among direct children.
                var incidentDestroyed = getDirectChildCast<CDestructionIncident>();
                if (incidentDestroyed != null && !telrara.Common.CCommonFunctions.EqualsApproximately(incidentDestroyed.Qrate, StandardQrateOfDestructionIncident))
                    return true;


                var incidentAllSquare = getDirectChildCast<CAllSquareFireIncident>();
                if (incidentAllSquare != null && !telrara.Common.CCommonFunctions.EqualsApproximately(incidentAllSquare.Qrate, StandardQrateOfAllSquareFireIncident))
                    return true;


                return false;
            }
        }

    }   
}
