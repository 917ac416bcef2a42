/*
 * Builds the PNG file name for a chart object's image from its id.
 */
using telrara.Objects;

namespace zennoren.BaseClasses
{
    public static class IChartObjectExt
    {
        public static string GetChartFileName(this IChartObject me)
        {
            var multiChart = me as IMultiChartObject;
            // Multi-chart objects also embed the active chart. For example, id 7 with ActiveChart
            // 2 gives "7-2-chart.png", while a plain chart object gives "7-chart.png".
            if (multiChart != null) return string.Format("{0}-{1}-chart.png", me.getId(), multiChart.ActiveChart);
            return me.getId() + "-chart.png";
        }
    }
}
