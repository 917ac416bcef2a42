/*
 * Binds a Vector3D to the &quot;X Y Z&quot; text form used by CPoint3DProperty and back. Writing
 * syncs from the bound field first; reading takes the first quoted group only and returns false on
 * null, empty or unreadable input without calling setValue.
 */
using System;
using telrara.Common;
using telrara.Objects;
using devDept.Geometry;

namespace zennoren.Objects.Properties
{
  public class CVector3DProperty : CProperty<Vector3D>
  {
    public CVector3DProperty() : base()
    {
      return;
    }

    public CVector3DProperty(
      string name,
      IObject linkedObject,
      string fieldName
      ) : base(name, linkedObject, fieldName)
    {
      return;
    }

    public override string ToString()
    {
      base.synchronizeField();
      string vector3Dstr = string.Empty;
      // The Point3D cast only serves the null test; a null vector is written as an empty string.
      if ((Point3D)_value != null)
      {
        vector3Dstr =
          "&quot;"
          + ((Point2D)_value).X.ToString()
          + " "
          + ((Point2D)_value).Y.ToString()
          + " "
          + ((Point3D)_value).Z.ToString()
          + "&quot;";
      }
      return vector3Dstr;
    }

    public override bool parse(string str)
    {
      if (!string.IsNullOrEmpty(str))
      {
        string[] items =
          str.Split(new string[] { "&quot;" },
          StringSplitOptions.RemoveEmptyEntries);

        foreach (string item in items)
        {
          // Only the first group is read, because setValue is returned inside the loop; a group
          // with fewer than three parts throws IndexOutOfRangeException.
          Vector3D vector3D = new Vector3D();
          string[] itemComponents = item.Split(' ');

          double tmpValue;
          if (!CCommonFunctions.TryStrToDouble(itemComponents[0], out tmpValue))
            return false;
          ((Point2D)vector3D).X = tmpValue;

          if (!CCommonFunctions.TryStrToDouble(itemComponents[1], out tmpValue))
            return false;
          ((Point2D)vector3D).Y = tmpValue;

          if (!CCommonFunctions.TryStrToDouble(itemComponents[2], out tmpValue))
            return false;
          ((Point3D)vector3D).Z = tmpValue;

          return setValue(vector3D);
        }
      }
      return false;
    }
  }
}
