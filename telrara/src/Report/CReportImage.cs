/*
 * Report object carrying an image as a file path or an in-memory image, along with size and group.
 */
namespace telrara.Report
{
    public class CReportImage : CReportObject
    {
        /// <summary>
        /// New images keep their source file and belong to no group. Width and Height start at 0,
        /// and insert stays the inherited no-op.
        /// </summary>
        public CReportImage() : base()
        {
            IsDeleteSourceFile = false;
            GroupName = string.Empty;
        }
        public string ImageFilePath { get; set; }
        public System.Drawing.Image Content { get; set; }
        public bool IsDeleteSourceFile { get; set; }
        public string GroupName { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

    }
}
