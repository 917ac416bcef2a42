/*
 * Base for civilian zones made of a vertex polyline. It keeps the path length in a read-only
 * report property. A change to the vertices recomputes the length and then asks the subclass to
 * rebuild its entities. Calculation points are spaced evenly along the path, and outside fast mode
 * an inset outer loop is added when the entity is a Region.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Zones;
using zennoren.Objects.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Buses;
using System.Threading;
using System.Threading.Tasks;
using telrara.Objects;

namespace zennoren.Objects.Zones
{
  /// <summary>
  /// Гражданская зона, состоящая из линий (дорога).
  /// </summary>
  public abstract class CCivilianPolylineZone : CCivilianZone, IPolylineZone
  {
    /// <summary>
    /// Вершины линии.
    /// </summary>
    protected List<Point3D> _Vertices;

    /// <summary>
    /// Длина полилинии.
    /// </summary>
    protected double _Length;

    /// <summary>
    /// Проверка, находится ли точка в зоне.
    /// </summary>
    public abstract bool IsPointInside(Point2D point);

    /// <inheritdoc />
    public override void initialize()
    {
      base.initialize();

      // The vertices are hidden from the grid, and any change to them runs OnGeometryChange.
      addProperty(new CPoints3DProperty("Vertices", this, "_Vertices")
      {
        IsVisible = false,
        isAffectsTheResult = true,
        OnChange = (_) => { OnGeometryChange(); }
      });

      addProperty(new CDoubleProperty("Length", this, "_Length")
      {
        DisplayName = zennoren.Properties.Resources.Length,
        Category = "10_Calc",
        Format = "0.#",
        MeasureUnit = telrara.Properties.Resources.muMeter,
        IsReadOnly = true,
        isInReport = true
      });
    }

    /// <inheritdoc />
    public override void afterLoad()
    {
      base.afterLoad();

      // The length is recomputed from the loaded vertices, not taken from the stored value.
      UpdateLength();
    }

    /// <summary>
    /// Вершины линии.
    /// </summary>
    public List<Point3D> Vertices
    {
      get { return _Vertices; }
      set { setPropertyValue("Vertices", value); }
    }

    /// <summary>
    /// Вершины образую замкнутый контур.
    /// </summary>
    public virtual bool IsVertexLoop
    {
      get { return false; }
    }

    /// <summary>
    /// Длина полилинии.
    /// </summary>
    public double Length
    {
      get { return _Length; }
      set { setPropertyValue("Length", value); }
    }

    /// <summary>
    /// Обновить длину полилинии.
    /// </summary>
    private void UpdateLength()
    {
      // With no vertices, the previous length is kept.
      if (_Vertices == null)
        return;

      // The length is written through the Length property, so it passes through setPropertyValue,
      // and the temporary LinearPath is disposed.
      using (var lp = new LinearPath(_Vertices))
        Length = lp.Length();
    }

    /// <inheritdoc />
    public override void OnGeometryChange()
    {
      UpdateLength();
      UpdateEntities();
    }

    /// <inheritdoc />
    public override object Clone()
    {
      object clone = base.Clone();
      // The fresh vertex list is assigned to the returned clone.
      ((CCivilianPolylineZone)clone)._Vertices = _Vertices?.CloneListContent();
      return clone;
    }

    /// <inheritdoc />
    public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
    {
      // The spacing is the length divided by 50, but never less than 2. For example, a 300 m path
      // gives 6 m spacing, while a 60 m path gives 1.2, which is raised to 2 m.
      CalcPoints = new HashSet<int>(Utils.GetLinearPathEvenlyPoints(_Vertices, Math.Max(2.0, _Length / 50.0)).Select(p => calcMesh.AddPoint(p)));
      PointsForEntity.UnionWith(CalcPoints);

      if (!ParameterBus.getParameter<bool>("CalculationFast"))
      {
        // The outer loop is built only when a subclass has made _entity a Region. It is inset by
        // 0.7 at a spacing of 2.
        if (_entity is Region region)
        {
          OuterLoop = new HashSet<int>(Utils.GetOffsetPolygonPoints(region, -0.7, 2).Select(p => calcMesh.AddPoint(p)));
          PointsForEntity.UnionWith(OuterLoop);
        }
      }
    }
  }
}
