/*
 * A query that keeps its parameters in a dictionary by name, so setting a name again replaces its
 * value.
 */
using System.Collections.Generic;
using telrara.Buses;
using telrara.Info;

namespace telrara.Executors
{
    public class CQuery : IQuery
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public CQuery(int operationCode)
        {
            OperationCode = operationCode;
        }

        public CQuery(int operationCode, string parameterName, object parameterValue) : this(operationCode)
        {
            // A null name adds no parameter, leaving only the operation code.
            if (parameterName != null)
                setParameter(parameterName, parameterValue);
        }

        public int OperationCode { get; }

        public ResultCode ResultCode { get; set; }

        public T getParameter<T>(string name, T defaultValue = default(T))
        {
            // An absent name gives the default unchanged; a present value goes through
            // ValueConverter.convert along with that default.
            return _parameters.TryGetValue(name, out var value) ? ValueConverter.convert(value, defaultValue) : defaultValue;
        }

        public void setParameter(string name, object value)
        {
            _parameters[name] = value;
        }
    }
}
