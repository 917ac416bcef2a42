/*
 * Exposes one static NLog logger, named after this class, for shared use.
 */
using NLog;

namespace zennoren
{
    public static class NLogRiskLogger
    {
        public static Logger Logger = LogManager.GetCurrentClassLogger();


    }
}
