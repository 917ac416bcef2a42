/*
 * Gives the 3D model library root, read from the parameter bus on every access, along with its
 * Apparates and Other subfolders. It also checks whether a file sits exactly two levels below that
 * root, as in <root>/Apparates/x.obj.
 */
using telrara.Buses;
using System.IO;

namespace Import3DModel
{
    internal static class Library3DModelsPathHelper
    {
        public static string Library3DModels { get { return ParameterBus.getParameter<string>("Library3DModelsFolder"); } }
        public static string Apparates { get { return Path.Combine(Library3DModels, "Apparates"); } }
        public static string Other { get { return Path.Combine(Library3DModels, "Other"); } }

        public static bool FileFromLibrary3DModelsFolder(string file)
        {
            string library_path = null;
            try
            {
                DirectoryInfo parent = Directory.GetParent(file);

                if (parent != null)
                {
                    string path1 = parent.FullName;
                    DirectoryInfo parent1 = Directory.GetParent(path1);
                    if (parent1 != null)
                        library_path = parent1.FullName;
                }
            }
            catch { }

            // The comparison is an exact string match, so a difference in case or a trailing
            // separator gives false. A path that GetParent rejects leaves library_path null.
            return library_path == Library3DModels;
        }
    }
}
