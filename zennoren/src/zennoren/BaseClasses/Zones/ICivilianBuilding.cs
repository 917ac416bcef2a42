namespace zennoren.BaseClasses.Zones
{
    /// <summary>
    /// A civilian (residential or public) building.
    /// </summary>
    public interface ICivilianBuilding : IBuilding
    {
    }
}
