/*
 * Binds a list of Point3D to a run of quoted "X Y Z" groups and back, using the same per-point
 * format as CPoint3DProperty. parse builds the whole list before calling setValue once, so a bad
 * group rejects the entire string. The property is hidden for group objects, and copies are made
 * through CloneListContent.
 */
using System;
using System.Collections.Generic;
using telrara.Common;
using telrara.Objects;
using devDept.Geometry;

namespace zennoren.Objects.Properties
{
  public class CPoints3DProperty : CProperty<List<Point3D>>
  {
    public CPoints3DProperty()
      : base()
    {
      return;
    }

    public CPoints3DProperty(
      string name,
      IObject linkedObject,
      string fieldName
      ) : base(name, linkedObject, fieldName)
    {
      return;
    }

    /// <summary>
    /// Syncs with the bound field, then returns what CloneListContent produces for the list.
    /// </summary>
    public override object getCopyValueAsObject()
    {
      this.synchronizeField();

      return _value.CloneListContent();
    }

    public override string ToString()
    {
      base.synchronizeField();
      // An empty list is written as an empty string, which parse turns back into an empty list;
      // _value itself must not be null.
      if (_value.Count == 0)
      {
        return string.Empty;
      }

      string point3DsStr = "";
      foreach (Point3D point3D in _value)
      {
        string point3Dstr =
          "&quot;"
          + ((Point2D)point3D).X.ToString()
          + " "
          + ((Point2D)point3D).Y.ToString()
          + " "
          + point3D.Z.ToString()
          + "&quot;";

        // Groups are joined with no separator, e.g. &quot;1 2 3&quot;&quot;4 5 6&quot;; parse
        // relies on RemoveEmptyEntries to drop the empty items between adjacent markers.
        point3DsStr += point3Dstr;
      }

      return point3DsStr;
    }

    public override bool parse(string str)
    {
      var points3D = new List<Point3D>();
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
          // A bad number in any group returns false before setValue, so none of the points already
          // read are stored.
          if (!CCommonFunctions.TryStrToDouble(itemComponents[0], out tmpValue))
            return false;
          ((Point2D)point3D).X = tmpValue;

          if (!CCommonFunctions.TryStrToDouble(itemComponents[1], out tmpValue))
            return false;
          ((Point2D)point3D).Y = tmpValue;

          if (!CCommonFunctions.TryStrToDouble(itemComponents[2], out tmpValue))
            return false;
          point3D.Z = tmpValue;

          points3D.Add(point3D);
        }
      }
		
      return setValue(points3D);
    }
    
    public override bool IsVisibleForGroupObject => false;
  }
}
