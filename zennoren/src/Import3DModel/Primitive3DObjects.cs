/*
 * Builds simple placeholder shapes (empty, vertical and horizontal tank cylinders) as Eyeshot
 * meshes and removes them from a shared model again. Each CreateEntiry override first runs its
 * base version, so the previously built entity and its material are disposed before a new mesh is
 * made. The built entity sits in one static field shared by every instance, so building from any
 * object replaces the one last built by any other. EyeShotEntityHelper.Initialize must receive the
 * model before any removal runs, and removals are marshalled to the main thread.
 */
using telrara.Helpers;
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Import3DModel
{
    public class CEmptyPrimitiveObject : IPrimitiveObject
    {
        /// <summary>
        /// Static, so all primitive objects share this single entity slot.
        /// </summary>
        protected static Entity _entity;
        protected string _DisplayName;
        protected string _Category;

        public virtual string MarkerPrimitiveObject_MaterialID
        {
            get { return string.Empty; }
        }

        public string DisplayName
        {
            get { return _DisplayName; }
            set { _DisplayName = value; }
        }

        public string Category
        {
            get { return _Category; }
        }

        public override string ToString()
        {
            return DisplayName;
        }

        public bool IsVisible { get; set; } = true;

        public CEmptyPrimitiveObject():
            base()
        {
            _DisplayName = "Другие объекты";
            _Category = "Other";
        }

        public virtual Entity CreateEntiry()
        {
            // Clears whatever entity is currently held and returns null, so derived overrides
            // start from an empty slot.
            DisposeAndRemove();
            return null;
        }

        public void DisposeAndRemove()
        {
            // Both helpers check for null inside, so an empty slot is tolerated.
            _entity.DisposeAndRemove();
            _entity.DisposeAndRemoveMaterial();
            _entity = null;
        }
    }

    public class CVerticalCylinderPrimitiveObject : CEmptyPrimitiveObject
    {
        public GetDoubleValueDelegate GetR;
        public GetDoubleValueDelegate GetH;

        public double R
        {
            get { return GetR(); }
        }
        public double H
        {
            get { return GetH(); }
        }

        public System.Drawing.Color Color
        {
            // Alpha 127 makes the tank about half transparent.
            get { return System.Drawing.Color.FromArgb(127, 0x00, 0xFE, 0xFE); }
        }

        /// <summary>
        /// Writes the eight raw bytes of the double as sixteen hex digits in BitConverter byte
        /// order, e.g. 1.0 on a little-endian machine gives 000000000000F03F, so IDs match only for
        /// bit-identical dimensions.
        /// </summary>
        protected string DoubleToHEX(double d) => BitConverter.ToString(BitConverter.GetBytes(d)).Replace("-", string.Empty);


        public override string MarkerPrimitiveObject_MaterialID
        {
            get { return $"CylinderV_H_{DoubleToHEX(H)}_R_{DoubleToHEX(R)}"; }
        }

        public CVerticalCylinderPrimitiveObject():
            base()
        {
            _DisplayName = "Вертикальный резервуар";
            _Category= "Apparates";
        }

        public override Entity CreateEntiry()
        {
            base.CreateEntiry();
            // With a zero or negative dimension nothing is built and null is returned, since the
            // base call already emptied the slot.
            if ((R > 0) && (H > 0))
            {
                // 256 segments around the circumference.
                _entity = Mesh.CreateCylinder(R, H, 256);
                _entity.Color = Color;
                _entity.EntityData = "PrimitiveObject";
            }
            return _entity;
        }
    }

    public class CHorizontalCylinderPrimitiveObject : CVerticalCylinderPrimitiveObject
    {
        public override string MarkerPrimitiveObject_MaterialID
        {
            get { return $"CylinderH_H_{DoubleToHEX(H)}_R_{DoubleToHEX(R)}"; }
        }

        public CHorizontalCylinderPrimitiveObject():
            base()
        {
            _DisplayName = "Горизонтальный резервуар";
        }

        public override Entity CreateEntiry()
        {
            base.CreateEntiry();
            // Skips the transform when the base built nothing because of bad dimensions.
            if (_entity != null)
            {
                // A quarter turn about Y lays the cylinder's axis along X.
                _entity.Rotate(Math.PI/2, devDept.Geometry.Vector3D.AxisY);
                // Shifts the body by half its length along X and lifts it by its radius along Z.
                _entity.Translate(-H / 2, 0, R);
            }
            return _entity;
        }
    }

    internal static class EyeShotEntityHelper
    {
        static devDept.Eyeshot.Model Model;
        public static void Initialize(devDept.Eyeshot.Model model) => Model = model;

        public static void DisposeAndRemove(this devDept.Eyeshot.Entities.Entity entity)
        {
            // Blocks the caller until the main thread has finished the removal.
            ThreadHelper.RunInMainThreadWait(() =>
            {
                if (entity != null)
                {
                    Model.Entities.Remove(entity);
                    entity.Dispose();
                }
            });
        }

        public static void DisposeAndRemoveMaterial(this devDept.Eyeshot.Entities.Entity entity)
        {
            ThreadHelper.RunInMainThreadWait(() =>
            {
                if (entity != null && !string.IsNullOrEmpty(entity.MaterialName))
                 if (Model.Materials.Contains(entity.MaterialName))
                 {
                     var _Material = Model.Materials[entity.MaterialName];
                     Model.Materials.Remove(_Material);
                     _Material.Dispose();
                 }
             });
        }
    }
}
