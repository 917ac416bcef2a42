using System;

namespace telrara.Project
{
    /// <summary> Objects of a class marked with it (and of its subclasses) are not written to the project file. </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class NotSerializingClassAttribute : Attribute
    {
        public bool IsSerializable { get; protected set; }

        /// <summary> Whether objects of the type go into the project file: the nearest class in its hierarchy that carries the attribute decides. </summary>
        public static bool isSerializableType(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var attributes = t.GetCustomAttributes(typeof(NotSerializingClassAttribute), false);
                if (attributes.Length > 0)
                    return ((NotSerializingClassAttribute)attributes[0]).IsSerializable;
            }
            return true;
        }
    }
}
