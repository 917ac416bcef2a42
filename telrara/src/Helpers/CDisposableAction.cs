using System;

namespace telrara.Helpers
{
    /// <summary> Runs an action once when disposed. </summary>
    public sealed class CDisposableAction : IDisposable
    {
        private Action _action;

        public CDisposableAction(Action action)
        {
            _action = action;
        }

        public void Dispose()
        {
            _action?.Invoke();
            _action = null;
        }
    }
}
