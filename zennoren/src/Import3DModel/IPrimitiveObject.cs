/*
 * Contract for a primitive that builds an Eyeshot Entity, exposes its material ID, name, category
 * and settable visibility, and removes itself.
 */
using devDept.Eyeshot.Entities;

namespace Import3DModel
{
    public interface IPrimitiveObject
    {
        public string MarkerPrimitiveObject_MaterialID { get; }

        public string DisplayName { get; }

        public Entity CreateEntiry();

        public void DisposeAndRemove();

        public string Category { get; }

        public bool IsVisible { get; set; }
    }
}
