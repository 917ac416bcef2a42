using System.Collections.Generic;
using MementoPattern.Commands;
using telrara.Objects;

namespace MementoPattern
{
    /// <summary>
    /// An undo record: a command that swaps the model between the state before and after a change.
    /// Each call of restore() swaps once, so the same record serves undo and redo.
    /// </summary>
    public class CMemento
    {
        private readonly ICommand _command;

        public CMemento(ICommand command)
        {
            _command = command;
        }

        public string Name => _command.Name;

        /// <summary> Swaps the state; returns the objects it changed. </summary>
        public List<IObject> restore()
        {
            return _command.execute();
        }
    }
}
