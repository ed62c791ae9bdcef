// Stand-in for the Dynamic Data Display chart library: the axes that the plotter names.
// They are not drawn.
using System;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public class HorizontalDateTimeAxis
    {
        /// <summary>
        /// A number that grows with the time: its ticks.
        /// </summary>
        public double ConvertToDouble(DateTime dateTime)
        {
            return dateTime.Ticks;
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Axes
{
    public class VerticalIntegerAxis
    {
    }
}
