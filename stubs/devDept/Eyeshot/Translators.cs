// Stand-in for the devDept Eyeshot library (devDept.Eyeshot.Translators, devDept.Eyeshot.Triangulation):
// file readers and writers as work units. Written from the callers in this repository.
// What they do: ReadOBJ reads Wavefront OBJ vertices and faces (polygons as triangle fans;
// one Mesh per object/group/material run; `mtllib` materials with their Kd colour) and WriteOBJ
// writes the meshes of a Model with their materials (.obj + .mtl); ReadSTL reads ASCII and
// binary STL into one Mesh; ReadASC reads "x y z" text lines into a PointCloud.
// What they do not: ReadLAS, Read3DS and BallPivoting throw NotSupportedException from DoWork,
// which Model.StartWork reports through WorkFailed.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot.Translators
{
    public abstract class ReadFileAsync : WorkUnit
    {
        protected ReadFileAsync(string fileName) => FileName = fileName;
        public string FileName { get; }
        public Entity[] Entities { get; protected set; }
        /// <summary>True when the file was read.</summary>
        public bool Result { get; protected set; }

        public override void DoWork()
        {
            Result = false;
            Read();
            Result = true;
        }

        protected abstract void Read();

        public void RotateEverythingAroundX(double angle)
        {
            foreach (var e in Entities ?? new Entity[0]) e.Rotate(angle, Vector3D.AxisX);
        }

        public void AddToScene(Model model)
        {
            foreach (var e in Entities ?? new Entity[0]) model.Entities.Add(e);
        }

        protected Stream Open() => File.OpenRead(FileName);
        protected static double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);
    }

    public abstract class ReadFileAsyncWithMaterials : ReadFileAsync
    {
        protected ReadFileAsyncWithMaterials(string fileName) : base(fileName) { }
        public List<Material> Materials { get; } = new List<Material>();
    }

    public class ReadOBJ : ReadFileAsyncWithMaterials
    {
        public ReadOBJ(string fileName) : base(fileName) { }

        protected override void Read()
        {
            var all = new List<Point3D>();
            var meshes = new List<(string mat, List<Point3D> v, List<IndexTriangle> t, Dictionary<int, int> map)>();
            bool fresh = true; string material = null;
            foreach (var raw in File.ReadAllLines(FileName))
            {
                var t = raw.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0 || t[0].StartsWith("#")) continue;
                switch (t[0])
                {
                    case "v": all.Add(new Point3D(D(t[1]), D(t[2]), t.Length > 3 ? D(t[3]) : 0)); break;
                    case "o": case "g": fresh = true; break;
                    case "usemtl": material = t.Length > 1 ? t[1] : null; fresh = true; break;
                    case "mtllib": ReadMtl(Path.Combine(Path.GetDirectoryName(FileName) ?? "", string.Join(" ", t.Skip(1)))); break;
                    case "f":
                        if (fresh) { meshes.Add((material, new List<Point3D>(), new List<IndexTriangle>(), new Dictionary<int, int>())); fresh = false; }
                        var m = meshes[meshes.Count - 1];
                        var ids = t.Skip(1).Select(s =>
                        {
                            int i = int.Parse(s.Split('/')[0], CultureInfo.InvariantCulture);
                            i = i < 0 ? all.Count + i : i - 1;
                            if (!m.map.TryGetValue(i, out var k)) { m.map[i] = k = m.v.Count; m.v.Add((Point3D)all[i].Clone()); }
                            return k;
                        }).ToList();
                        for (int j = 1; j + 1 < ids.Count; j++) m.t.Add(new IndexTriangle(ids[0], ids[j], ids[j + 1]));
                        break;
                }
            }
            Entities = meshes.Select(m => (Entity)new Mesh(m.v, m.t) { MaterialName = m.mat }).ToArray();
        }

        private void ReadMtl(string path)
        {
            if (!File.Exists(path)) return;
            Material m = null;
            foreach (var raw in File.ReadAllLines(path))
            {
                var t = raw.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0) continue;
                if (t[0] == "newmtl") Materials.Add(m = new Material(string.Join(" ", t.Skip(1)), Color.White));
                else if (t[0] == "Kd" && m != null && t.Length >= 4)
                    m.Diffuse = m.Ambient = Color.FromArgb(C(t[1]), C(t[2]), C(t[3]));
            }
        }

        private static int C(string s) => Math.Max(0, Math.Min(255, (int)Math.Round(D(s) * 255)));
    }

    public class ReadSTL : ReadFileAsync
    {
        private readonly Stream _stream;
        public ReadSTL(string fileName) : base(fileName) { }
        public ReadSTL(Stream stream) : base(null) => _stream = stream;

        protected override void Read()
        {
            byte[] data;
            if (_stream != null) { var ms = new MemoryStream(); _stream.CopyTo(ms); data = ms.ToArray(); }
            else data = File.ReadAllBytes(FileName);
            var pts = new List<Point3D>();
            bool binary = data.Length >= 84 && 84 + 50L * BitConverter.ToUInt32(data, 80) == data.Length;
            if (binary)
            {
                for (int i = 0, n = (int)BitConverter.ToUInt32(data, 80); i < n; i++)
                    for (int k = 0; k < 3; k++)
                    {
                        int o = 84 + 50 * i + 12 + 12 * k;
                        pts.Add(new Point3D(BitConverter.ToSingle(data, o), BitConverter.ToSingle(data, o + 4), BitConverter.ToSingle(data, o + 8)));
                    }
            }
            else
            {
                foreach (var line in Encoding.ASCII.GetString(data).Split('\n'))
                {
                    var t = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (t.Length == 4 && t[0] == "vertex") pts.Add(new Point3D(D(t[1]), D(t[2]), D(t[3])));
                }
            }
            var tris = Enumerable.Range(0, pts.Count / 3).Select(i => new IndexTriangle(3 * i, 3 * i + 1, 3 * i + 2));
            Entities = pts.Count < 3 ? new Entity[0] : new Entity[] { new Mesh(pts.Take(pts.Count / 3 * 3), tris) };
        }
    }

    public class ReadASC : ReadFileAsync
    {
        public ReadASC(string fileName) : base(fileName) { }

        protected override void Read()
        {
            var pts = new List<Point3D>();
            foreach (var line in File.ReadAllLines(FileName))
            {
                var t = line.Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length >= 3 && double.TryParse(t[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                    && double.TryParse(t[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y)
                    && double.TryParse(t[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var z))
                    pts.Add(new Point3D(x, y, z));
            }
            Entities = new Entity[] { new PointCloud(pts) };
        }
    }

    public class ReadLAS : ReadFileAsync
    {
        public enum formatType { all }
        /// <summary>
        /// The format argument is ignored in this stub, and Read always throws, whereas the
        /// library's ReadLAS loads the LAS point data into its Entities.
        /// </summary>
        public ReadLAS(string fileName, formatType format) : base(fileName) { }
        protected override void Read() => throw new NotSupportedException("LAS files cannot be read by this build.");
    }

    public class Read3DS : ReadFileAsyncWithMaterials
    {
        public Read3DS(string fileName) : base(fileName) { }
        protected override void Read() => throw new NotSupportedException("3DS files cannot be read by this build.");
    }

    /// <summary>What to write: the model's entities (meshes) and materials.</summary>
    public class WriteParamsWithMaterials
    {
        public WriteParamsWithMaterials(Model model, bool selectedOnly = false)
        {
            Entities = model.Entities.Where(e => !selectedOnly || e.Selected).ToList();
            Materials = model.Materials.ToList();
        }
        public List<Entity> Entities { get; }
        public List<Material> Materials { get; }
    }

    public abstract class WriteFileAsync : WorkUnit
    {
        protected WriteFileAsync(string fileName) => FileName = fileName;
        public string FileName { get; }
    }

    public class WriteOBJ : WriteFileAsync
    {
        private readonly WriteParamsWithMaterials _params;
        public WriteOBJ(WriteParamsWithMaterials data, string fileName) : base(fileName) => _params = data;

        public override void DoWork()
        {
            var ci = CultureInfo.InvariantCulture;
            var sb = new StringBuilder();
            string mtl = Path.ChangeExtension(FileName, ".mtl");
            if (_params.Materials.Count > 0) sb.AppendLine("mtllib " + Path.GetFileName(mtl));
            int baseIndex = 1, n = 0;
            foreach (var m in _params.Entities.OfType<Mesh>())
            {
                sb.AppendLine("o mesh" + n++);
                foreach (var v in m.Vertices) sb.AppendLine(string.Format(ci, "v {0} {1} {2}", v.X, v.Y, v.Z));
                if (!string.IsNullOrEmpty(m.MaterialName)) sb.AppendLine("usemtl " + m.MaterialName);
                foreach (var t in m.Triangles) sb.AppendLine($"f {t.V1 + baseIndex} {t.V2 + baseIndex} {t.V3 + baseIndex}");
                baseIndex += m.Vertices.Length;
            }
            File.WriteAllText(FileName, sb.ToString());
            if (_params.Materials.Count > 0)
                File.WriteAllText(mtl, string.Concat(_params.Materials.Select(m =>
                    string.Format(ci, "newmtl {0}\nKd {1:0.###} {2:0.###} {3:0.###}\n", m.Name, m.Diffuse.R / 255.0, m.Diffuse.G / 255.0, m.Diffuse.B / 255.0))));
        }
    }

    /// <summary>
    /// A mouse button with modifier keys, for the viewport's Rotate/Pan settings. It sits in this
    /// namespace so that files importing devDept.Eyeshot together with System.Windows.Input keep
    /// a single `MouseButton`.
    /// </summary>
    public class MouseButton
    {
        public MouseButton(mouseButtonsZPR button, modifierKeys modifier) { Button = button; ModifierKeys = modifier; }
        public mouseButtonsZPR Button { get; }
        public modifierKeys ModifierKeys { get; }
    }
}

namespace devDept.Eyeshot.Triangulation
{
    /// <summary>Surface reconstruction from a point cloud: not available in this build.</summary>
    public class BallPivoting : WorkUnit
    {
        /// <summary>
        /// The cloud is ignored in this stub and Result is never set, so it stays null; the
        /// library's BallPivoting builds a Mesh from the cloud's points and returns it in Result.
        /// </summary>
        public BallPivoting(PointCloud cloud) { }
        public Entities.Mesh Result { get; private set; }
        public override void DoWork() => throw new NotSupportedException("Ball pivoting is not available in this build.");
    }
}
