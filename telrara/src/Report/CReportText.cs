/*
 * Text report object that inserts itself by passing itself to the document's insertReportObject.
 */
namespace telrara.Report
{
    public class CReportText : CReportObject
    {

        public override void insert(IWordDocument wordDocument)
        {
            wordDocument.insertReportObject(this);
        }

        public string Content { get; set; }
    }
}
