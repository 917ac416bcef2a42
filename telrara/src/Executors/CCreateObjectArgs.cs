namespace telrara.Executors
{
    /// <summary> What the object factory is asked to create. </summary>
    public class CCreateObjectArgs
    {
        public string ClassName { get; set; }
    }
}
