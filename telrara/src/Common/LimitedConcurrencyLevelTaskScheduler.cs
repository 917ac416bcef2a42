using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace telrara.Common
{
    /// <summary> Runs tasks on the thread pool with at most the given number running at once. </summary>
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// This is true only on this scheduler's workers, and inlining is allowed only there.
        /// </summary>
        [ThreadStatic]
        private static bool _isWorkerThread;
        private readonly LinkedList<Task> _tasks = new LinkedList<Task>();
        private readonly int _maxDegreeOfParallelism;
        private int _running;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1)
                throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public override int MaximumConcurrencyLevel => _maxDegreeOfParallelism;

        protected override void QueueTask(Task task)
        {
            lock (_tasks)
            {
                _tasks.AddLast(task);
                // At the limit the task only waits in the list, and a running worker takes it
                // later.
                if (_running >= _maxDegreeOfParallelism)
                    return;
                _running++;
            }
            // UnsafeQueueUserWorkItem does not carry the caller's execution context to the worker.
            ThreadPool.UnsafeQueueUserWorkItem(_ => work(), null);
        }

        private void work()
        {
            _isWorkerThread = true;
            try
            {
                while (true)
                {
                    Task task;
                    lock (_tasks)
                    {
                        if (_tasks.Count == 0)
                        {
                            // The count drops under the same lock that saw the list empty. A task
                            // queued right after therefore starts a new worker and is not left
                            // waiting.
                            _running--;
                            return;
                        }
                        task = _tasks.First.Value;
                        _tasks.RemoveFirst();
                    }
                    // The task runs outside the lock so other threads can queue meanwhile.
                    TryExecuteTask(task);
                }
            }
            finally
            {
                _isWorkerThread = false;
            }
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (!_isWorkerThread)
                return false;
            // A queued task runs inline only if it could be taken out of the list, so it never
            // runs twice.
            if (taskWasPreviouslyQueued && !TryDequeue(task))
                return false;
            return TryExecuteTask(task);
        }

        protected override bool TryDequeue(Task task)
        {
            lock (_tasks)
                return _tasks.Remove(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_tasks)
                return _tasks.ToArray();
        }
    }
}
