/*
 * Stores a 3-D camera as editable object properties, so a view can be kept with the model and
 * restored. SetCamera copies an Eyeshot camera into these properties through the public setters,
 * storing the rotation quaternion as X, Y, Z and W and the projection type as an int. GetCamera
 * rebuilds a new camera from the stored values, so the two methods form the save and restore path.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Objects;
using telrara.Objects.Attributes;
using telrara.Objects.Properties;
using devDept.Geometry;
using zennoren.Objects.Properties;
using System.Drawing;
using Eyeshot = devDept.Eyeshot;


namespace zennoren.Objects
{
    [DisplayIndex((int)EDisplayIndex._300_ThreeDModelView)]
    [CanCreate(false)]
    /// <summary>Класс для хранения настроек 3-D камеры </summary>
    public class CGraphicModelViewObject: CObject, IGraphicModelViewObject
    {
        private bool _Is2DView;

        private Point3D _Target = Point3D.Origin;
        private double _Distance = 617.10100716628341;
        private double _X = 0.12940952255126034;
        private double _Y = 0.2241438680420134;
        private double _Z = 0.4829629131445341;
        private double _W = 0.8365163037378079;
        private int _ProjectionMode = 1;
        private double _FocalLength = 40;
        private double _ZoomFactor = 1;
        private bool _Anaglyph3D;

        /// <summary>
        /// Each setter goes through setPropertyValue rather than writing its field, and it passes a
        /// name that must match a property registered in initialize.
        /// </summary>
        public bool Is2DView
        {
            get { return _Is2DView; }
            set { setPropertyValue("Is2DView", value); }
        }

        public Point3D Target
        {
            get { return _Target; }
            set { setPropertyValue("Target", value); }
        }

        public double Distance
        {
            get { return _Distance; }
            set { setPropertyValue("Distance", value); }
        }

        public double X
        {
            get { return _X; }
            set { setPropertyValue("X", value); }
        }

        public double Y
        {
            get { return _Y; }
            set { setPropertyValue("Y", value); }
        }

        public double Z
        {
            get { return _Z; }
            set { setPropertyValue("Z", value); }
        }

        public double W
        {
            get { return _W; }
            set { setPropertyValue("W", value); }
        }

        public int ProjectionMode
        {
            get { return _ProjectionMode; }
            set { setPropertyValue("ProjectionMode", value); }
        }

        public double FocalLength
        {
            get { return _FocalLength; }
            set { setPropertyValue("FocalLength", value); }
        }

        public double ZoomFactor
        {
            get { return _ZoomFactor; }
            set { setPropertyValue("ZoomFactor", value); }
        }

        public bool Anaglyph3D
        {
            get { return _Anaglyph3D; }
            set { setPropertyValue("Anaglyph3D", value); }
        }

        /// <summary>
        /// Builds a fresh Camera on each call and casts ProjectionMode back to projectionType.
        /// Is2DView and Anaglyph3D are not passed to the constructor.
        /// </summary>
        public Eyeshot.Camera GetCamera()
        {
            return new Eyeshot.Camera(Target, Distance, new Quaternion(X, Y, Z, W), (devDept.Graphics.projectionType)ProjectionMode, FocalLength, ZoomFactor);
        }

        /// <summary>
        /// Assigns every value through the property setters, so each one becomes a separate
        /// property change.
        /// </summary>
        public void SetCamera(Eyeshot.Camera camera)
        {
            Target = camera.Target;
            Distance = camera.Distance;
            X = camera.Rotation.X;
            Y = camera.Rotation.Y;
            Z = camera.Rotation.Z;
            W = camera.Rotation.W;
            ProjectionMode = (int)camera.ProjectionMode;
            FocalLength = camera.FocalLength;
            ZoomFactor = camera.ZoomFactor;
            Anaglyph3D = camera.Anaglyph3D;
        }
        #region "Переопределенные методы CObject"

        /// <summary>
        /// Registers each property against the private field named in its third argument. These
        /// first-argument names are the ones the public setters pass to setPropertyValue.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            addProperty(new CBoolProperty("Is2DView", this, "_Is2DView"));
            addProperty(new CPoint3DProperty("Target", this, "_Target"));
            addProperty(new CDoubleProperty("Distance", this, "_Distance"));
            addProperty(new CDoubleProperty("X", this, "_X"));
            addProperty(new CDoubleProperty("Y", this, "_Y"));
            addProperty(new CDoubleProperty("Z", this, "_Z"));
            addProperty(new CDoubleProperty("W", this, "_W"));
            addProperty(new CIntProperty("ProjectionMode", this, "_ProjectionMode"));
            addProperty(new CDoubleProperty("FocalLength", this, "_FocalLength"));
            addProperty(new CDoubleProperty("ZoomFactor", this, "_ZoomFactor"));
            addProperty(new CBoolProperty("Anaglyph3D", this, "_Anaglyph3D"));
        }

        public override void afterLoad()
        {
            base.afterLoad();           
        }

        /// <summary>
        /// A fixed, unlocalised name, unlike the resource-based names of the section classes.
        /// </summary>
        public override string getDefaultName()
        {
            return "GraphicModelViewObject";
        }

        public override bool isCreatable()
        {
            return true;
        }

        #endregion "Переопределенные методы CObject"

    }
}
