using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Executors;

namespace telrara.Buses
{
    /// <summary>
    /// Process-wide bus: int-coded messages reach their subscribers; queries reach every executor
    /// that registered the query's operation code.
    /// </summary>
    public static class MessageBus
    {
        private static readonly Dictionary<int, List<Action<object>>> _subscribers = new Dictionary<int, List<Action<object>>>();
        private static readonly List<CExecutor> _executors = new List<CExecutor>();

        public static Action<object> subscribeToMessage(int code, Action<object> handler)
        {
            lock (_subscribers)
            {
                if (!_subscribers.TryGetValue(code, out var list))
                    _subscribers[code] = list = new List<Action<object>>();
                list.Add(handler);
            }
            return handler;
        }

        public static void unsubscribeFromMessage(int code, object handler)
        {
            lock (_subscribers)
                if (_subscribers.TryGetValue(code, out var list))
                    list.Remove(handler as Action<object>);
        }

        public static void sendMessage(int code, object arg = null)
        {
            Action<object>[] handlers;
            lock (_subscribers)
            {
                if (!_subscribers.TryGetValue(code, out var list))
                    return;
                handlers = list.ToArray();
            }
            foreach (var handler in handlers)
                handler(arg);
        }

        /// <summary>
        /// One executor of a class is registered at a time: a new one replaces the one before, whose
        /// message handlers go with it.
        /// </summary>
        public static void registerExecutor(CExecutor executor)
        {
            List<CExecutor> replaced;
            lock (_executors)
            {
                replaced = _executors.Where(e => e.GetType() == executor.GetType()).ToList();
                _executors.RemoveAll(replaced.Contains);
                _executors.Add(executor);
            }
            lock (_subscribers)
                foreach (var list in _subscribers.Values)
                    list.RemoveAll(h => replaced.Contains(h.Target));
        }

        /// <summary> Hands the query to every registered executor of its code, in registration order. </summary>
        public static IQuery sendQuery(IQuery query)
        {
            CExecutor[] executors;
            lock (_executors)
                executors = _executors.Where(e => e.isOperationCodeRegistered(query.OperationCode)).ToArray();
            foreach (var executor in executors)
                executor.execute(query);
            return query;
        }

        public static IQuery sendQuery(int code, string parameterName = null, object parameterValue = null)
        {
            return sendQuery(new CQuery(code, parameterName, parameterValue));
        }

        public static IQuery sendQueryInMainThread(IQuery query)
        {
            Helpers.ThreadHelper.RunInMainThreadWait(() => sendQuery(query));
            return query;
        }
    }
}
