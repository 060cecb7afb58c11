/*
 * Shows an element when the bound value is not true and collapses it when the value is true. Null
 * or non-bool values also leave it visible, and only Collapsed converts back to true.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
namespace ZenbeZo.Desktop.Infrastructure;

[ValueConversion(typeof(bool), typeof(Visibility))]
public sealed class InverseBoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is true ? Visibility.Collapsed : Visibility.Visible;
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is Visibility.Collapsed;
}
