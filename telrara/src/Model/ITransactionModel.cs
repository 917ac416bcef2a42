using System.Collections.Generic;
using MementoPattern;
using telrara.Objects;

namespace telrara.Model
{
    /// <summary> A model whose changes are recorded for undo and redo, grouped by transaction. </summary>
    public interface ITransactionModel : IModel
    {
        void SetMemento(ICaretaker caretaker);
        /// <summary> Records that these objects were created. </summary>
        void SetMemento(List<IObject> createdObjects);
        void beginTransaction();
        void endTransaction();
        bool Undo();
        bool Redo();
        List<string> GetUndoCommandNames();
        List<string> GetRedoCommandNames();
    }
}
