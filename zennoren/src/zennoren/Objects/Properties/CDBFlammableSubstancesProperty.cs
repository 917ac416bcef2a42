/*
 * Link property for a substance: the edit field is 200 wide, the property is hidden for group
 * objects, and its formatted text is the linked SubstanceName, or an empty string when the value
 * is null or not an ISubstance.
 */
using zennoren.BaseClasses;
using telrara.Objects;

namespace zennoren.Objects.Properties
{
  public class CDBFlammableSubstancesProperty : CLinkProperty
  {
    public delegate void OpenDB();
    public OpenDB OpenDBDelegate;

    public CDBFlammableSubstancesProperty() : base()
    {
      base.WidthEditField = 200;
    }

    public CDBFlammableSubstancesProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
    {
      base.WidthEditField = 200;
    }

    public override bool IsVisibleForGroupObject => false;

    public override string ToFormattedString()
    {
      var substance = _value as ISubstance;
      return substance != null ? substance.SubstanceName : string.Empty;
    }
  }
}
