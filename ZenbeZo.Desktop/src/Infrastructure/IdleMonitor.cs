using System.Windows;
using System.Windows.Input;
namespace ZenbeZo.Desktop.Infrastructure;

// Any key, click or touch stamps the time. Cheap: one handler for the whole app.
public static class IdleMonitor
{
    private static long _lastInput = Environment.TickCount64;
    private static bool _started;

    public static void Start()
    {
        if (_started) return;
        _started = true;
        // PreProcessInput sees every input before routing, so handled events still count as
        // activity.
        InputManager.Current.PreProcessInput += (_, e) =>
        {
            if (e.StagingItem.Input is KeyboardEventArgs or MouseEventArgs or TouchEventArgs) Touch();
        };
    }

    public static void Touch() => _lastInput = Environment.TickCount64;
    /// <summary>
    /// TickCount64 does not wrap, so the difference stays valid over long sessions. Before Start,
    /// the time counts from when the class was first used.
    /// </summary>
    public static TimeSpan IdleFor => TimeSpan.FromMilliseconds(Environment.TickCount64 - _lastInput);
}
