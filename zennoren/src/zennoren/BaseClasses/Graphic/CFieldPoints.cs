/*
 * Holds a field of values as points whose X and Y are positions and whose Z is the value, and
 * turns them into one Eyeshot entity coloured by a legend. UpdateEntities drops the old entity,
 * builds a triangulated mesh (or a point cloud when CalculationFast is set or triangulation fails)
 * and adds it to the model. Both entity types lay their geometry flat at a fixed height, keep the
 * values in a separate array, and colour them during Compile: the cloud writes per-point colours,
 * the mesh writes 1D texture coordinates into a legend texture. Setting their update flags makes
 * the next Compile recompute colours.
 */
using telrara.Buses;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using telrara.Data;
using telrara.Objects;
using zennoren.Calculation;

namespace zennoren.BaseClasses.Graphic
{
    public class CFieldPoints : IDisposable
    {
        /// <summary>
        /// Height given to every built mesh vertex and cloud point; the real values travel
        /// separately in the entity's Values array.
        /// </summary>
        const double FIELD_LEVEl_Z = 0.2;

        private readonly List<Point3D> _list = new List<Point3D>();
        /// <summary>
        /// Optional boundary for triangulation, used only with more than three points; it may be
        /// closed in place by appending its first point.
        /// </summary>
        public List<Point3D> OuterLoop;
        private readonly CFieldPointsComparer FieldPointsComparer = new CFieldPointsComparer();
        public ZennoRenLegend Legend { get; set; } = new ZennoRenLegend();

        private Entity _entity = null;

        #region Constructors
        public CFieldPoints(){}

