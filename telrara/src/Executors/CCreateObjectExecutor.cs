using telrara.Data;
using telrara.Info;
using telrara.Model;
using telrara.Objects;

namespace telrara.Executors
{
    /// <summary>
    /// CREATE_OBJECT: "ClassName" in; the new object, initialised, added to the model and named
    /// "default name N" where its class numbers its objects, out as "Object".
    /// </summary>
    public class CCreateObjectExecutor : CExecutor
    {
        protected CObjectFactory _factory = new CObjectFactory();

        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)CQueryType.CREATE_OBJECT);
            _factory.initialize();
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void execute(IQuery query)
        {
            var model = _model as ITransactionModel;
            _factory.Model = model;
            var obj = _factory.createObject(new CCreateObjectArgs { ClassName = query.getParameter<string>("ClassName") });
            if (obj == null)
            {
                query.ResultCode = ResultCode.OPERATION_ERROR;
                return;
            }
            if (model != null)
            {
                model.addObject(obj);
                (obj as CObject)?.updateNameIndex();
            }
            query.setParameter("Object", obj);
            query.ResultCode = ResultCode.SUCCESS;
        }
    }
}
