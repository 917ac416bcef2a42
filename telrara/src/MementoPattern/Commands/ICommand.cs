using System.Collections.Generic;
using telrara.Objects;

namespace MementoPattern.Commands
{
    /// <summary> A reversible change: execute() swaps between the two states and returns the objects it touched. </summary>
    public interface ICommand
    {
        string Name { get; }
        List<IObject> execute();
    }
}
