namespace telrara.Objects.Attributes
{
    /// <summary> Display places for DisplayIndex. </summary>
    public enum EDisplayIndex
    {
        _300_ThreeDModelView = 300,
    }
}
