using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using TalsaLia.util;

namespace TalsaLia.component.data
{
    /// <summary>
    /// Draws a curve through its points, spread evenly across its width, with PointMinValue at its
    /// bottom and PointMaxValue at its top. Smooth joins them with a smooth curve, otherwise with
    /// straight lines.
    /// </summary>
    public class PointCurve : FrameworkElement
    {
        private List<int> points = new List<int>();
        private Pen pen = new Pen(Brushes.Black, 2);

        public int PointMinValue { get; set; }

        public int PointMaxValue { get; set; }

        public bool Smooth { get; set; }

        /// <summary>
        /// Sets point index, counted from 0, and redraws the curve.
        /// </summary>
        public void setPoint(int index, int value)
        {
            while (this.points.Count <= index)
            {
                this.points.Add(0);
            }
            this.points[index] = value;
            this.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (this.points.Count < 2)
            {
                return;
            }
            Point[] p = new Point[this.points.Count];
            for (int i = 0; i < p.Length; i++)
            {
                p[i] = new Point(i * this.ActualWidth / (p.Length - 1),
                        UITool.map(this.points[i], this.PointMinValue, this.PointMaxValue, this.ActualHeight, 0.0));
            }
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(p[0], false, false);
                for (int i = 0; i < p.Length - 1; i++)
                {
                    if (this.Smooth)
                    {
                        // Catmull-Rom segment from p[i] to p[i + 1] as a Bezier curve; the end
                        // points stand in for their missing neighbours.
                        Point before = p[i == 0 ? i : i - 1];
                        Point after = p[i + 2 < p.Length ? i + 2 : i + 1];
                        context.BezierTo(p[i] + (p[i + 1] - before) / 6, p[i + 1] - (after - p[i]) / 6, p[i + 1], true, false);
                    }
                    else
                    {
                        context.LineTo(p[i + 1], true, false);
                    }
                }
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(null, this.pen, geometry);
        }
    }
}
