/*
 * Integer property that carries an OptionToValueFunc delegate mapping an integer option to a
 * double; it adds nothing beyond its constructors.
 */
using System;
using telrara.Objects;

namespace zennoren.Objects.Properties
{
  public class CKoefficientProperty : CIntProperty
  {
    public Func<int, double> OptionToValueFunc;

    public CKoefficientProperty()
      : base()
    {
      return;
    }

    public CKoefficientProperty(string name, IObject linkedObject, string fieldName)
      : base(name, linkedObject, fieldName)
    {
      return;
    }
  }
}
