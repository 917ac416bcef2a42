// Stand-in for the devDept Eyeshot library (devDept.Eyeshot): the viewport control `Model`, its
// toolbar buttons and work units. Written from the callers in this repository.
// What it does: Model is a plain WPF Control that holds what the code puts into it (entities,
// blocks, materials, camera, grid, toolbar buttons, settings); StartWork runs the work unit's
// DoWork on the calling thread and then raises WorkCompleted, WorkFailed (on an exception) or
// WorkCancelled; screen mapping is a plain orthographic top view (WorldToScreen gives drawing
// positions, screen Y upwards from the bottom; ScreenToPlane and the entity pick functions take
// mouse positions, Y downwards from the top); RenderToBitmap gives a
// blank bitmap of the requested size. What it does not: it draws nothing (the overlay, text and
// render context calls do nothing; DrawOverlay runs only from PaintBackBuffer), Unlock does
// nothing, there is no camera animation or perspective.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
#if !NO_WPF
using System.Windows.Controls;
using System.Windows.Input;
#endif
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot
{
#if NO_WPF
    /// <summary>
    /// Base of the viewport in the build of this stand-in for the tests under Mono, which has no
    /// WPF: the viewport's size members without the WPF control.
    /// </summary>
    public abstract class EnvironmentBase
    {
        public double ActualWidth => 0;
        public double ActualHeight => 0;
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
#else
    /// <summary>Base of the viewport: the render context.</summary>
    public abstract class EnvironmentBase : Control
    {
#endif
        public RenderContextBase renderContext { get; } = new RenderContextBase();
        public actionType ActionMode { get; set; }
    }

    /// <summary>The viewport's work, camera and picking members.</summary>
    public abstract class Environment : EnvironmentBase
    {
        public class DrawSceneParams { public RenderContextBase RenderContext { get; set; } }
        public delegate void WorkCompletedEventHandler(object sender, WorkCompletedEventArgs e);
        public delegate void WorkCancelledEventHandler(object sender, EventArgs e);
        public delegate void WorkFailedEventHandler(object sender, WorkFailedEventArgs e);

        public event WorkCompletedEventHandler WorkCompleted;
        public event WorkCancelledEventHandler WorkCancelled;
        public event WorkFailedEventHandler WorkFailed;

        /// <summary>False: StartWork runs the unit to its end before it returns.</summary>
        public bool IsBusy => false;

        /// <summary>Runs the unit, then raises WorkCompleted, WorkCancelled or WorkFailed.</summary>
        public void StartWork(WorkUnit workUnit)
        {
            try
            {
                workUnit.DoWork();
            }
            catch (Exception ex)
            {
                WorkFailed?.Invoke(this, new WorkFailedEventArgs(workUnit, ex.Message));
                return;
            }
            if (workUnit.Cancelled) WorkCancelled?.Invoke(this, EventArgs.Empty);
            else WorkCompleted?.Invoke(this, new WorkCompletedEventArgs(workUnit));
        }

        public void Unlock(string serialNumber) { }

        public Camera Camera { get; set; } = new Camera();
        public bool AnimateCamera { get; set; }
        public MouseSetting Rotate { get; } = new MouseSetting();
        public MouseSetting Pan { get; } = new MouseSetting();
        public ShortcutKeysSettings ShortcutKeys { get; } = new ShortcutKeysSettings();
        public displayType DisplayMode { get; set; }
        public rendererType Renderer { get; set; }
        public bool AntiAliasing { get; set; }
        public bool AskForAntiAliasing { get; set; }
        public bool AskForHardwareAcceleration { get; set; }
        public waitCursorType WaitCursorMode { get; set; }

        private readonly BackgroundSettings _background = new BackgroundSettings();
        private readonly ViewCubeIcon _viewCube = new ViewCubeIcon();
        private readonly Grid _grid = new Grid();
        public BackgroundSettings GetBackground() => _background;
        public ViewCubeIcon GetViewCubeIcon() => _viewCube;
        public Grid GetGrid() => _grid;
#if !NO_WPF
        public System.Windows.Input.Cursor GetDefaultCursor() => Cursors.Arrow;
#endif

        public void Invalidate() { }
        /// <summary>Runs the overlay pass (DrawOverlay) with the do-nothing render context.</summary>
        public void PaintBackBuffer() => DrawOverlay(new DrawSceneParams { RenderContext = renderContext });
        public void SwapBuffers() { }
        protected virtual void DrawOverlay(DrawSceneParams data) { }
        public void DrawTextOutlined(int x, int y, string text, Font font, Color textColor, Color outlineColor, float outlineWidth, ContentAlignment alignment) { }

        /// <summary>The stand-in always shows the orthographic top view; the view only is stored.</summary>
        public void SetView(viewType view, bool restrictRotation = false, bool ignoreParentModel = false) => View = view;
        public viewType View { get; private set; } = viewType.Top;
        public void AdjustNearAndFarPlanes() { }
        public void SaveView(out Camera camera) => camera = Camera.Copy();
        public void RestoreView(Camera camera) => Camera = camera.Copy();
        public void OrientCamera(Point3D location, Point3D target)
        {
            Camera.Target = (Point3D)target.Clone();
            Camera.Distance = location.DistanceTo(target);
        }

        /// <summary>Zooms in by a percentage (negative zooms out).</summary>
        public void ZoomCamera(int amount) => Camera.ZoomFactor *= Math.Max(0.01, 1 + amount / 100.0);

        // ---- orthographic top view: pixels = (world - target) * ZoomFactor, drawing Y upwards, mouse Y downwards ----
        private double W => ActualWidth > 0 ? ActualWidth : Width > 0 ? Width : 800;
        private double H => ActualHeight > 0 ? ActualHeight : Height > 0 ? Height : 600;

        /// <summary>Screen position of a world point (Z is 0).</summary>
        public Point3D WorldToScreen(Point3D p) => WorldToScreen(p.X, p.Y, p.Z);
        public Point3D WorldToScreen(double x, double y, double z)
            => new Point3D(W / 2 + (x - Camera.Target.X) * Camera.ZoomFactor, H / 2 + (y - Camera.Target.Y) * Camera.ZoomFactor, 0);

        /// <summary>The world point of the plane under a screen position (seen straight down Z).</summary>
        public bool ScreenToPlane(System.Drawing.Point p, Plane plane, out Point3D point)
        {
            double x = Camera.Target.X + (p.X - W / 2) / Camera.ZoomFactor, y = Camera.Target.Y - (p.Y - H / 2) / Camera.ZoomFactor;
            var n = plane.AxisZ;
            if (Math.Abs(n.Z) < 1e-12) { point = null; return false; }
            double z = plane.Origin.Z - (n.X * (x - plane.Origin.X) + n.Y * (y - plane.Origin.Y)) / n.Z;
            point = new Point3D(x, y, z);
            return true;
        }

#if !NO_WPF
        public System.Windows.Point GetMousePosition(MouseEventArgs e) => e.GetPosition(this);
#endif

        /// <summary>Centres the view on the given (or all) entities and scales them into the viewport.</summary>
        public void ZoomFit() => ZoomFit(SceneEntities, false, 0);
        public void ZoomFit(bool selectedOnly, int marginPercent) => ZoomFit(SceneEntities.Where(e => !selectedOnly || e.Selected).ToList(), false, marginPercent);
        public void ZoomFit(IList<Entity> entities, bool selectedOnly, int marginPercent)
        {
            var boxes = entities.Where(e => e.Visible).Select(e => new[] { e.BoxMin, e.BoxMax }).Where(b => b[0] != null).ToList();
            if (boxes.Count == 0) return;
            double x0 = boxes.Min(b => b[0].X), y0 = boxes.Min(b => b[0].Y), x1 = boxes.Max(b => b[1].X), y1 = boxes.Max(b => b[1].Y);
            Camera.Target = new Point3D((x0 + x1) / 2, (y0 + y1) / 2, 0);
            double f = Math.Max(0.05, 1 - marginPercent / 100.0);
            Camera.ZoomFactor = Math.Min(W / Math.Max(x1 - x0, 1e-6), H / Math.Max(y1 - y0, 1e-6)) * f;
        }

        protected abstract IList<Entity> SceneEntities { get; }

        // Mouse rectangle of an entity's box (Y downwards).
        private RectangleF ScreenBox(Entity e)
        {
            Point3D a = e.BoxMin, b = e.BoxMax;
            if (a == null) return RectangleF.Empty;
            Point3D s0 = WorldToScreen(a.X, a.Y, 0), s1 = WorldToScreen(b.X, b.Y, 0);
            return RectangleF.FromLTRB((float)Math.Min(s0.X, s1.X) - 3, (float)(H - Math.Max(s0.Y, s1.Y)) - 3, (float)Math.Max(s0.X, s1.X) + 3, (float)(H - Math.Min(s0.Y, s1.Y)) + 3);
        }

        private bool Pickable(Entity e, bool visibleOnly) => e.Selectable && (!visibleOnly || e.Visible);

        /// <summary>Indices of the entities whose screen box contains the point.</summary>
        public int[] GetAllEntitiesUnderMouseCursor(System.Drawing.Point p, bool visibleOnly = true)
            => Enumerable.Range(0, SceneEntities.Count).Where(i => Pickable(SceneEntities[i], visibleOnly) && ScreenBox(SceneEntities[i]).Contains(p)).ToArray();

        /// <summary>Index of the last-added entity under the point, or -1.</summary>
        public int GetEntityUnderMouseCursor(System.Drawing.Point p, bool visibleOnly = true)
        {
            var all = GetAllEntitiesUnderMouseCursor(p, visibleOnly);
            return all.Length == 0 ? -1 : all.Last();
        }

        public int[] GetAllCrossingEntities(Rectangle rect, bool visibleOnly = true)
            => Enumerable.Range(0, SceneEntities.Count).Where(i => Pickable(SceneEntities[i], visibleOnly) && ScreenBox(SceneEntities[i]).IntersectsWith(rect)).ToArray();

        public int[] GetAllEnclosedEntities(Rectangle rect, bool visibleOnly = true)
            => Enumerable.Range(0, SceneEntities.Count).Where(i => Pickable(SceneEntities[i], visibleOnly) && SceneEntities[i].BoxMin != null && RectangleF.Inflate(rect, 3, 3).Contains(ScreenBox(SceneEntities[i]))).ToArray();

        /// <summary>A blank bitmap of the viewport size times the scale.</summary>
        public Bitmap RenderToBitmap(double scale, bool transparentBackground = false, bool antiAliasing = true)
            => new Bitmap(Math.Max(1, (int)(W * scale)), Math.Max(1, (int)(H * scale)));
        public Bitmap RenderToBitmap(Size size, bool transparentBackground = false, bool antiAliasing = true) => new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
        public Bitmap RenderToBitmap(RectangleF region, Size size, double scale, bool transparentBackground, bool antiAliasing) => RenderToBitmap(size);
    }

    /// <summary>The viewport control: holds the scene and draws nothing.</summary>
    public class Model : Environment
    {
        public Model()
        {
            Blocks = new BlockKeyedCollection();
            Entities = new EntityList(Blocks);
        }

        public EntityList Entities { get; }
        public BlockKeyedCollection Blocks { get; }
        public MaterialKeyedCollection Materials { get; } = new MaterialKeyedCollection();
        public List<ToolBarButton> ToolBarButtons { get; } = new List<ToolBarButton>();
        protected override IList<Entity> SceneEntities => Entities;

        /// <summary>Removes all entities, blocks and materials.</summary>
        public void Clear()
        {
            Entities.Clear(); Blocks.Clear(); Materials.Clear();
        }
    }

    public class MouseSetting
    {
        public bool Enabled { get; set; } = true;
        public Translators.MouseButton MouseButton { get; set; }
    }

    public class ShortcutKeysSettings
    {
        public System.Windows.Forms.Keys DeleteSelection { get; set; }
        public System.Windows.Forms.Keys CopySelection { get; set; }
        public System.Windows.Forms.Keys CutSelection { get; set; }
        public System.Windows.Forms.Keys PasteSelection { get; set; }
        public System.Windows.Forms.Keys SelectAll { get; set; }
        public System.Windows.Forms.Keys GroupSelection { get; set; }
        public System.Windows.Forms.Keys UngroupSelection { get; set; }
        public System.Windows.Forms.Keys InvertSelection { get; set; }
        public System.Windows.Forms.Keys RotateLeft { get; set; }
        public System.Windows.Forms.Keys RotateRight { get; set; }
        public System.Windows.Forms.Keys RotateUp { get; set; }
        public System.Windows.Forms.Keys RotateDown { get; set; }
    }

#if NO_WPF
    public class BackgroundSettings { }
#else
    public class BackgroundSettings { public System.Windows.Media.Color TopColor { get; set; } }
#endif
    public class ViewCubeIcon { public bool Visible { get; set; } = true; }

    /// <summary>
    /// A button of the viewport's toolbar. It is a FrameworkElement so that it can carry an
    /// x:Name in the window's XAML (inside Model.ToolBarButtons) and be found with FindName.
    /// </summary>
#if NO_WPF
    public class ToolBarButton
    {
        public string Name { get; set; }
#else
    public class ToolBarButton : System.Windows.FrameworkElement
    {
#endif
        public delegate void ClickEventHandler(object sender, EventArgs e);
        public event ClickEventHandler Click;

        public enum styleType { PushButton, ToggleButton }
        public styleType ButtonStyle { get; set; } = styleType.PushButton;
        public string ToolTipText { get; set; }
        public bool Pushed { get; set; }
        public bool Enabled { get; set; } = true;

        /// <summary>What a user's click does: a toggle button flips Pushed, then Click is raised.</summary>
        public void PerformClick()
        {
            if (!Enabled) return;
            if (ButtonStyle == styleType.ToggleButton) Pushed = !Pushed;
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A piece of work run by Environment.StartWork.</summary>
    public abstract class WorkUnit
    {
        public bool Cancelled { get; protected set; }
        public abstract void DoWork();
    }

    public class WorkCompletedEventArgs : EventArgs
    {
        public WorkCompletedEventArgs(WorkUnit workUnit) => WorkUnit = workUnit;
        public WorkUnit WorkUnit { get; }
    }

    public class WorkFailedEventArgs : EventArgs
    {
        public WorkFailedEventArgs(WorkUnit workUnit, string error) { WorkUnit = workUnit; Error = error; }
        public WorkUnit WorkUnit { get; }
        public string Error { get; }
    }

    /// <summary>Regeneration of a scene, as a work unit.</summary>
    public class Regeneration : WorkUnit
    {
        private readonly IEnumerable<Entity> _entities;
        public Regeneration(IEnumerable<Entity> entities) => _entities = entities;
        public override void DoWork() { foreach (var e in _entities) e.Regen(null); }
    }
}
