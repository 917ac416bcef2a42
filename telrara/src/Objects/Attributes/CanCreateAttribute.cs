using System;

namespace telrara.Objects.Attributes
{
    /// <summary> CanCreate(false): the user does not create objects of the class (the program does). </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class CanCreateAttribute : Attribute
    {
        public CanCreateAttribute(bool canCreate = true)
        {
            CanCreate = canCreate;
        }

        public bool CanCreate { get; }
    }
}
