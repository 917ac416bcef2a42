using System.Collections.Generic;
using telrara.Objects;

namespace MementoPattern.Commands
{
    /// <summary>
    /// A property's value before a change. Each execute() puts the kept value back and keeps the
    /// one it replaced, so the same record serves undo and redo.
    /// </summary>
    public class CPropertyValueCommand : ICommand
    {
        private readonly IProperty _property;
        private object _value;

        public CPropertyValueCommand(IProperty property, object value)
        {
            _property = property;
            _value = value;
        }

        public string Name => (_property.LinkedObject?.getName() ?? string.Empty) + ". " + _property.DisplayName;

        public List<IObject> execute()
        {
            var current = _property.getCopyValueAsObject();
            _property.restoreValue(_value);
            _value = current;
            var result = new List<IObject>();
            if (_property.LinkedObject != null)
                result.Add(_property.LinkedObject);
            return result;
        }
    }
}
