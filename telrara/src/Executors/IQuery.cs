using telrara.Info;

namespace telrara.Executors
{
    /// <summary> A query as its executor sees it: the code, named parameters both ways and the result. </summary>
    public interface IQuery
    {
        int OperationCode { get; }
        ResultCode ResultCode { get; set; }
        T getParameter<T>(string name, T defaultValue = default(T));
        void setParameter(string name, object value);
    }
}
