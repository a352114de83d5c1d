/*
 * Two WPF helpers for IO display: a one-way converter that maps a boolean to a background colour
 * name, and a toggle button with an extra bindable ON flag.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Globalization;
using System.Windows.Data;

namespace EfemRT.Backends
{
    public class BoolBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives Transparent, the same as false; any value that is not a bool
            // throws on this cast.
            bool? v = (bool?)value;
            return v.HasValue && v.Value ? "LightBlue" : "Transparent";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    public class IoButton : ToggleButton
    {
        public static readonly DependencyProperty ONProperty =
            DependencyProperty.Register("ON", typeof(bool), typeof(IoButton));
        public bool ON
        {
            get { return (bool)GetValue(ONProperty); }
            set { SetValue(ONProperty, value); }
        }
    }
}
