using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZenbeZo.Desktop.Infrastructure;

/// <summary>
/// A password box with a reveal toggle button. Two coupled controls on purpose:
/// swapping between a masked box and a plaintext box keeps the content in sync
/// in both states.
/// </summary>
public sealed class PasswordField : UserControl
{
    /// <summary>
    /// Peer that keeps the wrapper out of the control and content views of the automation tree.
    /// </summary>
    private sealed class HiddenPeer(PasswordField owner) : FrameworkElementAutomationPeer(owner)
    {
        protected override bool IsControlElementCore() => false;
        protected override bool IsContentElementCore() => false;
        protected override string GetClassNameCore() => nameof(PasswordField);
    }

    public static readonly DependencyProperty PasswordProperty =
        DependencyProperty.Register(nameof(Password), typeof(string), typeof(PasswordField),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

    public string Password
    {
        get => (string)GetValue(PasswordProperty);
        set => SetValue(PasswordProperty, value);
    }

    /// <summary>
    /// Mirrors an external value into both inner boxes; skipped while Push is already syncing to
    /// avoid re-entry.
    /// </summary>
    private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var f = (PasswordField)d;
        if (f._syncing) return;
        // A null binding value is treated as an empty password.
        var v = (string?)e.NewValue ?? "";
        f._syncing = true;
        if (f._hidden.Password != v) f._hidden.Password = v;
        if (f._shown.Text != v) f._shown.Text = v;
        f._syncing = false;
    }

    /// <summary>
    /// Right padding of 42 leaves room for the 34-wide toggle button overlaid on the box.
    /// </summary>
    private readonly PasswordBox _hidden = new() { MinHeight = 36, Padding = new(10, 5, 42, 5), VerticalContentAlignment = VerticalAlignment.Center };
    private readonly TextBox _shown = new() { MinHeight = 36, Padding = new(10, 5, 42, 5), VerticalContentAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed };
    private readonly Button _eye = new()
    {
        Width = 34, Height = 30, Padding = new(0), HorizontalAlignment = HorizontalAlignment.Right,
        VerticalAlignment = VerticalAlignment.Center, Margin = new(0, 0, 4, 0),
        BorderThickness = new(0), Background = Brushes.Transparent,
        Content = new TextBlock
        {
            FontFamily = new("Segoe Fluent Icons, Segoe MDL2 Assets"), FontSize = 15,
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
        },
    };
    /// <summary>
    /// _syncing blocks the change handlers fired by our own writes, which would otherwise recurse
    /// between the two boxes and the property.
    /// </summary>
    private bool _revealed, _syncing;

    public PasswordField()
    {
        // The wrapper takes focus but is not a tab stop of its own; it hands focus to the visible box.
        Focusable = true;
        IsTabStop = false;
        FocusVisualStyle = null;
        base.Content = new Grid { Children = { _hidden, _shown, _eye } };
        // Either box can be edited; whichever changes pushes its value to the other box and to
        // Password.
        _hidden.PasswordChanged += (_, _) => Push(_hidden.Password);
        _shown.TextChanged += (_, _) => Push(_shown.Text);
        _eye.Click += (_, _) => Reveal(!_revealed);
        // Starts masked so the first render never shows plaintext.
        Reveal(false);
        // Automation names set on the wrapper are copied to the inner boxes once loaded.
        Loaded += (_, _) => CopyAutomation();
        // Hiding or unloading always re-masks, so the password is not left revealed when the field
        // comes back.
        IsVisibleChanged += (_, e) => { if (e.NewValue is bool visible && !visible) Reveal(false); };
        Unloaded += (_, _) => Reveal(false);
    }

    private void Push(string value)
    {
        if (_syncing) return;
        _syncing = true;
        if (_hidden.Password != value) _hidden.Password = value;
        if (_shown.Text != value) _shown.Text = value;
        // Set inside the guard, so OnPasswordChanged returns early instead of writing the boxes
        // again.
        Password = value;
        _syncing = false;
    }

    private void Reveal(bool on)
    {
        _revealed = on;
        _hidden.Visibility = on ? Visibility.Collapsed : Visibility.Visible;
        _shown.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        ((TextBlock)_eye.Content).Text = on ? "\uED1A" : "\uE7B3";
        // The toggle's accessible name and tooltip follow the state, describing the action the
        // next click performs.
        var label = on ? "Hide password" : "Show password";
        AutomationProperties.SetName(_eye, label);
        _eye.ToolTip = label;
    }

    private void CopyAutomation()
    {
        // Both boxes get the labels because either one can be the visible, focused element.
        foreach (Control target in (Control[])[_hidden, _shown])
        {
            if (AutomationProperties.GetLabeledBy(this) is { } labeledBy) AutomationProperties.SetLabeledBy(target, labeledBy);
            if (AutomationProperties.GetName(this) is { Length: > 0 } name) AutomationProperties.SetName(target, name);
            if (AutomationProperties.GetHelpText(this) is { Length: > 0 } help) AutomationProperties.SetHelpText(target, help);
        }

        // Applied only if no style was already set, and only after load, when application
        // resources can be found.
        if (TryFindResource("IconButton") is Style iconButton && _eye.Style is null) _eye.Style = iconButton;
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        // Only focus that lands on the wrapper itself is forwarded; focus already inside a child
        // is left alone.
        if (!ReferenceEquals(e.NewFocus, this)) return;
        // Focus landing on the wrapper is forwarded to whichever inner box is visible.
        (_revealed ? _shown : (UIElement)_hidden).Focus();
        // Puts the caret at the end so typing continues after the revealed text.
        if (_revealed) _shown.CaretIndex = _shown.Text.Length;
    }

    // The wrapper's own peer is neither a control nor a content element, so automation
    // clients reach the inner boxes directly.
    protected override AutomationPeer OnCreateAutomationPeer() => new HiddenPeer(this);
}
