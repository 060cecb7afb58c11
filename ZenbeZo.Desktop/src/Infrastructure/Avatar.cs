/*
 * Avatar draws a circle sized to the smaller of its two actual dimensions and centred in its
 * bounds. The circle is filled with Picture, otherwise Fallback, otherwise a frozen shared
 * gradient with the initials centred in white. All three properties are registered with
 * AffectsRender, so setting any of them re-runs OnRender.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media;

namespace ZenbeZo.Desktop.Infrastructure;

public sealed class Avatar : FrameworkElement
{
    public static readonly DependencyProperty PictureProperty =
        DependencyProperty.Register(nameof(Picture), typeof(ImageSource), typeof(Avatar),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty InitialsProperty =
        DependencyProperty.Register(nameof(Initials), typeof(string), typeof(Avatar),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty FallbackProperty =
        DependencyProperty.Register(nameof(Fallback), typeof(ImageSource), typeof(Avatar),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    private static readonly Brush Fill = Make();

    private static Brush Make()
    {
        var b = new LinearGradientBrush(
            Color.FromRgb(0xFB, 0x92, 0x3C), Color.FromRgb(0xEA, 0x58, 0x0C),
            new Point(0, 0), new Point(1, 1));
        // A frozen brush cannot change, which lets one static instance be shared by every Avatar.
        b.Freeze();
        return b;
    }

    // Picture wins, then Fallback, and the orange disc with the
    // initials is what a person without either sees.
    public ImageSource? Picture
    {
        get => (ImageSource?)GetValue(PictureProperty);
        set => SetValue(PictureProperty, value);
    }

    public string Initials
    {
        get => (string)GetValue(InitialsProperty);
        set => SetValue(InitialsProperty, value);
    }

    public ImageSource? Fallback
    {
        get => (ImageSource?)GetValue(FallbackProperty);
        set => SetValue(FallbackProperty, value);
    }

    protected override void OnRender(DrawingContext dc)
    {
        var dim = Math.Min(ActualWidth, ActualHeight);
        // Nothing is drawn before layout gives the element a size, or when either dimension is
        // zero.
        if (dim <= 0) return;

        // Example: for 40×30 the diameter is 30, giving radius 15, centre (20, 15) and an initials
        // font size of 30 × 0.38 = 11.4.
        var center = new Point(ActualWidth / 2, ActualHeight / 2);
        var radius = dim / 2;

        if (Picture is { } picture)
        {
            // UniformToFill scales the image to cover the whole circle and crops the overflow, so
            // the aspect ratio is kept.
            dc.DrawEllipse(new ImageBrush(picture) { Stretch = Stretch.UniformToFill }, null, center, radius, radius);
            return;
        }
        if (Fallback is { } f)
        {
            dc.DrawEllipse(new ImageBrush(f) { Stretch = Stretch.UniformToFill }, null, center, radius, radius);
            return;
        }

        dc.DrawEllipse(Fill, null, center, radius, radius);

        var text = new FormattedText(Initials ?? "", System.Globalization.CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight,
            new Typeface(new FontFamily("Segoe UI Variable Display, Segoe UI"), FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal),
            dim * 0.38, Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);

        // Subtracting half the measured width and height centres the text box on the circle's
        // centre.
        dc.DrawText(text, new Point(center.X - text.Width / 2, center.Y - text.Height / 2));
    }
}
