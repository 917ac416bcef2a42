/*
 * Declares a parameterless delegate returning double, and ICylinderPrimitiveObject, an
 * IPrimitiveObject with settable R and H.
 */
namespace Import3DModel;

public delegate double GetDoubleValueDelegate();

public interface ICylinderPrimitiveObject : IPrimitiveObject
{
    public double R { get; set; }
    public double H { get; set; }
}