        /// <summary>
        /// Points and boundary go through CloneListContent, but the legend object is shared; no
        /// entity is copied, so the copy draws nothing until its UpdateEntities runs.
        /// </summary>
        public CFieldPoints(CFieldPoints source)
        {
            _list = source._list.CloneListContent();
            OuterLoop = source.OuterLoop?.CloneListContent();
            Legend = source.Legend;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Добавляет точку в модель поля значений.
        /// </summary>
        /// <param name="x">Координата X в метрах.</param>
        /// <param name="y">Координата Y в метрах.</param>
        /// <param name="value">Значение в данной точке.</param>
        public void Add(int x, int y, double value)
        {
            var point = new Point3D(x, y, value);
            _list.Add(point);
        }

        /// <summary>
        /// Добавляет серию точек в модель поля значений.
        /// </summary>
        /// <param name="items">Массив 3d точек.</param>
        public void AddRange(IEnumerable<Point3D> items)
        {
            _list.AddRange(items);
        }

        /// <summary>
        /// Проверяет, содержит ли модель поля значений хоть какие-то значения.
        /// </summary>
        public bool IsEmpty()
        {
            return !_list.Any();
        }

        /// <summary>
        /// Проверяет наличие точек в модели поля значения.
        /// </summary>
        /// <param name="item">Проверяемая 3d точка</param>
        public bool Contains(Point3D item)
        {
            // Matches on X and Y only, so a point at the same position with a different value
            // counts as present.
            return _list.Contains(item, FieldPointsComparer);
        }

        /// <summary>
        /// Масштабирует значение Z для всех значений модели.
        /// </summary>
        /// <param name="scale">Коэффициент масштабирования.</param>
        public void Scale(double scale)
        {
            // A built entity holds its values in its own array, so it keeps showing the old ones
            // until UpdateEntities rebuilds it.
            foreach (var p in _list)
                p.Z *= scale;
        }

        public bool Visible
        {
            get => _entity?.Visible ?? false;
            set
            {
                if (_entity != null && value != _entity.Visible)
                {
                    _entity.Visible = value;
                }
                // Не должно зависеть от _entity, т.к для Post должен быть доступен и при отсутствии _entity
                if (Legend != null)
                    Legend.Visible = value;
            }
        }
        #endregion

        #region IDisposable implementation
        /// <summary>
        /// Releases the entity and its texture, then drops all points; Add and UpdateEntities still
        /// work afterwards.
        /// </summary>
        public void Dispose()
        {
            ClearEntity();
            _list.Clear();
        }
        #endregion

        #region EyeShot working methods

        #region Create entity

        private void UpdateEntity_ByTriangulate()
        {
            // Fewer than three points build nothing, leaving _entity as it was (null when called
            // through RecreateEntity).
            if (_list.Count < 3) return;

            Mesh _mesh = null;
            // With a boundary of more than three points both the loop and the points go to
            // UtilityEx.Triangulate; otherwise only the points, as a smooth mesh.
            if (OuterLoop?.Count > 3)
            {
                // Appends the first point when first and last differ beyond 0.01; this changes
                // OuterLoop itself, so the closing point persists.
                if (!Point2D.AreEqual(OuterLoop.First(), OuterLoop.Last(), 0.01))
                    OuterLoop.Add(OuterLoop.First());

                _mesh = UtilityEx.Triangulate(OuterLoop.CloneListContent(), null, _list.CloneListContent(), null);
            }
            else
            {
                _mesh = UtilityEx.Triangulate(_list.CloneListContent(), Mesh.natureType.Smooth);
            }

            if (_mesh != null)
            {
                // Values come from the mesh vertices, not _list, so they follow the mesh's vertex
                // order; flattening then makes colour, not height, show the value.
                var values = _mesh.Vertices.Select(v => v.Z).ToArray();
                foreach (var v in _mesh.Vertices)
                    v.Z = FIELD_LEVEl_Z;
                _entity = new ZennorenColorRGBMesh(_mesh, Legend, values);
            }
            else
            {
                UpdateEntity_ByPoints();
            }
            // The triangulation path leaves a new entity hidden; the Visible setter shows it.
            if (_entity != null) _entity.Visible = false;
        }

        private void UpdateEntity_ByPoints()
        {
            // Values and points are both in list order, which UpdatePointColors relies on when it
            // indexes both by i.
            var values = _list.Select(p => p.Z).ToArray();
            // Points start black; the cloud's constructor raises its update flag, so the first
            // Compile writes the real colours.
            var points = _list.ConvertAll<Point3D>(p => new PointRGB(p.X, p.Y, FIELD_LEVEl_Z, Color.Black));
            var cloud = new PointCloud(points, 10);

            if (cloud != null)
                _entity = new ZennorenColorRGBPointCloud(cloud, Legend, values);
        }
        #endregion


        public void UpdateTextureCoordsBeforeNextDraw()
        {
            if (_entity is ZennorenColorRGBMesh mesh)
                mesh.IsNeedUpdateTextureCoordsBeforeNextDraw = true;
            else if (_entity is ZennorenColorRGBPointCloud pointCloud)
                pointCloud.IsNeedUpdatePointColorsBeforeNextDraw = true;
        }

        public Entity GetEntity() => _entity;

        /// <summary>
        /// The old entity and texture are released before the new one is built; if nothing is
        /// built, AddToScene does nothing.
        /// </summary>
        private void RecreateEntity()
        {
            ClearEntity();
            CreateEntity();
            AddToScene();
        }

        /// <summary>
        /// The mesh texture is not part of the entity's disposal here, so it is released separately
        /// first; with no entity nothing happens.
        /// </summary>
        public void ClearEntity()
        {
            (_entity as ZennorenColorRGBMesh)?.Texture?.Dispose();

            _entity?.DisposeAndRemove();
            _entity = null;
        }

        private void CreateEntity()
        {
            if (!ParameterBus.getParameter("CalculationFast", false))
                UpdateEntity_ByTriangulate();
            else
                UpdateEntity_ByPoints();
        }

        public void UpdateEntities()
        {
            RecreateEntity();
        }

        /// <summary>
        /// Equality and hash both use only the (X, Y) pair, so points with equal positions hash
        /// alike whatever their value.
        /// </summary>
        class CFieldPointsComparer : IEqualityComparer<Point3D>
        {
            public bool Equals(Point3D p1, Point3D p2) => p1.X == p2.X && p1.Y == p2.Y;
            public int GetHashCode(Point3D p) => (p.X, p.Y).GetHashCode();
        }

        /// <summary>
        /// Hands the current Legend to the entity and marks its colours for the next Compile;
        /// without an entity nothing happens.
        /// </summary>
        public void UpdateLegend()
        {
            if (_entity is ZennorenColorRGBMesh mesh)
            {
                mesh.IsNeedUpdateTextureCoordsBeforeNextDraw = true;
                mesh.UpdateLegend(Legend);
            }
            else if (_entity is ZennorenColorRGBPointCloud pointCloud)
            {
                pointCloud.IsNeedUpdatePointColorsBeforeNextDraw = true;
                pointCloud.UpdateLegend(Legend);
            }
        }

        private void AddToScene()
        {
            _entity?.AddToModel(System.Drawing.Color.FromArgb(254, System.Drawing.Color.White));
        }

        #endregion EyeShot working methods
    }

