namespace telrara.Utils
{
    /// <summary> The state of a long operation: title, message, percent done, time-out. </summary>
    public interface IProgressInfo
    {
        string Title { get; set; }
        string Message { get; set; }
        int Procent { get; set; }
        int Timeout { get; set; }
    }
}
