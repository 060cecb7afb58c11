using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
namespace ZenbeZo.Desktop.Infrastructure;

// A wheel that leans - most have the rocker - says how far sideways
// to scroll, and nothing consumes it: the wheel goes nowhere. Each
// top-level window watches for that message and scrolls the
// horizontal scroller under the pointer, only when one can scroll,
// so a window without one behaves exactly as before.
public static class HorizontalWheel
{
    private const int WM_MOUSEHWHEEL = 0x020E;

    // Every window hooks itself when it loads; the table remembers which
    // windows are hooked, so each is hooked only once.
    private static readonly ConditionalWeakTable<Window, object> Hooked = new();

    public static void InstallForAllWindows() =>
        EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent,
            new RoutedEventHandler((sender, _) => { if (sender is Window w) Install(w); }));

    private static void Install(Window window)
    {
        // Loaded can fire again, for example after a window is shown again, and a second hook
        // would scroll twice per tick.
        if (Hooked.TryGetValue(window, out _)) return; // a second Loaded must not hook twice
        // A window with no HWND yet is skipped and is not recorded, so a later Loaded can still
        // hook it.
        if (PresentationSource.FromVisual(window) is not HwndSource source) return;
        // The weak table keeps no window alive after it closes.
        Hooked.Add(window, new object());
        source.AddHook(Hook);
    }

    private static nint Hook(nint hwnd, int message, nint wParam, nint lParam, ref bool handled)
    {
        if (message != WM_MOUSEHWHEEL) return nint.Zero;
        // The cast to short keeps the sign, so a lean left gives a negative delta. The delta is
        // used directly as pixels.
        var delta = (short)((wParam.ToInt64() >> 16) & 0xFFFF); // high word, hi-res wheels included
        if (delta == 0) return nint.Zero;

        var scroller = ScrollAreaUnderPointer();
        if (scroller is null) return nint.Zero;

        scroller.ScrollToHorizontalOffset(scroller.HorizontalOffset + delta);
        // Marked handled only when something scrolled, so the message passes on unchanged
        // everywhere else.
        handled = true;
        return nint.Zero;
    }

    // Up from whatever is under the pointer, to the nearest ScrollViewer
    // that can scroll sideways. Visuals walk the visual tree, anything
    // else the logical tree.
    private static ScrollViewer? ScrollAreaUnderPointer()
    {
        for (DependencyObject? node = Mouse.DirectlyOver as DependencyObject;
             node is not null;
             node = node is Visual or System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(node)
                : LogicalTreeHelper.GetParent(node))
        {
            // Disabled scrollers and those whose content already fits are passed over, so an outer
            // scroller can take the wheel.
            if (node is ScrollViewer { ScrollableWidth: > 0, HorizontalScrollBarVisibility: not ScrollBarVisibility.Disabled } sv)
                return sv;
        }
        return null;
    }
}
