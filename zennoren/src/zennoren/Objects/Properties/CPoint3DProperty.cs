/*
 * Binds a Point3D to text of the form &quot;X Y Z&quot; and back. parse reads only the first
 * quoted group, needs three space-separated numbers that CCommonFunctions.TryStrToDouble accepts,
 * and returns false without calling setValue on null, empty or unreadable input.
 */
using System;
using telrara.Common;
using telrara.Objects;
using devDept.Geometry;

namespace zennoren.Objects.Properties
{
  public class CPoint3DProperty : CProperty<Point3D>
  {
    public CPoint3DProperty() : base()
    {
      return;
    }

    public CPoint3DProperty(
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
      string point3Dstr = string.Empty;
      // A null point is written as an empty string, which parse answers with false.
      if (_value != null)
      {
        // Stored as "&quot;X Y Z&quot;", with numbers in the current culture format.
        point3Dstr =
          "&quot;"
          + ((Point2D) _value).X.ToString()
          + " "
          + ((Point2D) _value).Y.ToString()
          + " "
          + _value.Z.ToString()
          + "&quot;";
      }
      return point3Dstr;
    }

    /// <summary>
    /// Example: "&amp;quot;1 2 3&amp;quot;" splits into the single item "1 2 3" and yields (1, 2,
    /// 3); an item with fewer than three parts throws IndexOutOfRangeException.
    /// </summary>
    public override bool parse(string str)
    {
      if (!string.IsNullOrEmpty(str))
      {
        string[] items =
          str.Split(new string[] { "&quot;" },
          StringSplitOptions.RemoveEmptyEntries);

        foreach (string item in items)
        {
          Point3D point3D = new Point3D();
          string[] itemComponents = item.Split(' ');

          double tmpValue;
          if (!CCommonFunctions.TryStrToDouble(itemComponents[0], out tmpValue))
            return false;
          ((Point2D) point3D).X = tmpValue;

          if (!CCommonFunctions.TryStrToDouble(itemComponents[1], out tmpValue))
            return false;
          ((Point2D) point3D).Y = tmpValue;

          if (!CCommonFunctions.TryStrToDouble(itemComponents[2], out tmpValue))
            return false;
          point3D.Z = tmpValue;
		  
		  // Returns from inside the loop, so any further quoted groups are ignored.
		  return setValue(point3D);
        }
      }
      return false;
    }
  }
}
