/*
 * Provides a brand header whose two bool dependency properties act on its named XAML parts
 * directly in property-changed callbacks. Compact shrinks the mark and wordmark and hides the
 * slogan. WordmarkOnly hides only the mark.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZenbeZo.Desktop.Views;

public partial class BrandHeader : UserControl
{
    /// <summary>
    /// Defaults to false, so the full-size layout holds until Compact is set. The callback runs
    /// only when the value actually changes.
    /// </summary>
    public static readonly DependencyProperty CompactProperty =
        DependencyProperty.Register(nameof(Compact), typeof(bool), typeof(BrandHeader),
            new PropertyMetadata(false, OnCompactChanged));

    /// <summary>Shows just the wordmark, hiding the mark.</summary>
    public static readonly DependencyProperty WordmarkOnlyProperty =
        DependencyProperty.Register(nameof(WordmarkOnly), typeof(bool), typeof(BrandHeader),
            new PropertyMetadata(false, (d, e) =>
            {
                var b = (BrandHeader)d;
                // The 'is true' test treats a null or non-bool value as false and shows the mark.
                b.Mark.Visibility = e.NewValue is true ? Visibility.Collapsed : Visibility.Visible;
            }));

    public BrandHeader() => InitializeComponent();

    public bool Compact { get => (bool)GetValue(CompactProperty); set => SetValue(CompactProperty, value); }
    public bool WordmarkOnly { get => (bool)GetValue(WordmarkOnlyProperty); set => SetValue(WordmarkOnlyProperty, value); }

    static void OnCompactChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var b = (BrandHeader)d;
        var compact = e.NewValue is true;
        // Compact true gives a 32 by 32 mark and a 28 font size; false restores 48 and 36.
        b.Mark.Width = b.Mark.Height = compact ? 32 : 48;
        b.Word.FontSize = compact ? 28 : 36;
        b.Slogan.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
    }
}
