using System.Windows;
using System.Windows.Media;

namespace ZenbeZo.Desktop.Infrastructure;

/// <summary>The UI thread and the plain brushes the view models hand to the views.</summary>
public static class Ui
{
    public static Brush Gray { get; } = Solid("#94A3B8");

    /// <summary>A frozen brush from a colour written like #16A34A.</summary>
    public static Brush Solid(string hex)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        brush.Freeze();
        return brush;
    }

    /// <summary>Runs the action on the UI thread: at once when already there, otherwise queued to it.</summary>
    public static void Run(Action action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null || dispatcher.CheckAccess()) action();
        else dispatcher.BeginInvoke(action);
    }
}
