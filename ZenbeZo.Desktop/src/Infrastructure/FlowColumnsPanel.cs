/*
 * Lays children out in equal-width columns whose count follows the width offered, filling rows
 * from left to right. Columns picks the count, ColumnWidth the width of one column, and Rows
 * groups the visible children into rows. MeasureOverride and ArrangeOverride each rebuild the same
 * rows from these, so both passes agree while the width stays the same. A child can cover several
 * columns through the attached Span, and each row is as tall as its tallest child.
 */
using System.Windows;
using System.Windows.Controls;
namespace ZenbeZo.Desktop.Infrastructure;

public sealed class FlowColumnsPanel : Panel
{
    /// <summary>
    /// A change to any of these three remeasures the panel, since they decide the column count and
    /// width.
    /// </summary>
    public static readonly DependencyProperty MinColumnWidthProperty = DependencyProperty.Register(
        nameof(MinColumnWidth), typeof(double), typeof(FlowColumnsPanel),
        new FrameworkPropertyMetadata(330d, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static readonly DependencyProperty MaxColumnsProperty = DependencyProperty.Register(
        nameof(MaxColumns), typeof(int), typeof(FlowColumnsPanel),
        new FrameworkPropertyMetadata(4, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static readonly DependencyProperty ColumnGapProperty = DependencyProperty.Register(
        nameof(ColumnGap), typeof(double), typeof(FlowColumnsPanel),
        new FrameworkPropertyMetadata(28d, FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>
    /// Set on the children, and a change remeasures the parent. Rows clamps values to between 1 and
    /// the column count.
    /// </summary>
    public static readonly DependencyProperty SpanProperty = DependencyProperty.RegisterAttached(
        "Span", typeof(int), typeof(FlowColumnsPanel),
        new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

    public static int GetSpan(DependencyObject o) => (int)o.GetValue(SpanProperty);
    public static void SetSpan(DependencyObject o, int value) => o.SetValue(SpanProperty, value);

    public double MinColumnWidth
    {
        get => (double)GetValue(MinColumnWidthProperty);
        set => SetValue(MinColumnWidthProperty, value);
    }

    public int MaxColumns
    {
        get => (int)GetValue(MaxColumnsProperty);
        set => SetValue(MaxColumnsProperty, value);
    }

    public double ColumnGap
    {
        get => (double)GetValue(ColumnGapProperty);
        set => SetValue(ColumnGapProperty, value);
    }

    // How many columns fit the width offered: at least one, never more than
    // allowed, and never so many that any column drops below its minimum.
    private int Columns(double width)
    {
        if (double.IsInfinity(width) || width <= 0) return 1;
        // Each column except the last brings one gap, so the width plus one gap is divided by a
        // column plus a gap. At 1000 wide with the defaults, 1028 / 358 = 2.87, which gives 2
        // columns.
        var fit = (int)Math.Floor((width + ColumnGap) / (MinColumnWidth + ColumnGap));
        // A MaxColumns of zero or less still yields one column.
        return Math.Clamp(fit, 1, Math.Max(1, MaxColumns));
    }

    private double ColumnWidth(double width, int columns)
    {
        if (columns <= 1) return width;
        // The gaps come out first and the rest is shared: 1000 wide in 2 columns gives (1000 - 28)
        // / 2 = 486.
        return (width - ColumnGap * (columns - 1)) / columns;
    }

    // Rows are formed in order: a child joins the current row if it fits,
    // otherwise it starts a new one. A child never spans two rows.
    private List<List<(UIElement Element, int Span, int Start)>> Rows(int columns)
    {
        var rows = new List<List<(UIElement, int, int)>>();
        List<(UIElement, int, int)>? row = null;
        var used = 0;
        foreach (UIElement child in InternalChildren)
        {
            if (child.Visibility == Visibility.Collapsed) continue;
            // Clamping lets an oversized span take a full row of its own. A row that cannot take
            // the next child leaves its remaining columns empty.
            var span = Math.Clamp(GetSpan(child), 1, columns);
            if (row is null || used + span > columns)
            {
                row = new List<(UIElement, int, int)>();
                rows.Add(row);
                used = 0;
            }
            row.Add((child, span, used));
            used += span;
        }
        return rows;
    }

    protected override Size MeasureOverride(Size available)
    {
        var columns = Columns(available.Width);
        // With unlimited width there is one column at the minimum width, and that is also the
        // width reported back.
        var width = double.IsInfinity(available.Width) ? MinColumnWidth : ColumnWidth(available.Width, columns);
        var height = 0d;
        foreach (var row in Rows(columns))
        {
            var rowHeight = 0d;
            foreach (var (child, span, _) in row)
            {
                // A spanning child also covers the gaps between its columns: span 2 at 486 gets
                // 486 * 2 + 28 = 1000.
                child.Measure(new Size(width * span + ColumnGap * (span - 1), double.PositiveInfinity));
                rowHeight = Math.Max(rowHeight, child.DesiredSize.Height);
            }
            height += rowHeight;
        }
        return new Size(double.IsInfinity(available.Width) ? width : available.Width,
            height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var columns = Columns(finalSize.Width);
        var width = ColumnWidth(finalSize.Width, columns);
        var top = 0d;
        foreach (var row in Rows(columns))
        {
            var rowHeight = 0d;
            foreach (var (child, span, start) in row)
            {
                // A child starting at column 1 with width 486 sits at 1 * (486 + 28) = 514.
                var x = start * (width + ColumnGap);
                var cw = width * span + ColumnGap * (span - 1);
                // Each child keeps its own desired height and does not stretch to the height of
                // its row.
                child.Arrange(new Rect(x, top, cw, child.DesiredSize.Height));
                rowHeight = Math.Max(rowHeight, child.DesiredSize.Height);
            }
            top += rowHeight;
        }
        return finalSize;
    }
}
