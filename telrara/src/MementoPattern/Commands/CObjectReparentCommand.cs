using System.Collections.Generic;
using telrara.Objects;

namespace MementoPattern.Commands
{
    /// <summary> Remembers an object's parent; each execute() swaps the remembered parent and the current one. </summary>
    public class CObjectReparentCommand : ICommand
    {
        private readonly IObject _object;
        private IObject _parent;

        public CObjectReparentCommand(IObject obj)
        {
            _object = obj;
            _parent = obj.getParent();
        }

        public string Name => _object.getName();

        public List<IObject> execute()
        {
            var current = _object.getParent();
            _object.setParent(_parent);
            _parent = current;
            return new List<IObject> { _object };
        }
    }
}
