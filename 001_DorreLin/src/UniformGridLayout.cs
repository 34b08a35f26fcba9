using System;
using Xamarin.Forms;

namespace DorreLin
{
    /// <summary>
    /// Lays its children out in an even grid of equal cells that fills it: as many columns as
    /// the square root of the count, rounded up, and the rows that these need.
    /// </summary>
    public class UniformGridLayout : Layout<View>
    {
        /// <summary>
        /// "Auto" fits the cells to the space the layout is given.
        /// </summary>
        public string AspectRatio { get; set; } = "Auto";
        public double RowSpacing { get; set; }
        public double ColumnSpacing { get; set; }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            int count = Children.Count;
            if (count == 0)
                return;

            int columns = (int)Math.Ceiling(Math.Sqrt(count));
            int rows = (int)Math.Ceiling((double)count / columns);
            double cellWidth = (width - ColumnSpacing * (columns - 1)) / columns;
            double cellHeight = (height - RowSpacing * (rows - 1)) / rows;

            for (int i = 0; i < count; i++)
            {
                int row = i / columns;
                int column = i % columns;
                LayoutChildIntoBoundingRegion(Children[i], new Rectangle(
                    x + column * (cellWidth + ColumnSpacing), y + row * (cellHeight + RowSpacing), cellWidth, cellHeight));
            }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(
                double.IsInfinity(widthConstraint) ? 0 : widthConstraint,
                double.IsInfinity(heightConstraint) ? 0 : heightConstraint));
        }
    }
}
