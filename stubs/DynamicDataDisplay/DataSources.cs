// Stand-in for the Dynamic Data Display chart library: the point sources that its graphs read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public interface IPointDataSource
    {
        event EventHandler DataChanged;

        List<Point> GetPoints();
    }

    /// <summary>
    /// A list of items, each made a point by the X and Y mappings; a coordinate with no
    /// mapping is NaN.
    /// </summary>
    public class ObservableDataSource<T> : IPointDataSource
    {
        private readonly List<T> collection;
        private Func<T, double> xMapping;
        private Func<T, double> yMapping;

        public event EventHandler DataChanged;

        public ObservableDataSource(IEnumerable<T> data)
        {
            collection = new List<T>(data);
        }

        public void SetXMapping(Func<T, double> mapping)
        {
            xMapping = mapping;
        }

        public void SetYMapping(Func<T, double> mapping)
        {
            yMapping = mapping;
        }

        /// <summary>
        /// Adds the item through the dispatcher, then tells the graphs.
        /// </summary>
        public void AppendAsync(Dispatcher dispatcher, T item)
        {
            dispatcher.BeginInvoke(new Action(() =>
            {
                collection.Add(item);
                DataChanged?.Invoke(this, EventArgs.Empty);
            }));
        }

        public List<Point> GetPoints()
        {
            return collection.Select(item => new Point(
                xMapping != null ? xMapping(item) : double.NaN,
                yMapping != null ? yMapping(item) : double.NaN)).ToList();
        }
    }

    /// <summary>
    /// Pairs its sources' points by position: X comes from the source that maps X, and Y from
    /// the one that maps Y.
    /// </summary>
    public class CompositeDataSource : IPointDataSource
    {
        private readonly IPointDataSource[] dataParts;

        public event EventHandler DataChanged;

        public CompositeDataSource(params IPointDataSource[] dataParts)
        {
            this.dataParts = dataParts;
            foreach (IPointDataSource part in dataParts)
            {
                part.DataChanged += (sender, e) => DataChanged?.Invoke(this, e);
            }
        }

        public List<Point> GetPoints()
        {
            List<List<Point>> parts = dataParts.Select(part => part.GetPoints()).ToList();
            int count = parts.Min(part => part.Count);
            List<Point> points = new List<Point>();
            for (int i = 0; i < count; i++)
            {
                points.Add(new Point(
                    parts.Select(part => part[i].X).FirstOrDefault(x => !double.IsNaN(x)),
                    parts.Select(part => part[i].Y).FirstOrDefault(y => !double.IsNaN(y))));
            }
            return points;
        }
    }
}
