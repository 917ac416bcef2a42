/*
 * A closed industrial zone drawn as a wireframe. It has a post of height 1 at each vertex and the
 * closed outline raised to height 1, all grouped in one block. Area replaces length in the
 * properties. When the user edits the area, the vertices are rescaled to match it. CreatePolygon
 * derives the area and a Polygon2D, which IsPointInside uses. OnGeometryChange recreates the
 * polygon and then the entities.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses.Zones;
using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Buses;
using telrara.Objects;
using Block = devDept.Eyeshot.Block;

namespace zennoren.Objects.Zones
{
  /// <summary>
  /// Промышленная зона, состоящая из полигона, заполненного цветом.
  /// </summary>
  public abstract class CIndustrialPolygonZone : CIndustrialPolylineZone, IPolygonZone
  {
    /// <summary>
    /// Площадь.
    /// </summary>
    protected double _Square;

    /// <summary>
    /// Фигуры 3D.
    /// </summary>
    private List<Entity> _subEntities;

    /// <inheritdoc />
    public override void initialize()
    {
      base.initialize();

      // Length is replaced by the area because the outline is closed.
      removeProperty("Length");
      addProperty(new CDoubleProperty("Square", this, "_Square")
      {
        DisplayName = zennoren.Properties.Resources.SquareOnPlane,
        Category = "10_Calc",
        Format = "0.#",
        MeasureUnit = telrara.Properties.Resources.muM2,
        isInReport = true,
        MinValue = 0.1,
        OnChangedByUser = (squareProp) => OnChangeSquareByUser(squareProp)
      });
    }

    /// <summary>
    /// Событие при изменении площади пользователем.
    /// </summary>
    private void OnChangeSquareByUser(object squareProp)
    {
      // The rescaled points go through the Vertices property, whose registered OnChange runs
      // OnGeometryChange. That recomputes the polygon, the area and the entities.
      Vertices = Utils.ScalePointsToSquare(Vertices, Square);

      MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_INVALIDATE);
    }

    /// <summary>
    /// Вершины образую замкнутый контур.
    /// </summary>
    public override bool IsVertexLoop
    {
      get { return true; }
    }

    /// <summary>
    /// Площадь.
    /// </summary>
    public double Square => _Square;

    /// <inheritdoc />
    public override void Destroy()
    {
      // The sub-entities are disposed before the base is destroyed.
      _subEntities?.ForEach(e => e.Dispose());
      base.Destroy();
    }

    /// <summary>
    /// Полигон.
    /// </summary>
    public Polygon2D Polygon { get; private set; }

    /// <inheritdoc />
    public override bool IsPointInside(Point2D point)
    {
      // Polygon must already be built. Any non-zero result, with a tolerance of 0.01, counts as
      // inside.
      return Polygon.IsPointInside(point, 0.01) != 0;
    }

    /// <inheritdoc />
    public override void OnGeometryChange()
    {
      CreatePolygon();
      UpdateEntities();
    }

    /// <summary>
    /// Создать полигон.
    /// </summary>
    protected void CreatePolygon()
    {
      if (_Vertices == null)
        return;

      // The area is computed from the vertices, so any value the user typed in is replaced by the
      // area of the rescaled outline.
      _Square = Utility.PolygonArea(_Vertices);
      Polygon = new Polygon2D(_Vertices.ToArray());
      // The bounding rectangle is refreshed on the new polygon.
      Polygon.UpdateBoundingRect();
    }

    /// <inheritdoc />
    public override void afterLoad()
    {
      // Builds Polygon from the loaded vertices so that point tests work before any entity is
      // created.
      CreatePolygon();
    }

    /// <inheritdoc />
    private void RecreateEntity()
    {
      var wasSelected = _entity != null && _entity.Selected;
      ClearEntity();
      CreateEntity();
      if (wasSelected)
        SetSelectedEntity(wasSelected);

      AddToScene();
    }

    /// <inheritdoc />
    public override void ClearEntity()
    {
      // The block's entities are removed before the block itself. All references are then set to
      // null, so a later rebuild starts from empty.
      _subEntities?.ForEach(e => e.DisposeAndRemove());
      _entity?.DisposeAndRemove();
      _block?.Entities.ForEach(e => e.DisposeAndRemove());
      _block?.DisposeAndRemove();

      _subEntities = null;
      _entity = null;
      _block = null;
      Polygon = null;
    }

    /// <inheritdoc />
    private void CreateEntity()
    {
      if (_Vertices == null)
        return;

      _subEntities = new List<Entity>();

      foreach (var p in _Vertices)
      {
        // Each stored vertex is flattened to Z = 0, so the outline always lies on the ground
        // plane.
        p.Z = 0;

        // Each post is a two-point line from height 0 to 1 at the vertex, with a fixed line
        // weight.
        _subEntities.Add(new LinearPath(new Point3D[]{ new Point3D(p.X, p.Y, 0),
                                                       new Point3D(p.X, p.Y, 1) }){ LineWeight = 3, LineWeightMethod = colorMethodType.byEntity, EntityData = this});
      }

      // The array is one longer so that the first vertex can close the loop. For example, 4
      // vertices give 5 points.
      var points = new Point3D[_Vertices.Count + 1];
      _Vertices.CopyTo(points);
      points[points.Length - 1] = new Point3D(_Vertices[0].X, _Vertices[0].Y, 0);

      var entity = new LinearPath(points) { LineWeight = 3, LineWeightMethod = colorMethodType.byEntity, ColorMethod = colorMethodType.byEntity, Color = Color, EntityData = this };
      // The outline is lifted by 1 to sit on top of the posts.
      entity.Translate(0, 0, 1);
      entity.EntityData = this;

      _subEntities.Add(entity);

      _block = new Block(getId());
      foreach (var e in _subEntities)
      {
        _block.Entities.Add(e);
      }

      // The reference and the block share the getId name, which is how the reference finds the
      // block.
      _entity = new BlockReference(getId()) { EntityData = this };

      CreatePolygon();
    }

    /// <inheritdoc />
    public override void UpdateEntities()
    {
      RecreateEntity();
    }

    /// <inheritdoc />
    private void AddToScene()
    {
      // With no vertices, CreateEntity makes nothing, so nothing is added to the model.
      if (_subEntities == null)
        return;

      EyeShotEntityHelper.AddToModel(_block);
      EyeShotEntityHelper.AddToModel(_entity);
    }
  }
}
