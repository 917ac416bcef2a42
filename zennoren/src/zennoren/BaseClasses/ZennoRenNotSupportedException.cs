using telrara.Objects;
using System;

namespace zennoren.BaseClasses
{
    /// <summary>
    /// Exception for an unsupported case that carries the objects that caused it, so callers can
    /// point the user at them.
    /// </summary>
    public class ZennoRenNotSupportedException : Exception
    {
        public IObject[] FaultObjects{ get; protected set; }

        /// <summary>
        /// When no objects are passed, params makes FaultObjects an empty array.
        /// </summary>
        public ZennoRenNotSupportedException(string message, params IObject[] faultObjects)
            : base(message) 
        { 
           FaultObjects = faultObjects; 
        }
    }
}
