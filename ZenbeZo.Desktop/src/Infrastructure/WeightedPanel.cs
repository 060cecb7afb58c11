/*
 * Lays children end to end in one row or column, each getting the panel's length times its weight
 * over the sum of all weights. Weights default to 1, so unweighted children split evenly, and
 * changing a weight re-measures and re-arranges the parent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZenbeZo.Desktop.Infrastructure;

// Splits a panel in proportion to each child's weight rather than in fixed
// ratios. A panel never drops children, so every pane keeps its share.
public sealed class WeightedPanel : Panel
{
    public static readonly DependencyProperty WeightProperty =
        DependencyProperty.RegisterAttached("Weight", typeof(double), typeof(WeightedPanel),
            new FrameworkPropertyMetadata(1.0,
                FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange));

    public static double GetWeight(DependencyObject o) => (double)o.GetValue(WeightProperty);
    public static void SetWeight(DependencyObject o, double value) => o.SetValue(WeightProperty, value);

    public static readonly DependencyProperty OrientationProperty =
        DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(WeightedPanel),
            new FrameworkPropertyMetadata(Orientation.Horizontal,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

    public Orientation Orientation
    {
        get => (Orientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    /// <summary>
    /// Negative weights count as zero; if every weight is zero or below, each child gets zero
    /// length.
    /// </summary>
    double Total() => InternalChildren.Cast<UIElement>().Sum(c => Math.Max(0, GetWeight(c)));

    protected override Size MeasureOverride(Size available)
    {
        var total = Total();
        var horizontal = Orientation == Orientation.Horizontal;
        var length = horizontal ? available.Width : available.Height;
        foreach (UIElement child in InternalChildren)
        {
            // Example: width 300 with weights 1 and 2 gives 100 and 200. With infinite length
            // every child is measured at zero along that axis.
            var share = total <= 0 || double.IsInfinity(length) ? 0 : length * Math.Max(0, GetWeight(child)) / total;
            child.Measure(horizontal ? new Size(share, available.Height) : new Size(available.Width, share));
        }
        // The panel asks for all available space whatever its children want, reporting 0 for an
        // infinite dimension.
        return new Size(double.IsInfinity(available.Width) ? 0 : available.Width,
                        double.IsInfinity(available.Height) ? 0 : available.Height);
    }

    protected override Size ArrangeOverride(Size final)
    {
        var total = Total();
        var horizontal = Orientation == Orientation.Horizontal;
        var length = horizontal ? final.Width : final.Height;
        var offset = 0.0;
        foreach (UIElement child in InternalChildren)
        {
            var share = total <= 0 ? 0 : length * Math.Max(0, GetWeight(child)) / total;
            child.Arrange(horizontal ? new Rect(offset, 0, share, final.Height)
                                     : new Rect(0, offset, final.Width, share));
            // The running offset lays children end to end, so the last ends at the full length
            // when the total is positive.
            offset += share;
        }
        return final;
    }
}
