using System.Windows;

namespace ZenbeZo.Desktop.Infrastructure;

/// <summary>Puts the chosen theme ("Light", "Dark", anything else follows Windows) on the app and its windows.</summary>
public static class ThemeService
{
    public static void Apply(string theme, Window? window = null)
    {
        var mode = theme switch { "Light" => ThemeMode.Light, "Dark" => ThemeMode.Dark, _ => ThemeMode.System };
        if (Application.Current is { } app)
        {
            app.ThemeMode = mode;
            foreach (Window open in app.Windows) open.ThemeMode = mode;
        }
        if (window is not null) window.ThemeMode = mode;
    }
}
