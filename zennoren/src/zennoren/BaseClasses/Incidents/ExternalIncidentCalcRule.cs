/*
 * Four rule values; the zero default is NoExternalIncident, the type of
 * IFactory.ExternalIncidentCalcRule.
 */
namespace zennoren.BaseClasses.Incidents
{
    public enum ExternalIncidentCalcRule
    {
        NoExternalIncident,
        StandardQ,
        QBySumFires,
        QByOFP
    }
}
