namespace zennoren.BaseClasses.Zones
{
  /// <summary>
  /// Explicit values from 1 to 4 let the class number be used directly; there is no member for 0.
  /// </summary>
  public enum EClutterClass
  {
    cc1 = 1,
    cc2 = 2,
    cc3 = 3,
    cc4 = 4,
  }
}
