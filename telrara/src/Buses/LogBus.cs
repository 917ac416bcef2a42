/*
 * Appends log lines to one shared in-memory list, each prefixed with the local time in the "u"
 * sortable format and the priority; adding and clearing take the same lock, so several threads may
 * call them.
 */
using System;
using System.Collections.Generic;
using telrara.Info;

namespace telrara.Buses
{
    /// <summary> The run's log: records with their priority and time. </summary>
    public static class LogBus
    {
        private static readonly List<string> _records = new List<string>();

        public static void addRecord(MessagePriority priority, string message)
        {
            lock (_records)
                _records.Add(string.Format("{0:u} {1}: {2}", DateTime.Now, priority, message));
        }

        public static void clearLog()
        {
            lock (_records)
                _records.Clear();
        }
    }
}
