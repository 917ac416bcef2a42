/*
 * Draws annotations on a Nevron chart after it paints. Each (distance, value) pair in
 * DrawingValues gets dashed guide lines to the axes and a text label. DrawingValues must be set
 * before the chart paints, and each repaint redraws from its current contents.
 */
using System.Collections.Generic;
using System.Linq;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using Nevron.GraphicsCore;
using System.Drawing;

namespace zennoren.BaseClasses
{
    public class ZennorenNevronPaintCallback : INPaintCallback
    {
        public NChartControl ChartControl { get; private set; }
        public IList<(double, double)> DrawingValues { get; set; }
        public string MeasureUnit { get; private set; }

        public ZennorenNevronPaintCallback(NChartControl chartControl, string measureUnit)
        {
            ChartControl = chartControl;
            MeasureUnit = measureUnit;
        }

        /// <summary>
        /// Only the first chart's primary X and Y axes are used. Points outside the current view
        /// ranges are skipped.
        /// </summary>
        public void OnAfterPaint(NPanel panel, NPanelPaintEventArgs eventArgs)
        {
            if (!DrawingValues.Any())
                return;

            NChart chart = ChartControl.Charts[0];
            NScale2DToViewTransformation transformation = new NScale2DToViewTransformation(
                ChartControl.View.Context, chart, (int)StandardAxis.PrimaryX, (int)StandardAxis.PrimaryY);
            Graphics g = eventArgs.Graphics.DeviceGraphics;

            // maxDistance covers every pair, including those outside the view, and later marks
            // which label is placed to the left.
            double maxDistance = DrawingValues.Max(dw => dw.Item1);
            // The guide lines start at the visible axis begin values rather than at zero, so they
            // stay inside the plot.
            double minDistance = chart.Axis(StandardAxis.PrimaryX).ViewRange.Begin;
            double maxDistanceView = chart.Axis(StandardAxis.PrimaryX).ViewRange.End;
            double minPercentage = chart.Axis(StandardAxis.PrimaryY).ViewRange.Begin;
            double maxPercentage = chart.Axis(StandardAxis.PrimaryY).ViewRange.End;

            NPointF percentagePoint = new NPointF();
            NPointF percentagePointBegin = new NPointF();
            NPointF percentagePointEnd = new NPointF();
            Font font = SystemFonts.DefaultFont;
            using (Pen p = new Pen(System.Drawing.Color.DarkGray))
            using (SolidBrush brush = new SolidBrush(System.Drawing.Color.Black))
                foreach ((double Distance, double Percentage) in DrawingValues)
                {
                    if (Distance < minDistance || Distance > maxDistanceView || Percentage < minPercentage || Percentage > maxPercentage)
                        continue;

                    //Точка на графике
                    transformation.Transform(new NVector2DD(Distance, Percentage), ref percentagePoint);

                    //Начальная точка перпендикуляра
                    transformation.Transform(new NVector2DD(minDistance, Percentage), ref percentagePointBegin);

                    //Конечная точка перпендикуляра
                    transformation.Transform(new NVector2DD(Distance, minPercentage), ref percentagePointEnd);

                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    g.DrawLine(p, percentagePointBegin.ToPointF(), percentagePoint.ToPointF());
                    g.DrawLine(p, percentagePointEnd.ToPointF(), percentagePoint.ToPointF());

                    // For example, (25.34, 50) with unit "%" gives "50 % - 25.3 м". The distance
                    // is shown with at most one decimal, and the value is left unformatted.
                    string s = string.Format("{0} {1} - {2:0.#} м", Percentage, MeasureUnit, Distance);
                    SizeF textSize = g.MeasureString(s, font);

                    // The farthest point's label is drawn to the left of it and 1.5 text heights
                    // up. The other labels start at the point and sit one text height above it.
                    if (Distance == maxDistance)
                        g.DrawString(s, font, brush, percentagePoint.X - textSize.Width, percentagePoint.Y - 1.5F * textSize.Height);
                    else
                        g.DrawString(s, font, brush, percentagePoint.X, percentagePoint.Y - textSize.Height);

                }
        }

        /// <summary>
        /// Nothing is drawn before the chart paints.
        /// </summary>
        public void OnBeforePaint(NPanel panel, NPanelPaintEventArgs eventArgs)
        {
            
        }
    }
}
