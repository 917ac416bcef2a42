using devDept.Geometry;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Zones;
using zennoren.Objects.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using devDept.Eyeshot.Entities;
using System.Threading.Tasks;
using telrara.Objects;

namespace zennoren.Objects.Zones
{
  /// <summary>
  /// Промышленная зона, состоящая из линий (дорога).
  /// </summary>
  public abstract class CIndustrialPolylineZone : CIndustrialZone, IPolylineZone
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
    /// Обновить длину полилинии.
    /// </summary>
    private void UpdateLength()
    {
      if (_Vertices == null)
        return;

      // The length is written to the field directly, without setPropertyValue, unlike the civilian
      // zone.
      using (var lp = new LinearPath(_Vertices))
        _Length = lp.Length();
    }

    /// <inheritdoc />
    public override void OnGeometryChange()
    {
      UpdateLength();
      UpdateEntities();
    }

    /// <summary>
    /// Длина полилинии.
    /// </summary>
    public double Length => _Length;

    /// <inheritdoc />
    public override object Clone()
    {
      object clone = base.Clone();
      // The fresh vertex list is assigned to the returned clone.
      ((CIndustrialPolylineZone)clone)._Vertices = _Vertices?.CloneListContent();
      return clone;
    }

    /// <inheritdoc />
    public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
    {
      // The step is a fiftieth of the length but never below 2 m, e.g. a 300 m line gives a point
      // every 6 m.
      CalcPoints = new HashSet<int>(Utils.GetLinearPathEvenlyPoints(_Vertices, Math.Max(2.0, _Length / 50.0)).Select(p => calcMesh.AddPoint(p)));
      PointsForEntity.UnionWith(CalcPoints);
    }
  }
}
