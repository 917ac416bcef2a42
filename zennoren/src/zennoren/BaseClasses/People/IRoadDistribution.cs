namespace zennoren.BaseClasses.People
{
    /// <summary>
    /// People distributed along a road.
    /// </summary>
    public interface IRoadDistribution : IPeopleZoneDistribution
    {
    }
}
