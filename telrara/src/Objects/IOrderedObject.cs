namespace telrara.Objects
{
    /// <summary> An object placed by Order among its siblings (trees, drawing order). </summary>
    public interface IOrderedObject : IObject
    {
        int Order { get; set; }
    }
}
