using System.Collections.Generic;
using telrara.Buses;
using telrara.Model;

namespace telrara.Executors
{
    /// <summary>
    /// Handles the queries whose codes it registers in initialize(); CMainController creates every
    /// creatable executor, gives it the model and registers it on the MessageBus.
    /// </summary>
    public abstract class CExecutor
    {
        private readonly HashSet<int> _operationCodes = new HashSet<int>();

        protected IModel _model;

        public IModel Model
        {
            get => _model;
            set => _model = value;
        }

        public virtual void initialize()
        {
            MessageBus.registerExecutor(this);
        }

        public virtual bool isCreatable()
        {
            return false;
        }

        public abstract void execute(IQuery query);

        protected void addOperationCode(int code)
        {
            _operationCodes.Add(code);
        }

        public bool isOperationCodeRegistered(int code)
        {
            return _operationCodes.Contains(code);
        }
    }
}
