/*
 * Makes a civilian zone a closed polygon that has an area. CreatePolygon computes Square from the
 * vertices and builds the Polygon2D that IsPointInside uses; it runs after loading and after each
 * entity rebuild. When the user edits Square, the vertices are rescaled to the new area instead.
 * The display is a block of vertical posts plus a closed outline at their tops.
 * PrepareCalculationPoints throws, so subclasses must override it.
 */
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Zones;
using zennoren.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.Objects.Substance;
using telrara.Objects;

namespace zennoren.Objects.Zones
{
    /// <summary>
    /// Описывает гражданскую зона в виде полигона.
    /// </summary>   
    public abstract class CCivilianPolygonZone : CCivilianPolylineZone, IPolygonZone, ICivilianPolygonZone
    {
        protected double _Square;
        protected List<Entity> _subEntities;

        public override void initialize()
        {
            base.initialize();
            // A polygon zone reports area, so the inherited Length property is dropped.
            removeProperty("Length");

            CDoubleProperty square = new CDoubleProperty("Square", this, "_Square");
            square.DisplayName = Resources.Square;
            square.Category = "10_Calc";
            square.Format = "0.#";
            square.MeasureUnit = telrara.Properties.Resources.muM2;
            square.isInReport = true;
            square.MinValue = 0.1;
            square.OnChangedByUser = (squareProp) => OnChangeSquareByUser(squareProp);
            addProperty(square);
        }

        /// <summary>
        /// В случае изменения площади, нужно отклонить границу вершин. 
        /// </summary>
        /// <param name="squareProp"></param>
        private void OnChangeSquareByUser(object squareProp)
        {
            // The vertices are rescaled to the area now held in Square, and then
            // ObjectPropertyReloaded is broadcast.
            Vertices = Utils.ScalePointsToSquare(Vertices, Square);
            telrara.Buses.MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyReloaded);
        }

        public override bool IsVertexLoop => true;

        /// <summary>
        /// This property is read-only; the value changes only through the registered Square
        /// property or through CreatePolygon.
        /// </summary>
        public double Square => _Square;

        public override async System.Threading.Tasks.Task PrepareCalculationPoints(
            CalculationMesh calcMesh,
            System.Threading.CancellationToken cancellationToken)
        {
            throw new Exception("Must be overrided in descendant class.");
        }

        public Polygon2D Polygon { get; protected set; }

        public override bool IsPointInside(Point2D point)
        {
            // Polygon stays null until CreatePolygon has run with vertices; 0.01 is the tolerance
            // passed to the test.
            return Convert.ToBoolean(Polygon.IsPointInside(point, 0.01));
        }

        protected void CreatePolygon()
        {
            if (_Vertices == null)
                return;
            // The area is recomputed from the vertices each time, so after a rebuild Square
            // matches the geometry again.
            _Square = Utility.PolygonArea((IList<Point3D>)_Vertices);
            Polygon = new Polygon2D(_Vertices.ToArray());
            Polygon.UpdateBoundingRect();
        }

        public override void afterLoad()
        {
            base.afterLoad();
            CreatePolygon();
        }

        public override void UpdateEntities()
        {
            // The display is rebuilt first and the polygon second, so Polygon and Square follow
            // the current vertices.
            RecreateEntity();
            CreatePolygon();
        }

        private void RecreateEntity()
        {
            var selected = _entity != null && _entity.Selected;
            ClearEntity();
            CreateEntity();
            if (selected)
            {
                SetSelectedEntity(selected);
            }

            AddToScene();
        }

        public override void ClearEntity()
        {
            _subEntities?.ForEach(e => e.DisposeAndRemove());
            _entity?.DisposeAndRemove();
            _block?.DisposeAndRemove();
            _subEntities = null;
            _entity = null;
            _block = null;
        }

        private void CreateEntity()
        {
            if (_Vertices == null)
                return;

            _subEntities = new List<Entity>();
            // Each vertex's Z is set to 0 in place in _Vertices, and a post of height 1 is drawn
            // from it, so four vertices give four posts.
            foreach (var v in _Vertices)
            {
                //Создадим границу
                v.Z = 0;
                _subEntities.Add(new LinearPath(
                                                new Point3D(v.X, v.Y, 0), new Point3D(v.X, v.Y, 1)
                                               ) { LineWeight = 3, LineWeightMethod = colorMethodType.byEntity, EntityData = this});
            }

            // The outline copies the vertices and repeats the first one, so four vertices give a
            // closed five-point line; Translate lifts it to Z 1, level with the post tops.
            Point3D[] pp = new Point3D[_Vertices.Count + 1];
            _Vertices.CopyTo(pp);
            pp[pp.Length - 1] = new Point3D(_Vertices[0].X, _Vertices[0].Y, 0);
            Entity ent = new LinearPath(pp) { LineWeight = 3, LineWeightMethod = colorMethodType.byEntity, ColorMethod = colorMethodType.byEntity, Color = Color, EntityData = this };
            ent.Translate(0, 0, 1);
            ent.EntityData = this;
            _subEntities.Add(ent);

            _block = new devDept.Eyeshot.Block(getId());
            foreach (Entity e in _subEntities)
                _block.Entities.Add(e);
            // The reference and the block share getId(); the reference carries no color of its
            // own, and AddToScene passes Color when adding it.
            _entity = new BlockReference(getId()) { EntityData = this };
        }

        private void AddToScene()
        {
            if (_entity == null)
                return;
            _block?.AddToModel();
            _entity?.AddToModel(Color);
        }
    }
}
