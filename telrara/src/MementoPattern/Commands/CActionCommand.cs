using System;
using System.Collections.Generic;
using telrara.Objects;

namespace MementoPattern.Commands
{
    /// <summary> Runs an action on undo and on redo (e.g. a recalculation after the other records). </summary>
    public class CActionCommand : ICommand
    {
        private readonly Action _action;

        public CActionCommand(Action action)
        {
            _action = action;
        }

        public string Name => string.Empty;

        public List<IObject> execute()
        {
            _action();
            return new List<IObject>();
        }
    }
}
