using System;
using telrara.Project;

namespace telrara.Objects
{
    /// <summary>
    /// [IsSerializable] (or IsSerializable(true)) brings a class back into the project file under a
    /// base class marked NotSerializingClass; IsSerializable(false) is NotSerializingClass.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class IsSerializableAttribute : NotSerializingClassAttribute
    {
        public IsSerializableAttribute(bool isSerializable = true)
        {
            IsSerializable = isSerializable;
        }
    }
}
