namespace zennoren.BaseClasses.Zones
{
  /// <summary>
  /// UserDefined (3) means the ground properties are entered by hand rather than taken from a
  /// preset type.
  /// </summary>
  public enum EGroundType
  {
    RawGround = 0,      // оголенный грунт
    ClearGround = 1,    // чистая грунтовая поверхность (обработанная грунтовая поверхность)
    Concrete = 2,       // бетонное покрытие
	  UserDefined = 3,
  }
}
