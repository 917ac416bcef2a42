/*
 * Answers six model query codes against an ITransactionModel. Undo and redo report through
 * ResultCode whether the step was made, and the two name queries return the undo or redo command
 * names in "List". Both object-selection codes set the model cursor's object. A model of another
 * kind gets no answer at all.
 */
using telrara.Data;
using telrara.Info;
using telrara.Model;
using telrara.Objects;

namespace telrara.Executors
{
    /// <summary> The model's own queries: undo, redo, their command names, and the current object. </summary>
    public class CModelExecutor : CExecutor
    {
        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)CQueryType.UNDO);
            addOperationCode((int)CQueryType.REDO);
            addOperationCode((int)CQueryType.GET_UNDO_COMMAND_NAMES);
            addOperationCode((int)CQueryType.GET_REDO_COMMAND_NAMES);
            addOperationCode((int)CQueryType.SELECT_OBJECT);
            addOperationCode((int)CQueryType.SWITCH_MAP_TO_SINGLE_MAP);
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void execute(IQuery query)
        {
            var model = _model as ITransactionModel;
            // No ResultCode is set here, so the query keeps whatever it had.
            if (model == null)
                return;
            // Only UNDO and REDO can turn this false; every other code, unknown ones included,
            // ends in SUCCESS.
            bool done = true;
            switch ((CQueryType)query.OperationCode)
            {
                case CQueryType.UNDO:
                    done = model.Undo();
                    break;
                case CQueryType.REDO:
                    done = model.Redo();
                    break;
                case CQueryType.GET_UNDO_COMMAND_NAMES:
                    query.setParameter("List", model.GetUndoCommandNames());
                    break;
                case CQueryType.GET_REDO_COMMAND_NAMES:
                    query.setParameter("List", model.GetRedoCommandNames());
                    break;
                case CQueryType.SELECT_OBJECT:
                case CQueryType.SWITCH_MAP_TO_SINGLE_MAP:
                    // A query without "Object" gives null here.
                    model.Cursor.Object = query.getParameter<IObject>("Object");
                    break;
            }
            query.ResultCode = done ? ResultCode.SUCCESS : ResultCode.OPERATION_ERROR;
        }
    }
}
