/*
 * LiveText announces each non-empty text change to screen readers by raising a live-region event
 * from the text property's change callback. Behaviors adds two attached properties: FocusOnLoad
 * moves keyboard focus to an element once it has loaded, and BoundPassword copies a PasswordBox's
 * password to and from a two-way binding. A static flag stops the box's own change event from
 * writing the same value back into the box.
 */
using System.Text.Json;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ZenbeZo.Desktop.Infrastructure;

// Text that announces itself. Changing the Text property wakes the
// screen reader, where an ordinary TextBlock waits to be asked.
public class LiveText : TextBlock
{
    /// <summary>
    /// Runs once for the type; OverrideMetadata changes only LiveText's copy of TextProperty, so
    /// plain TextBlocks keep their own callback.
    /// </summary>
    static LiveText()
    {
        TextProperty.OverrideMetadata(typeof(LiveText), new FrameworkPropertyMetadata(
            string.Empty, FrameworkPropertyMetadataOptions.AffectsMeasure,
            OnTextChanged));
    }

    public LiveText()
    {
        // Assertive asks the screen reader to interrupt what it is saying rather than queue the
        // announcement.
        AutomationProperties.SetLiveSetting(this, AutomationLiveSetting.Assertive);
    }

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Clearing the text stays silent. FromElement returns null until a client has asked for
        // the peer, and then no event is raised.
        if (d is LiveText { } text && e.NewValue is string value && value.Length > 0)
            UIElementAutomationPeer.FromElement(text)?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new LiveTextPeer(this);

    private sealed class LiveTextPeer(LiveText owner) : TextBlockAutomationPeer(owner)
    {
        /// <summary>
        /// Automation clients see this class name in place of the one TextBlock reports.
        /// </summary>
        protected override string GetClassNameCore() => "StatusMessage";
    }
}

// Behaviours that exist because MVVM has no answer to the need on their
// own: the password box (deliberately not bindable) and focus on arrival.
public static class Behaviors
{
    public static readonly DependencyProperty FocusOnLoadProperty =
        DependencyProperty.RegisterAttached("FocusOnLoad", typeof(bool), typeof(Behaviors),
            new PropertyMetadata(false, OnFocusOnLoadChanged));

    public static bool GetFocusOnLoad(DependencyObject d) => (bool)d.GetValue(FocusOnLoadProperty);
    public static void SetFocusOnLoad(DependencyObject d, bool value) => d.SetValue(FocusOnLoadProperty, value);

    private static void OnFocusOnLoadChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element || e.NewValue is not bool b || !b) return;
        // Focus is queued on the dispatcher at Input priority instead of being set inside Loaded.
        // Only a true value attaches the handler.
        element.Loaded += (_, _) => element.Dispatcher.BeginInvoke(() => element.Focus(), DispatcherPriority.Input);
    }

    // The password is bound; the guard keeps the box from being written
    // back while it reports its own change.
    public static readonly DependencyProperty BoundPasswordProperty =
        DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(Behaviors),
            new FrameworkPropertyMetadata(default(string), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnBoundPasswordChanged));

    public static string GetBoundPassword(DependencyObject d) => (string)d.GetValue(BoundPasswordProperty) ?? "";
    public static void SetBoundPassword(DependencyObject d, string value) => d.SetValue(BoundPasswordProperty, value);

    private static bool _updating;

    /// <summary>
    /// Removing and re-adding the handler keeps exactly one subscription per box however often the
    /// value changes. Because the handler is detached while Password is assigned, that assignment
    /// does not loop back through OnPasswordChanged.
    /// </summary>
    private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not PasswordBox box) return;
        box.PasswordChanged -= OnPasswordChanged;
        var value = (string)e.NewValue ?? "";
        if (!_updating && box.Password != value) box.Password = value;
        box.PasswordChanged += OnPasswordChanged;
    }

    private static void OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        var box = (PasswordBox)sender;
        _updating = true;
        // The two-way binding pushes the value to its source and re-enters OnBoundPasswordChanged.
        // _updating is true then, so the box is not overwritten with its own text.
        SetBoundPassword(box, box.Password);
        _updating = false;
    }
}
