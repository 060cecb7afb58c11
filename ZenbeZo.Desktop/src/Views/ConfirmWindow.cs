/*
 * Builds a modal confirmation dialog entirely in code: a tinted icon, a heading with optional
 * detail, then Cancel and an action button. The danger flag chooses the icon and colors, which
 * button Enter triggers, and which gets focus. The action button sets DialogResult true, which
 * closes the dialog. Cancel, through IsCancel, closes it with false. Callers can derive the danger
 * flag from the action label with LooksDestructive.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.Views;

/// <summary>
/// On-brand confirmation dialog, used instead of a native MessageBox.
/// </summary>
public sealed class ConfirmWindow : Window
{
    /// <summary>
    /// The dialog centers on the application's main window as owner. Detail must not be null
    /// because its Length is read; an empty detail hides the line.
    /// </summary>
    public ConfirmWindow(string question, string detail, string action, bool danger)
    {
        Title = question;
        AutomationProperties.SetName(this, question);
        Width = 460;
        SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        Owner = Application.Current.MainWindow;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // ThemeMode.System follows the operating system's light or dark setting.
        ThemeMode = ThemeMode.System;

        // This glyph is never placed in the tree. The icon host below builds a fresh Glyph that
        // copies its text and brush.
        var glyph = danger
            ? new Glyph { Text = "\uE7BA", FontSize = 20, Foreground = new SolidColorBrush(Color.FromRgb(0xDC, 0x26, 0x26)) }
            : new Glyph { Text = "\uE897", FontSize = 20, Foreground = new SolidColorBrush(Color.FromRgb(0xF9, 0x73, 0x16)) };
        // Width 44 with corner radius 22 makes a circle. Its background reuses the glyph color at
        // alpha 38 of 255, about 15% opacity, so the tint follows the danger choice.
        var glyphHost = new Border
        {
            Width = 44,
            Height = 44,
            CornerRadius = new CornerRadius(22),
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 2, 16, 0),
            Background = new SolidColorBrush(((SolidColorBrush)glyph.Foreground).Color with { A = 38 }),
            Child = new Glyph
            {
                Text = glyph.Text,
                FontSize = 20,
                Foreground = glyph.Foreground,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            },
        };

        var heading = new TextBlock { Text = question, FontSize = 18, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        var detailText = new TextBlock { Text = detail, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };
        detailText.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorSecondaryBrush");
        // Collapsed rather than left empty, so an empty detail takes no space, margin included.
        if (detail.Length == 0) detailText.Visibility = Visibility.Collapsed;

        // For a danger dialog Cancel is also the default button, so both Enter and Esc decline.
        var cancel = new Button
        {
            Content = "Cancel",
            MinWidth = 96,
            MinHeight = 34,
            IsCancel = true,
            Margin = new Thickness(0, 0, 8, 0),
            IsDefault = danger,
        };
        // For a non-danger dialog Enter triggers the action instead.
        var go = new Button { Content = action, MinWidth = 110, MinHeight = 34, IsDefault = !danger };
        if (danger)
        {
            go.Background = new SolidColorBrush(Color.FromRgb(0xDC, 0x26, 0x26));
            go.Foreground = Brushes.White;
            go.BorderBrush = Brushes.Transparent;
        }
        else
        {
            go.SetResourceReference(StyleProperty, "ToolbarPrimaryButton");
            // Set after the style reference; a local value outranks the style, so the only gap
            // between the buttons is Cancel's right margin.
            go.Margin = new Thickness(0);
        }
        // Setting DialogResult closes the window and makes ShowDialog return true. This works only
        // when the dialog is opened with ShowDialog.
        go.Click += (_, _) => DialogResult = true;

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 22, 0, 0),
        };
        buttons.Children.Add(cancel);
        buttons.Children.Add(go);

        var text = new StackPanel();
        text.Children.Add(heading);
        text.Children.Add(detailText);

        var columns = new Grid();
        // The Auto column fits the icon. The star column gives the text the rest of the fixed 460
        // width to wrap in.
        columns.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        columns.ColumnDefinitions.Add(new ColumnDefinition());
        columns.Children.Add(glyphHost);
        Grid.SetColumn(text, 1);
        columns.Children.Add(text);

        var body = new StackPanel { Margin = new Thickness(26, 24, 26, 22) };
        body.Children.Add(columns);
        body.Children.Add(buttons);
        Content = body;

        // Focus the safe choice: Cancel for destructive, the primary action otherwise.
        Loaded += (_, _) => (danger ? (System.Windows.UIElement)cancel : go).Focus();
    }

    /// <summary>Destructive wording reads as a delete, withdraw, or removal.</summary>
    public static bool LooksDestructive(string action)
        => new[] { "Delete", "Remove", "Withdraw", "Cancel the", "Discard" }
            .Any(w => action.StartsWith(w, StringComparison.OrdinalIgnoreCase));
}
