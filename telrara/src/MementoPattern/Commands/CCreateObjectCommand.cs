using System.Collections.Generic;
using System.Linq;
using telrara.Model;
using telrara.Objects;

namespace MementoPattern.Commands
{
    /// <summary>
    /// Objects that were created (or are about to be deleted). Each execute() removes them from the
    /// model when they are in it, and puts them back under their parents when they are not.
    /// </summary>
    public class CCreateObjectCommand : ICommand
    {
        private readonly List<IObject> _objects;
        private readonly Dictionary<IObject, IObject> _parents = new Dictionary<IObject, IObject>();
        private readonly ITransactionModel _model;

        public CCreateObjectCommand(IEnumerable<IObject> objects)
        {
            _objects = objects.Where(o => o != null).ToList();
            _model = _objects.Select(o => o.Model).FirstOrDefault(m => m != null);
            rememberParents();
        }

        public string Name => string.Join(", ", _objects.Select(o => o.getName()));

        private void rememberParents()
        {
            _parents.Clear();
            foreach (var obj in _objects)
                _parents[obj] = obj.getParent();
        }

        public List<IObject> execute()
        {
            if (_model == null)
                return new List<IObject>();
            if (_objects.Any(o => _model.containsObject(o)))
            {
                rememberParents();
                _model.removeObjects(_objects);
            }
            else
            {
                foreach (var obj in _objects)
                {
                    obj.Model = _model;
                    _model.addObject(obj);
                    if (_parents.TryGetValue(obj, out var parent) && parent != null)
                        obj.setParent(parent);
                }
            }
            return _objects.ToList();
        }
    }
}
