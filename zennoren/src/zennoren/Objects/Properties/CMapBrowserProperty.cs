/*
 * String property with no added behavior; CMapBitmap uses it for its Url and looks it up by type
 * before building the map picture.
 */
using telrara.Objects;

namespace zennoren.Objects.Properties
{
  public class CMapBrowserProperty : CProperty<string>
  {
    public CMapBrowserProperty()
      : base()
    { }

    public CMapBrowserProperty(string name, IObject linkedObject, string fieldName)
      : base(name, linkedObject, fieldName)
    { }
  }
}
