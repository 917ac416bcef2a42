/*
 * Extension methods that turn ESwitchOffMethod values into resource strings and fixed switch-off
 * times, and read an expense-dependent time from an object's property. Values that are not listed
 * make both enum methods throw ArgumentException.
 */
using telrara.Objects;
using System;

namespace zennoren.BaseClasses.Apparates
{


  /// <summary>
  /// Метод перекрытия
  /// </summary>
  public static class ESwitchOffMethodExtensions
  {
    public static string ToLocalizedString(this ESwitchOffMethod me)
    {
      switch (me)
      {
        case ESwitchOffMethod.soManual:
          return Properties.Resources.soManual;
        case ESwitchOffMethod.soAutomatic120:
          return Properties.Resources.soAutomatic120;
        case ESwitchOffMethod.soAutomaticX:
          return Properties.Resources.soAutomaticX;
        case ESwitchOffMethod.soNotDefined:
          return Properties.Resources.soNotDefined;
        case ESwitchOffMethod.soByExpense:
          return Properties.Resources.soByExpense;
      }
      throw new ArgumentException();
    }
    
    /// <summary>
    /// soNotDefined and soByExpense have no fixed time here and throw; the expense-dependent time
    /// is read by SwitchOffTimeByExpense below.
    /// </summary>
    public static double SwitchOffTime(this ESwitchOffMethod me)
    {
      switch (me)
      {
        case ESwitchOffMethod.soManual:
          return 300;
        case ESwitchOffMethod.soAutomatic120:
          return 120;
        case ESwitchOffMethod.soAutomaticX:
          return 3;
      }
      throw new ArgumentException();
    }
  }

  public static class ISwitchableByExpenceExtentions
  {
    /// <summary>
    /// Looks up the time for flow q in the SwitchOffTimeDict property; if that property is missing
    /// or has another type, the as-cast yields null and the call throws NullReferenceException.
    /// </summary>
    public static double SwitchOffTimeByExpense(this ISwitchableByExpence switchableByExpence, double q)=>(switchableByExpence.getProperty("SwitchOffTimeDict") as CDictionaryDoublesProperty).GetDiscreteValueByKey(q);
  }

}
