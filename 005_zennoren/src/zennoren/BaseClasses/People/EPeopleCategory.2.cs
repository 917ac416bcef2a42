namespace zennoren.BaseClasses.People
{
  /// <summary>
  /// Explicit values keep Staff at 0 and Civilian at 1, so saved data and numeric comparisons stay
  /// stable if members are reordered.
  /// </summary>
  public enum EPeopleCategory
  {
    Staff = 0,  
    Civilian = 1
  }
}
