/*
 * Exception for a missing switch-off method, with a localized default message or a caller-supplied
 * one.
 */
using System;

namespace zennoren.BaseClasses
{
    [Serializable]
    public class SwitchOffMethodNotDefinedException : Exception
    {
        public SwitchOffMethodNotDefinedException() : base(Properties.Resources.SwitchOffMethodNotDefinedError) { }
        public SwitchOffMethodNotDefinedException(string message) : base(message) { }
    }
}
