/*
 * Supplies XAML helpers for button styles: an attached StrokeThickness value that any element can
 * carry, a multi-value converter that turns a width and height into a corner-cut outline, and a
 * converter that either halves a number or turns it into an "x,0" string. All conversions are
 * one-way, and converting back throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AppStore.Themes
{
    public class ButtonExtensions : DependencyObject
    {
        /// <summary>
        /// Registered as attached, so it can be set on any element in XAML; it reads as 0.0 where
        /// not set.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.RegisterAttached("StrokeThickness", typeof(double), typeof(ButtonExtensions), new PropertyMetadata(0.0));

        public static void SetStrokeThickness(DependencyObject element, double value)
        {
            element.SetValue(StrokeThicknessProperty, value);
        }

        public static double GetStrokeThickness(DependencyObject element)
        {
            return (double)element.GetValue(StrokeThicknessProperty);
        }
    }
    public class ButtonMultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Exactly two double values, width then height, are required; anything else, such as
            // DependencyProperty.UnsetValue before the bound sizes are known, throws
            // ArgumentException.
            if (values.Length != 2 || !(values[0] is double width) || !(values[1] is double height))
            {
                throw new ArgumentException("Invalid input parameters");
            }
            string direction = parameter as string ?? "";
            PathGeometry pathGeometry = new PathGeometry();
            PathFigure pathFigure = new PathFigure
            {
                StartPoint = new Point(0, 14)
            };

            if (direction == "ButtonRect")
            {
                // Cuts two 14-unit diagonal corners, top-left and bottom-right: for width 100 and
                // height 40 the points are (0,14), (14,0), (100,0), (100,26), (86,40), (0,40),
                // closed back to the start.
                pathFigure.Segments.Add(new LineSegment(new Point(14, 0), true));
                pathFigure.Segments.Add(new LineSegment(new Point(width, 0), true));
                pathFigure.Segments.Add(new LineSegment(new Point(width, height - 14), true));
                pathFigure.Segments.Add(new LineSegment(new Point(width-14, height), true));
                pathFigure.Segments.Add(new LineSegment(new Point(0, height), true));
            }
            else
            {
                throw new ArgumentException("Unsupported direction: " + direction);
            }

            pathFigure.IsClosed = true;
            pathGeometry.Figures.Add(pathFigure);
            return pathGeometry;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("PathDataConverter only supports one-way binding.");
        }
    }
    public class ButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 确保值是数字类型
            if ("lintTop".Equals(parameter))
            {
                // Both lintTop and lintRight append ",0" to the value's text, so 2 becomes "2,0";
                // calling Equals on the literal also copes with a null parameter.
                return value + ",0";
            }
            else if ("lintRight".Equals(parameter))
            {
                return value + ",0";
            }
            else
            {
                // Any other parameter halves a double, so 30 becomes 15; a value that is not a
                // double falls through to the exception.
                if (value is double doubleValue)
                {
                    return doubleValue / 2;
                }
            }
            throw new ArgumentException("The target must be a numeric type.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