    public static class CFieldPointsExtentions
    {
        /// <summary>
        /// Проверяет на пустоту в случае, когда сам объект может быть null.
        /// </summary>
        public static bool IsNullOrEmpty(this CFieldPoints me)
        {
            return me == null || me.IsEmpty();
        }
    }

    /// <summary>
    /// Point cloud coloured from Values through the legend; colours are recomputed in Compile only
    /// while IsNeedUpdatePointColorsBeforeNextDraw is set, then the flag is cleared.
    /// </summary>
    public class ZennorenColorRGBPointCloud : PointCloud
    {
        public double[] Values { get; private set; }
        public ZennoRenLegend Legend { get; private set; }
        public bool IsNeedUpdatePointColorsBeforeNextDraw;

        public ZennorenColorRGBPointCloud(PointCloud pointCloud, ZennoRenLegend legend, double[] values) : base(pointCloud)
        {
            Legend = legend;
            Values = values;
            IsNeedUpdatePointColorsBeforeNextDraw = true;
        }

        public void UpdateLegend(ZennoRenLegend legend)
        {
            this.Legend = legend;
        }

        /// <summary>
        /// Needs one value per vertex in the same order, PointRGB vertices, and at least one legend
        /// range, since Last throws on an empty list.
        /// </summary>
        private void UpdatePointColors()
        {
            var legendRanges = Legend.LegendRanges;
            var maxLevelValue = legendRanges.Last().MaxLevel;
            var rangesCount = legendRanges.Count;
            var converter = Legend.ValueConverter ?? ((v) => v);

            var colorIndexValues = Values.Select(v =>
            {
                double cv = converter(v);
                // Non-negative values are divided by the top range's MaxLevel, e.g. 50 with
                // MaxLevel 100 gives 0.5; negative ones use 1 - (MaxLevel - cv) / rangesCount.
                double relVal = cv < 0
                                ? 1.0 - (maxLevelValue - cv) / rangesCount
                                : cv / maxLevelValue;
                // Clamping to 0..0.999 keeps the index below colors.Length: with 10 colours 0.5
                // gives index 5, and 150 (1.5) becomes 0.999, index 9.
                if (relVal < 0) relVal = 0;
                else if (relVal >= 1) relVal = 0.999;
                return relVal;
            }).ToArray();

            var colors = Legend.GetDrawingColorTable(255);

            for (int i = 0; i < Vertices.Length; i++)
            {
                var point_i = (PointRGB)Vertices[i];
                var col_i = (int) (colorIndexValues[i] * colors.Length);
                var drawCol = colors[col_i];
                point_i.R = drawCol.R;
                point_i.G = drawCol.G;
                point_i.B = drawCol.B;
            }
        }

        public override void Compile(CompileParams data)
        {
            if (IsNeedUpdatePointColorsBeforeNextDraw)
            {
                UpdatePointColors();
                IsNeedUpdatePointColorsBeforeNextDraw = false;
            }

            base.Compile(data);
        }
    }

