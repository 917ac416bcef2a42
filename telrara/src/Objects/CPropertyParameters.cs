namespace telrara.Objects
{
    /// <summary> Names of the settings a property keeps with setParameter. </summary>
    public static class CProperty
    {
        public enum Parameters
        {
            /// <summary> The value is copied to a clone (calculated values that copies keep). </summary>
            isRequiredToClone,
        }
    }
}
