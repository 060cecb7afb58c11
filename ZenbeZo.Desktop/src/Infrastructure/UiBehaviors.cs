/*
 * Attached properties that add small behaviours to WPF controls: buttons opening their own menu,
 * focus on show, a grid running a command on a row, a list box rerunning a command on its
 * selection, wheel forwarding to a parent, and grid menus limited to rows. Each property's change
 * callback hooks handlers onto the control it is set on and ignores other control types. Commands
 * are read back from the property when an event fires, and FindAncestor maps an event's original
 * source to the row, item or button it lies in.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZenbeZo.Desktop.Infrastructure;

// Small attached behaviours that keep screens consistent.
// XAML stays declarative: no row-level wiring, and no focus code scattered
// through every view model.
public static class UiBehaviors
{
    public static readonly DependencyProperty OpensMenuProperty =
        DependencyProperty.RegisterAttached("OpensMenu", typeof(bool), typeof(UiBehaviors),
            new PropertyMetadata(false, OnOpensMenuChanged));

    public static bool GetOpensMenu(DependencyObject d) => (bool)d.GetValue(OpensMenuProperty);
    public static void SetOpensMenu(DependencyObject d, bool value) => d.SetValue(OpensMenuProperty, value);

    // A left click on the button opens the button's own context menu,
    // placed against the button.
    static void OnOpensMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only a Button whose value becomes true is hooked; the click handler is a lambda
        // capturing that button.
        if (d is not Button button || e.NewValue is not true) return;
        button.Click += (_, _) =>
        {
            // The menu is read at click time, so one assigned after this property still opens, and
            // a button without one ignores the click.
            if (button.ContextMenu is not { } menu) return;
            menu.PlacementTarget = button;
            menu.IsOpen = true;
        };
    }

    public static readonly DependencyProperty FocusWhenVisibleProperty =
        DependencyProperty.RegisterAttached("FocusWhenVisible", typeof(bool), typeof(UiBehaviors),
            new PropertyMetadata(false, OnFocusWhenVisibleChanged));

    public static bool GetFocusWhenVisible(DependencyObject d) => (bool)d.GetValue(FocusWhenVisibleProperty);
    public static void SetFocusWhenVisible(DependencyObject d, bool value) => d.SetValue(FocusWhenVisibleProperty, value);

    static void OnFocusWhenVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element || e.NewValue is not true) return;
        // Runs on every change to visible, so the element takes focus each time it is shown, not
        // only the first time.
        element.IsVisibleChanged += (_, args) =>
        {
            // Focus is queued on the dispatcher at Input priority instead of being called inside
            // the visibility handler; Func<bool> matches Focus returning bool.
            if (args.NewValue is true)
                element.Dispatcher.BeginInvoke(new Func<bool>(() => element.Focus()),
                    System.Windows.Threading.DispatcherPriority.Input);
        };
    }

    public static readonly DependencyProperty ActivateCommandProperty =
        DependencyProperty.RegisterAttached("ActivateCommand", typeof(ICommand), typeof(UiBehaviors),
            new PropertyMetadata(null, OnActivateCommandChanged));

    public static ICommand? GetActivateCommand(DependencyObject d) => (ICommand?)d.GetValue(ActivateCommandProperty);
    public static void SetActivateCommand(DependencyObject d, ICommand? value) => d.SetValue(ActivateCommandProperty, value);

    // Double-clicking a row, or pressing Enter on the grid, runs the command
    // on the selected item.
    static void OnActivateCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Unhooking before hooking keeps one subscription of each handler however often the
        // command changes, and a null command leaves both unhooked.
        if (d is not DataGrid grid) return;
        grid.MouseDoubleClick -= OnDoubleClick;
        grid.PreviewKeyDown -= OnKeyDown;
        if (e.NewValue is null) return;
        grid.MouseDoubleClick += OnDoubleClick;
        grid.PreviewKeyDown += OnKeyDown;
    }

    /// <summary>
    /// The command is read from the grid when activation happens, so replacing it needs no
    /// rehooking; it gets the selected item, and nothing runs with no selection or when CanExecute
    /// is false.
    /// </summary>
    static void Activate(DataGrid grid)
    {
        if (grid.SelectedItem is not { } item) return;
        var command = GetActivateCommand(grid);
        if (command is not null && command.CanExecute(item)) command.Execute(item);
    }

    static void OnDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Counts only a double click inside a row and not inside a button, so headers, empty space
        // and buttons in cells do not activate.
        if (sender is DataGrid grid && e.OriginalSource is DependencyObject source
            && FindAncestor<DataGridRow>(source) is not null && FindAncestor<Button>(source) is null)
            Activate(grid);
    }

    static void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter || sender is not DataGrid grid) return;
        // Enter typed into a TextBox or ComboBox stays with that control.
        if (e.OriginalSource is TextBox or ComboBox) return;
        // A focused button keeps Enter for its own click.
        if (Keyboard.FocusedElement is Button) return;
        Activate(grid);
        // Marking the key handled in the preview stage stops the grid from also acting on Enter.
        e.Handled = true;
    }

    /// <summary>
    /// Returns the nearest node of type T, starting with node itself, or null at the top of the
    /// tree; the logical parent is used only where there is no visual parent.
    /// </summary>
    static T? FindAncestor<T>(DependencyObject? node) where T : DependencyObject
    {
        while (node is not null)
        {
            if (node is T found) return found;
            node = VisualTreeHelper.GetParent(node) ?? LogicalTreeHelper.GetParent(node);
        }
        return null;
    }

    public static readonly DependencyProperty ReselectCommandProperty =
        DependencyProperty.RegisterAttached("ReselectCommand", typeof(ICommand), typeof(UiBehaviors),
            new PropertyMetadata(null, OnReselectChanged));

    public static ICommand? GetReselectCommand(DependencyObject d) => (ICommand?)d.GetValue(ReselectCommandProperty);
    public static void SetReselectCommand(DependencyObject d, ICommand? value) => d.SetValue(ReselectCommandProperty, value);

    // Clicking the item that is already selected, or pressing Enter or Space,
    // runs the command again on the selection.
    static void OnReselectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ListBox list) return;
        list.PreviewMouseLeftButtonUp -= OnListClick;
        list.PreviewKeyDown -= OnListKey;
        if (e.NewValue is null) return;
        list.PreviewMouseLeftButtonUp += OnListClick;
        list.PreviewKeyDown += OnListKey;
    }

    static void OnListClick(object sender, MouseButtonEventArgs e)
    {
        // Checked on button release, comparing the clicked item's DataContext with SelectedItem by
        // reference, so an equal but distinct object does not match.
        if (sender is ListBox list && e.OriginalSource is DependencyObject source
            && FindAncestor<ListBoxItem>(source) is { } item && item.DataContext == list.SelectedItem)
            Reselect(list);
    }

    static void OnListKey(object sender, KeyEventArgs e)
    {
        if (e.Key is not (Key.Enter or Key.Space)) return;
        // Enter and Space are not marked handled, so the list's own key handling still runs after
        // the command.
        if (sender is ListBox list && list.SelectedItem is not null)
            Reselect(list);
    }

    static void Reselect(ListBox list)
    {
        var command = GetReselectCommand(list);
        if (command is not null && command.CanExecute(list.SelectedItem)) command.Execute(list.SelectedItem);
    }

    public static readonly DependencyProperty PassWheelToParentProperty =
        DependencyProperty.RegisterAttached("PassWheelToParent", typeof(bool), typeof(UiBehaviors),
            new PropertyMetadata(false, OnPassWheelChanged));

    public static bool GetPassWheelToParent(DependencyObject d) => (bool)d.GetValue(PassWheelToParentProperty);
    public static void SetPassWheelToParent(DependencyObject d, bool value) => d.SetValue(PassWheelToParentProperty, value);

    // A nested scrolling control hands the wheel to its parent, so the page
    // keeps scrolling when the pointer passes over it.
    static void OnPassWheelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element) return;
        element.PreviewMouseWheel -= OnWheel;
        if (e.NewValue is true) element.PreviewMouseWheel += OnWheel;
    }

    static void OnWheel(object sender, MouseWheelEventArgs e)
    {
        // An event already handled by an earlier preview handler is left alone; otherwise it is
        // handled here so the nested control does not scroll itself.
        if (e.Handled || sender is not UIElement element) return;
        e.Handled = true;
        // A new MouseWheel event with the same device, timestamp and delta (120 stays 120) is
        // raised on the visual parent and bubbles up from there; with no UIElement parent the
        // wheel is dropped.
        var forwarded = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
        {
            RoutedEvent = UIElement.MouseWheelEvent,
            Source = sender,
        };
        if (VisualTreeHelper.GetParent(element) is UIElement parent) parent.RaiseEvent(forwarded);
    }

    public static readonly DependencyProperty SelectOnRightClickProperty =
        DependencyProperty.RegisterAttached("SelectOnRightClick", typeof(bool), typeof(UiBehaviors),
            new PropertyMetadata(false, OnSelectOnRightClickChanged));

    public static bool GetSelectOnRightClick(DependencyObject d) => (bool)d.GetValue(SelectOnRightClickProperty);
    public static void SetSelectOnRightClick(DependencyObject d, bool value) => d.SetValue(SelectOnRightClickProperty, value);

    static void OnSelectOnRightClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid grid) return;
        grid.PreviewMouseRightButtonDown -= OnRightClick;
        if (e.NewValue is true) grid.PreviewMouseRightButtonDown += OnRightClick;
    }

    static void OnRightClick(object sender, MouseButtonEventArgs e)
    {
        // Selects and focuses the row under the pointer before the menu opens; the event is not
        // handled, so the menu still opens, and clicks outside rows change nothing.
        if (e.OriginalSource is DependencyObject source && FindAncestor<DataGridRow>(source) is { } row)
        {
            row.IsSelected = true;
            row.Focus();
        }
    }

    public static readonly DependencyProperty RowMenuProperty =
        DependencyProperty.RegisterAttached("RowMenu", typeof(bool), typeof(UiBehaviors),
            new PropertyMetadata(false, OnRowMenuChanged));

    public static bool GetRowMenu(DependencyObject d) => (bool)d.GetValue(RowMenuProperty);
    public static void SetRowMenu(DependencyObject d, bool value) => d.SetValue(RowMenuProperty, value);

    public static readonly DependencyProperty RowMenuKeyProperty =
        DependencyProperty.RegisterAttached("RowMenuKey", typeof(string), typeof(UiBehaviors),
            new PropertyMetadata(null, OnRowMenuKeyChanged));

    public static string? GetRowMenuKey(DependencyObject d) => (string?)d.GetValue(RowMenuKeyProperty);
    public static void SetRowMenuKey(DependencyObject d, string? value) => d.SetValue(RowMenuKeyProperty, value);

    static void OnRowMenuKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid grid) return;
        grid.ContextMenuOpening -= OnMenuOpening;
        // The menu is looked up from the grid when the key is set; a key that finds no ContextMenu
        // keeps the grid's current menu but drops the row-only check.
        if (e.NewValue is string key && grid.TryFindResource(key) is ContextMenu menu)
        {
            grid.ContextMenu = menu;
            grid.ContextMenuOpening += OnMenuOpening;
        }
    }

    static void OnRowMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid grid) return;
        grid.ContextMenuOpening -= OnMenuOpening;
        // Uses the fixed resource key GridMenu; false or a missing resource clears the grid's
        // menu, unlike RowMenuKey, and both share one OnMenuOpening subscription.
        if (e.NewValue is true && grid.TryFindResource("GridMenu") is ContextMenu menu)
        {
            grid.ContextMenu = menu;
            grid.ContextMenuOpening += OnMenuOpening;
            return;
        }
        grid.ContextMenu = null;
    }

    // The row menu opens only over a row, never over headers or empty space.
    static void OnMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // Handled cancels only this opening; the menu stays assigned for the next right click on a
        // row.
        if (e.OriginalSource is not DependencyObject source || FindAncestor<DataGridRow>(source) is null)
            e.Handled = true;
    }
}
