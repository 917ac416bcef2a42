namespace telrara.Objects
{
    /// <summary> An object that can be switched off, which leaves it (and what it carries) out of the calculation. </summary>
    public interface IDeactivatableObject : IObject
    {
        bool IsEnabled { get; set; }
    }
}
