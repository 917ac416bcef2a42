/*
 * Severity of a log record: information, warning or error.
 */
namespace telrara.Info
{
    public enum MessagePriority
    {
        Info,
        Warning,
        Error,
    }
}
