namespace zennoren.Executors.Properties
{
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("zennoren.Executors.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string CalculatingProgress =>
            ResourceManager.GetString("CalculatingProgress", resourceCulture);

        internal static string Incidents =>
            ResourceManager.GetString("Incidents", resourceCulture);

        internal static string Intro =>
            ResourceManager.GetString("Intro", resourceCulture);

        internal static string MethodDescription =>
            ResourceManager.GetString("MethodDescription", resourceCulture);

        // Held as the bytes of a blank PNG (a ResXFileRef to System.Byte[]), so that the .resx builds
        // without preserialized resources; the bitmap is made from them on each call.
        internal static System.Drawing.Bitmap FireCatCert =>
            new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])ResourceManager.GetObject("FireCatCert", resourceCulture)));

        internal static System.Drawing.Bitmap Svid =>
            new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])ResourceManager.GetObject("Svid", resourceCulture)));
    }
}
