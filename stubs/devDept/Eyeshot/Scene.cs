// Stand-in for the devDept Eyeshot library (devDept.Eyeshot): the scene containers that hold
// what the code puts into the viewport (entity list, blocks, materials), blocks, the camera and
// grid data, and the enums of the viewport. Written from the callers in this repository. These
// types use no WPF, so the objects that build entities and blocks also run under Mono.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    public enum viewType { Top, Bottom, Front, Rear, Left, Right, Isometric, Dimetric, Trimetric }
    public enum actionType { None, SelectByPick, SelectByBox, SelectVisibleByPick, SelectVisibleByBox, DrawAddPoint, Zoom, Pan, Rotate }
    public enum rendererType { Native, OpenGL, Direct3D }
    public enum displayType { Wireframe, Shaded, Rendered, Flat, HiddenLines }
    public enum waitCursorType { None, Hourglass }
    public enum mouseButtonsZPR { None, Left, Middle, Right }
    public enum modifierKeys { None, Shift, Ctrl, Alt }
    public enum textureMappingType { Plate, Cubic, Cylindrical, Spherical, Sequential }

    /// <summary>A list of entities. Entities added here learn the blocks of the scene, so block references can find theirs.</summary>
    public class EntityList : Collection<Entity>
    {
        private readonly BlockKeyedCollection _blocks;
        public EntityList() { }
        internal EntityList(BlockKeyedCollection blocks) => _blocks = blocks;

        protected override void InsertItem(int index, Entity item)
        {
            if (item != null && _blocks != null) item.OwnerBlocks = _blocks;
            base.InsertItem(index, item);
        }

        public void Add(Entity entity, Color color)
        {
            entity.Color = color;
            entity.ColorMethod = colorMethodType.byEntity;
            Add(entity);
        }

        public void Add(Entity entity, string layerName, Color color) { entity.LayerName = layerName; Add(entity, color); }
        public void AddRange(IEnumerable<Entity> entities) { foreach (var e in entities.ToList()) Add(e); }
        public void ForEach(Action<Entity> action) { foreach (var e in this.ToList()) action(e); }
        public void UpdateBoundingBox() { }
        public void Regen() { foreach (var e in this) e.Regen(null); }
        public void Regen(RegenOptions options) => Regen();
    }

    public class Block : IDisposable
    {
        public string Name { get; set; }
        public EntityList Entities { get; } = new EntityList();
        public Block(string name) => Name = name;
        public void Dispose() { }
    }

    /// <summary>Blocks keyed by name.</summary>
    public class BlockKeyedCollection : KeyedCollection<string, Block>
    {
        protected override string GetKeyForItem(Block item) => item.Name;
        public bool TryGetValue(string name, out Block block)
        {
            block = name != null && Contains(name) ? this[name] : null;
            return block != null;
        }
    }

    /// <summary>Materials keyed by name.</summary>
    public class MaterialKeyedCollection : KeyedCollection<string, Material>
    {
        protected override string GetKeyForItem(Material item) => item.Name;
        /// <summary>A material with the name of one already held replaces it.</summary>
        protected override void InsertItem(int index, Material item)
        {
            if (item.Name != null && Contains(item.Name)) { var i = IndexOf(this[item.Name]); SetItem(i, item); return; }
            base.InsertItem(index, item);
        }
        public bool TryRemove(string name) => name != null && Remove(name);
        public bool TryGetValue(string name, out Material material)
        {
            material = name != null && Contains(name) ? this[name] : null;
            return material != null;
        }
    }

    public class Camera : IDisposable
    {
        public Point3D Target { get; set; } = new Point3D();
        public double Distance { get; set; } = 100;
        public Quaternion Rotation { get; set; } = new Quaternion();
        public projectionType ProjectionMode { get; set; } = projectionType.Orthographic;
        public double FocalLength { get; set; } = 50;
        public double ZoomFactor { get; set; } = 1;
        public bool Anaglyph3D { get; set; }

        public Camera() { }
        public Camera(Point3D target, double distance, Quaternion rotation, projectionType projection, double focalLength, double zoomFactor)
        {
            Target = (Point3D)target.Clone(); Distance = distance; Rotation = rotation; ProjectionMode = projection; FocalLength = focalLength; ZoomFactor = zoomFactor;
        }

        /// <summary>The eye point, Distance above the target (the stand-in always looks down Z).</summary>
        public Point3D Location => Target + new Vector3D(0, 0, Distance);

        public void Dispose() { }

        internal Camera Copy() => new Camera(Target, Distance, new Quaternion(Rotation.X, Rotation.Y, Rotation.Z, Rotation.W), ProjectionMode, FocalLength, ZoomFactor) { Anaglyph3D = Anaglyph3D };
    }

    public class Grid
    {
        public double Step { get; set; } = 10;
        public Point2D Min { get; set; } = new Point2D(-100, -100);
        public Point2D Max { get; set; } = new Point2D(100, 100);
        public bool Visible { get; set; } = true;
    }

    public class RegenOptions { public bool Async { get; set; } }
}
