using System;

namespace telrara.Model
{
    /// <summary> using (CStartTransactionModel.Transaction(model)) { ... } makes the edits inside one undo step. </summary>
    public static class CStartTransactionModel
    {
        public static IDisposable Transaction(ITransactionModel model)
        {
            return new TransactionScope(model);
        }

        /// <summary> A model without undo gets no transaction. </summary>
        public static IDisposable Transaction(IModel model)
        {
            return new TransactionScope(model as ITransactionModel);
        }

        private sealed class TransactionScope : IDisposable
        {
            private ITransactionModel _model;

            public TransactionScope(ITransactionModel model)
            {
                _model = model;
                _model?.beginTransaction();
            }

            public void Dispose()
            {
                _model?.endTransaction();
                _model = null;
            }
        }
    }
}
