using System;
using System.IO;
using System.IO.Packaging;

namespace telrara.Project
{
    /// <summary> Reads parts (resources) kept in a project package (an Open Packaging file). </summary>
    public class ProjectPackageManager
    {
        /// <summary> Copies the part (e.g. "/key") of the package file to the stream; nothing when there is no such part. </summary>
        public void readDataFromPackage(string packageFileName, string partName, Stream stream)
        {
            using (var package = Package.Open(packageFileName, FileMode.Open, FileAccess.Read))
            {
                var uri = PackUriHelper.CreatePartUri(new Uri(partName, UriKind.Relative));
                if (!package.PartExists(uri))
                    return;
                using (var part = package.GetPart(uri).GetStream(FileMode.Open, FileAccess.Read))
                    part.CopyTo(stream);
            }
        }
    }
}
