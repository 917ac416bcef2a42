using System.Collections.Generic;
using telrara.Buses;
using telrara.Data;
using telrara.Executors;
using telrara.Model;
using telrara.Objects;

namespace telrara.Instruments
{
    /// <summary>
    /// Creates objects of the classes given by addClassName (through the object factory query)
    /// under findParent(), as one undo step, and makes the last one current.
    /// </summary>
    public class CCreateObjectInstrument : CPushButtonInstrument
    {
        protected readonly List<string> _classNames = new List<string>();
        /// <summary> Set when the last CreateObjects() made nothing (no parent, or a class the factory does not know). </summary>
        protected bool _CreatingCancelled;

        protected void addClassName(string className)
        {
            _classNames.Add(className);
        }

        /// <summary> The parent of the new objects; by default what castToParent makes of the current object. </summary>
        protected virtual IObject findParent()
        {
            return castToParent(getCurrentObject());
        }

        /// <summary> Runs for each new object after it is placed under its parent. </summary>
        protected virtual void afterObjectCreate(IObject obj)
        {
        }

        public override void select()
        {
            if (_model is ITransactionModel model)
                using (CStartTransactionModel.Transaction(model))
                {
                    var objects = CreateObjects();
                    if (objects.Count > 0)
                        model.SetMemento(objects);
                }
            else
                CreateObjects();
        }

        protected virtual List<IObject> CreateObjects()
        {
            var objects = new List<IObject>();
            var parent = findParent();
            _CreatingCancelled = parent == null;
            if (_CreatingCancelled)
                return objects;
            foreach (var className in _classNames)
            {
                var query = MessageBus.sendQuery((int)CQueryType.CREATE_OBJECT, "ClassName", className);
                var obj = query.getParameter<IObject>("Object");
                if (obj == null)
                    continue;
                obj.setParent(parent);
                objects.Add(obj);
                afterObjectCreate(obj);
            }
            _CreatingCancelled = objects.Count == 0;
            if (objects.Count > 0)
            {
                MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                _model.Cursor.Object = objects[objects.Count - 1];
            }
            return objects;
        }
    }
}
