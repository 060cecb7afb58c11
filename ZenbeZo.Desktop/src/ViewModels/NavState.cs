/*
 * Holds one shared sidebar collapsed flag, saving each change to desktop settings and notifying
 * bindings of the derived expanded state and width.
 */
using System.Windows;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>The sidebar's width, kept across launches.</summary>
public sealed class NavState : ObservableObject
{
    public static NavState Instance { get; } = new();

    /// <summary>
    /// Read from saved settings once, when the singleton is created.
    /// </summary>
    private bool _collapsed = DesktopSettings.Current.SidebarCollapsed;

    /// <summary>Whether the sidebar is rail-only.</summary>
    public bool Collapsed
    {
        get => _collapsed;
        set
        {
            // When Set reports no change, nothing is saved or raised.
            if (!Set(ref _collapsed, value))
            {
                return;
            }
            DesktopSettings.Current.SidebarCollapsed = value;
            DesktopSettings.Current.Save();
            // Expanded and Width derive from _collapsed, so they need their own notifications.
            Raise(nameof(Expanded));
            Raise(nameof(Width));
        }
    }

    public bool Expanded => !_collapsed;
    /// <summary>
    /// A collapsed sidebar gives a 72-pixel column; an expanded one gives 256 pixels.
    /// </summary>
    public GridLength Width => new(_collapsed ? 72 : 256);

    public void Toggle() => Collapsed = !Collapsed;
}
