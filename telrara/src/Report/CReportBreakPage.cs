/*
 * Report object with no data of its own; its insert does nothing.
 */
namespace telrara.Report
{
    public class CReportBreakPage:CReportObject
    {

    }
}
