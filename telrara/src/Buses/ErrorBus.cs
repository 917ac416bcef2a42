/*
 * Routes errors into LogBus, so each error becomes a log record with its priority and clearing
 * errors clears that log.
 */
using telrara.Info;

namespace telrara.Buses
{
    public static class ErrorBus
    {
        public static void addError(MessagePriority priority, string message)
        {
            LogBus.addRecord(priority, message);
        }

        public static void clearLog()
        {
            LogBus.clearLog();
        }
    }
}