    /// <summary>
    /// Должен быть таким же как PointCloud, чтобы можно было вырезать и склеивать сетку.
    /// </summary>
    public class ZennorenColorRGBMesh : Mesh
    {
        public double[] Values { get; private set; }
        public ZennoRenLegend Legend { get; private set; }
        public TextureBase Texture = null;
        public bool IsNeedUpdateTextureCoordsBeforeNextDraw;
        /// <summary>
        /// Shader flags saved in SetShader and put back in Render after this mesh is drawn.
        /// </summary>
        bool storedTexture1D;
        bool storedLighting;

        public ZennorenColorRGBMesh(Mesh mesh, ZennoRenLegend legend, double[] values) : base(mesh)
        {
            // The second index triple of each RichTriangle repeats its vertex indices, matching
            // TextureCoords, which has one entry per vertex.
            var tris = Triangles.Select(t => new RichTriangle(t.V1, t.V2, t.V3, t.V1, t.V2, t.V3)).ToArray();
            Triangles = tris;
            base.EdgeStyle = edgeStyleType.None;
            base.LightWeight = true;
            LineWeight = float.NaN;

            Legend = legend;
            Values = values;
            IsNeedUpdateTextureCoordsBeforeNextDraw = true;
            Selectable = false;
        }

        public void UpdateLegend(ZennoRenLegend legend)
        {
            this.Legend = legend;
        }

        #region StartTools3345


        private void CreateTexture1D(RenderContextBase renderContext)
        {
            // Transparency is a percentage, default 90: 0.9 gives alpha 255 - 229 = 26.
            double trans = ConfigBus.getParameter("SparseArrayTransparency", 90.0) / 100.0;
            var alpha = 255 - (int)(255 * trans);
            var interpolating = Legend.IsSmooth ? textureFilteringFunctionType.Linear : textureFilteringFunctionType.Nearest;
            Texture?.Dispose();
            Texture = renderContext.CreateTexture1D(
                Legend.GetDrawingColorTable(alpha),
                interpolating,
                interpolating,
                false,
                false);
        }

        /// <summary>
        /// Same value mapping as the point cloud, without its clamp, giving u per value and v = 0;
        /// e.g. 50 with MaxLevel 100 gives u = 0.5.
        /// </summary>
        private void UpdateTextureCoords()
        {
            var legendRanges = Legend.LegendRanges;
            var maxLevelValue = legendRanges.Last().MaxLevel;
            var rangesCount = legendRanges.Count;
            var converter = Legend.ValueConverter ?? ((v) => v);

            TextureCoords = Values.Select(v =>
            {
                double cv = converter(v);
                double relVal = cv < 0
                                ? 1.0 - (maxLevelValue - cv) / rangesCount
                                : cv / maxLevelValue;
                return new PointF((float)relVal, 0f);
            }).ToArray();
        }
        #endregion StartTools3345

        public override void Compile(CompileParams data)
        {
            // The texture is rebuilt on every compile, picking up transparency and smoothness
            // changes; texture coordinates are rebuilt only when flagged.
            CreateTexture1D(data.RenderContext);

            if (IsNeedUpdateTextureCoordsBeforeNextDraw)
            {
                UpdateTextureCoords();
                IsNeedUpdateTextureCoordsBeforeNextDraw = false;
            }

            base.Compile(data);
        }

        /// <summary>
        /// Turns 1D texturing on and lighting off for this mesh, storing the previous settings for
        /// Render to restore.
        /// </summary>
        protected override void SetShader(DrawParams data)
        {
            if (data.ShaderParams != null)
            {
                storedTexture1D = data.ShaderParams.Texture1D;
                data.ShaderParams.Texture1D = true;
                storedLighting = data.ShaderParams.Lighting;
                data.ShaderParams.Lighting = false;
            }
            base.SetShader(data);
        }

        protected override void Render(RenderParams data)
        {
            if (data.ShaderParams != null)
                data.RenderContext.SetTexture(Texture);
            base.Render(data);

            if (data.ShaderParams != null)
            {
                data.RenderContext.CloseTexture(false);
                data.ShaderParams.Texture1D = storedTexture1D;
                data.ShaderParams.Lighting = storedLighting;
            }
        }
    }
}
