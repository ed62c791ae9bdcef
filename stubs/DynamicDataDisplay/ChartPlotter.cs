// Stand-in for the Dynamic Data Display chart library: a plain plotter and graphs that draw
// each source's points scaled to the space they have. No axes, legend or zoom are drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// A panel whose children (the graphs) lie over one another and fill it.
    /// </summary>
    public class ChartPlotter : Grid
    {
        public ChartPlotter()
        {
            Background = Brushes.White;
        }

        public object HorizontalAxis { get; set; }

        public object VerticalAxis { get; set; }

        /// <summary>
        /// Writes what the plotter shows as a PNG file at the given path.
        /// </summary>
        public void SaveScreenshot(string path)
        {
            RenderTargetBitmap bitmap = new RenderTargetBitmap(
                Math.Max(1, (int)ActualWidth), Math.Max(1, (int)ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream stream = File.Create(path))
            {
                encoder.Save(stream);
            }
        }
    }

    public static class PlotterChildrenExtensions
    {
        /// <summary>
        /// Removes every child that is of the given type.
        /// </summary>
        public static void RemoveAll(this UIElementCollection children, Type type)
        {
            foreach (UIElement child in children.Cast<UIElement>().Where(type.IsInstanceOfType).ToList())
            {
                children.Remove(child);
            }
        }
    }

    /// <summary>
    /// An element over a point source that redraws when the source changes, with the points
    /// scaled from their own range to the element's size.
    /// </summary>
    public abstract class PointsGraphBase : FrameworkElement
    {
        private readonly IPointDataSource dataSource;

        protected PointsGraphBase(IPointDataSource dataSource)
        {
            this.dataSource = dataSource;
            dataSource.DataChanged += delegate { InvalidateVisual(); };
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            List<Point> points = dataSource.GetPoints();
            if (points.Count == 0)
            {
                return;
            }

            double minX = points.Min(p => p.X), maxX = points.Max(p => p.X);
            double minY = points.Min(p => p.Y), maxY = points.Max(p => p.Y);
            Draw(drawingContext, points.Select(p => new Point(
                Scale(p.X, minX, maxX, ActualWidth),
                ActualHeight - Scale(p.Y, minY, maxY, ActualHeight))).ToList());
        }

        private static double Scale(double value, double min, double max, double size)
        {
            return max > min ? (value - min) / (max - min) * size : size / 2;
        }

        protected abstract void Draw(DrawingContext drawingContext, List<Point> points);
    }

    /// <summary>
    /// Draws a line through the source's points.
    /// </summary>
    public class LineGraph : PointsGraphBase
    {
        private static readonly Pen pen = new Pen(Brushes.Blue, 2);

        public LineGraph(IPointDataSource dataSource) : base(dataSource) { }

        protected override void Draw(DrawingContext drawingContext, List<Point> points)
        {
            for (int i = 1; i < points.Count; i++)
            {
                drawingContext.DrawLine(pen, points[i - 1], points[i]);
            }
        }
    }

    /// <summary>
    /// Draws a small marker at each of the source's points.
    /// </summary>
    public class MarkerPointsGraph : PointsGraphBase
    {
        public MarkerPointsGraph(IPointDataSource dataSource) : base(dataSource) { }

        protected override void Draw(DrawingContext drawingContext, List<Point> points)
        {
            foreach (Point point in points)
            {
                drawingContext.DrawEllipse(Brushes.Red, null, point, 3, 3);
            }
        }
    }
}
