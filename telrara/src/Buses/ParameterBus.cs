/*
 * Keeps named values for the process in one dictionary guarded by a lock; setting a name again
 * overwrites its value.
 */
using System.Collections.Generic;

namespace telrara.Buses
{
    /// <summary> Named values of this run, shared between components; not persisted. </summary>
    public static class ParameterBus
    {
        private static readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public static void setParameter(string name, object value)
        {
            lock (_parameters)
                _parameters[name] = value;
        }

        public static T getParameter<T>(string name, T defaultValue = default(T))
        {
            // A missing name gives defaultValue; a present value goes through ValueConverter, so a
            // stored "3" can be read back as int 3.
            lock (_parameters)
                return _parameters.TryGetValue(name, out var value) ? ValueConverter.convert(value, defaultValue) : defaultValue;
        }
    }
}
