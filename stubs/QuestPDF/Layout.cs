// Stand-in for QuestPDF (see Infrastructure.cs): the element tree and its layout.
// Measure(width, height) says how much of an element fits in that space: all of it (Full), a first
// part (Partial) or nothing (Wrap). Draw(box) draws what fits in the box and remembers where it
// stopped, so the next page carries on from there; an element drawn to its end starts over, which
// lets footers and table headers repeat on every page.
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Layout;

internal enum Fit { Full, Partial, Wrap }

internal readonly record struct Plan(float Width, float Height, Fit Fit)
{
    public static Plan Wrap => new(0, 0, Fit.Wrap);
}

internal readonly record struct Box(float X, float Y, float W, float H);

internal abstract class Element
{
    protected const float Epsilon = 0.01f;

    public abstract Plan Measure(float width, float height);

    public abstract void Draw(Canvas canvas, Box box);

    protected virtual IEnumerable<Element> Children => [];

    public virtual void ApplyStyle(TextStyle style)
    {
        foreach (var child in Children)
            child.ApplyStyle(style);
    }

    protected static bool Negative(float width, float height) => width < -Epsilon || height < -Epsilon;
}

/// A place for one child; empty, it takes no space.
internal class Slot : Element, IContainer
{
    public Element? Child { get; set; }

    protected override IEnumerable<Element> Children => Child is null ? [] : [Child];

    public override Plan Measure(float width, float height)
    {
        if (Negative(width, height)) return Plan.Wrap;
        return Child?.Measure(width, height) ?? new Plan(0, 0, Fit.Full);
    }

    public override void Draw(Canvas canvas, Box box) => Child?.Draw(canvas, box);
}

internal sealed class Padding : Slot
{
    public float Left, Top, Right, Bottom;

    public override Plan Measure(float width, float height)
    {
        var plan = base.Measure(width - Left - Right, height - Top - Bottom);
        return plan.Fit == Fit.Wrap ? plan : plan with { Width = plan.Width + Left + Right, Height = plan.Height + Top + Bottom };
    }

    public override void Draw(Canvas canvas, Box box) =>
        base.Draw(canvas, new Box(box.X + Left, box.Y + Top, box.W - Left - Right, box.H - Top - Bottom));
}

internal sealed class Background : Slot
{
    public Color Color;

    public override void Draw(Canvas canvas, Box box)
    {
        canvas.Fill(box, Color);
        base.Draw(canvas, box);
    }
}

/// Border lines lie inside the box's edges and take no layout space.
internal sealed class Border : Slot
{
    public float Left, Top, Right, Bottom;
    public Color Color = Colors.Black;

    public override void Draw(Canvas canvas, Box box)
    {
        base.Draw(canvas, box);
        if (Top > 0) canvas.Fill(box with { H = Top }, Color);
        if (Bottom > 0) canvas.Fill(box with { Y = box.Y + box.H - Bottom, H = Bottom }, Color);
        if (Left > 0) canvas.Fill(box with { W = Left }, Color);
        if (Right > 0) canvas.Fill(box with { X = box.X + box.W - Right, W = Right }, Color);
    }
}

/// Gives the child its own size and places it in the box: 0 = left/top, 0.5 = centre, 1 = right/bottom.
internal sealed class Align : Slot
{
    public float? Horizontal, Vertical;

    public override void Draw(Canvas canvas, Box box)
    {
        var plan = base.Measure(box.W, box.H);
        var (x, w) = Horizontal is { } h ? (box.X + (box.W - plan.Width) * h, plan.Width) : (box.X, box.W);
        var (y, ht) = Vertical is { } v ? (box.Y + (box.H - plan.Height) * v, plan.Height) : (box.Y, box.H);
        base.Draw(canvas, new Box(x, y, w, ht));
    }
}

internal sealed class Constrained : Slot
{
    public float? MinWidth, MaxWidth, MinHeight, MaxHeight;

    public override Plan Measure(float width, float height)
    {
        if (MinWidth > width + Epsilon || MinHeight > height + Epsilon) return Plan.Wrap;
        var plan = base.Measure(Math.Min(width, MaxWidth ?? width), Math.Min(height, MaxHeight ?? height));
        if (plan.Fit == Fit.Wrap) return plan;
        return plan with
        {
            Width = Math.Clamp(plan.Width, MinWidth ?? 0, MaxWidth ?? float.MaxValue),
            Height = Math.Clamp(plan.Height, MinHeight ?? 0, MaxHeight ?? float.MaxValue)
        };
    }

    public override void Draw(Canvas canvas, Box box) =>
        base.Draw(canvas, box with { W = Math.Min(box.W, MaxWidth ?? box.W), H = Math.Min(box.H, MaxHeight ?? box.H) });
}

/// Moves its child to the next page rather than splitting it.
internal sealed class ShowEntire : Slot
{
    public override Plan Measure(float width, float height)
    {
        var plan = base.Measure(width, height);
        return plan.Fit == Fit.Partial ? Plan.Wrap : plan;
    }
}

/// Moves its child to the next page when less than MinHeight is left and the child would be split;
/// with at least that much room, or on a fresh page, the child may be split across pages.
internal sealed class EnsureSpace : Slot
{
    private const float MinHeight = 150;

    public override Plan Measure(float width, float height)
    {
        var plan = base.Measure(width, height);
        return plan.Fit == Fit.Partial && height < MinHeight ? Plan.Wrap : plan;
    }
}

internal sealed class DefaultStyle : Slot
{
    public required Func<TextStyle, TextStyle> Style;

    public override void ApplyStyle(TextStyle style) => base.ApplyStyle(Style(style));
}

/// Turns the drawing about the box's centre; clockwise for positive degrees. Layout is unchanged.
internal sealed class Rotate : Slot
{
    public float Degrees;

    public override void Draw(Canvas canvas, Box box)
    {
        var state = canvas.Graphics.Save();
        canvas.Graphics.RotateAtTransform(Degrees, new XPoint(box.X + box.W / 2, box.Y + box.H / 2));
        base.Draw(canvas, box);
        canvas.Graphics.Restore(state);
    }
}

/// A quarter turn anticlockwise: the child is laid out with width and height swapped.
internal sealed class RotateLeft : Slot
{
    public override Plan Measure(float width, float height)
    {
        var plan = base.Measure(height, width);
        return plan with { Width = plan.Height, Height = plan.Width };
    }

    public override void Draw(Canvas canvas, Box box)
    {
        var state = canvas.Graphics.Save();
        canvas.Graphics.TranslateTransform(box.X, box.Y + box.H);
        canvas.Graphics.RotateTransform(-90);
        base.Draw(canvas, new Box(0, 0, box.H, box.W));
        canvas.Graphics.Restore(state);
    }
}

internal sealed class Line : Element
{
    public float Thickness;
    public Color Color = Colors.Black;

    public override Plan Measure(float width, float height) =>
        Negative(width, height) || Thickness > height + Epsilon ? Plan.Wrap : new Plan(width, Thickness, Fit.Full);

    public override void Draw(Canvas canvas, Box box) => canvas.Fill(box with { H = Thickness }, Color);
}

/// An image fills the width (keeping its shape) or, with FitArea, the largest part of the box it fits.
/// Bytes that don't decode as an image give a blank square.
internal sealed class Picture(byte[] data) : Element
{
    public bool FitArea;
    private bool loaded;
    private XImage? image;
    private float ratio = 1;

    private void Load()
    {
        if (loaded) return;
        loaded = true;
        try
        {
            var info = SixLabors.ImageSharp.Image.Identify(data);
            if (info is null || info.Width <= 0 || info.Height <= 0) return;
            ratio = (float)info.Width / info.Height;
            image = XImage.FromStream(() => new MemoryStream(data));
        }
        catch (Exception e) when (e is SixLabors.ImageSharp.ImageFormatException or NotSupportedException or InvalidOperationException)
        {
            image = null;
            ratio = 1;
        }
    }

    public override Plan Measure(float width, float height)
    {
        if (Negative(width, height)) return Plan.Wrap;
        Load();
        if (FitArea)
            return width / ratio <= height
                ? new Plan(width, width / ratio, Fit.Full)
                : new Plan(height * ratio, height, Fit.Full);
        return width / ratio > height + Epsilon ? Plan.Wrap : new Plan(width, width / ratio, Fit.Full);
    }

    public override void Draw(Canvas canvas, Box box)
    {
        var plan = Measure(box.W, box.H);
        if (image is not null)
            canvas.Graphics.DrawImage(image, box.X, box.Y, plan.Width, plan.Height);
    }
}

internal sealed class ColumnElement : Element
{
    public readonly List<Slot> Items = [];
    public float Spacing;
    private int next;

    protected override IEnumerable<Element> Children => Items;

    private List<(int Index, Plan Plan, float Top)> Place(float width, float height)
    {
        var placed = new List<(int, Plan, float)>();
        var bottom = 0f;
        for (var i = next; i < Items.Count; i++)
        {
            var top = placed.Count == 0 ? 0 : bottom + Spacing;
            var plan = Items[i].Measure(width, height - top);
            if (plan.Fit == Fit.Wrap) break;
            placed.Add((i, plan, top));
            bottom = top + plan.Height;
            if (plan.Fit == Fit.Partial) break;
        }
        return placed;
    }

    public override Plan Measure(float width, float height)
    {
        if (Negative(width, height)) return Plan.Wrap;
        if (Items.Count == 0) return new Plan(0, 0, Fit.Full);
        var placed = Place(width, height);
        if (placed.Count == 0) return Plan.Wrap;
        var last = placed[^1];
        var full = last.Index == Items.Count - 1 && last.Plan.Fit == Fit.Full;
        return new Plan(placed.Max(p => p.Plan.Width), last.Top + last.Plan.Height, full ? Fit.Full : Fit.Partial);
    }

    public override void Draw(Canvas canvas, Box box)
    {
        var placed = Place(box.W, box.H);
        foreach (var (index, plan, top) in placed)
            Items[index].Draw(canvas, new Box(box.X, box.Y + top, box.W, plan.Height));
        if (placed.Count == 0) return;
        var last = placed[^1];
        next = last.Plan.Fit == Fit.Full ? last.Index + 1 : last.Index;
        if (next >= Items.Count) next = 0;
    }
}

internal enum RowItemKind { Constant, Relative, Auto }

/// Constant items take their size, auto items their content's width, relative items share the rest.
/// Items are drawn at the row's full height; an item that ends on one page stays empty on the next.
internal sealed class RowElement : Element
{
    public readonly List<(RowItemKind Kind, float Size, Slot Slot)> Items = [];
    public float Spacing;
    private readonly HashSet<int> done = [];

    protected override IEnumerable<Element> Children => Items.Select(i => i.Slot);

    private float[] Widths(float width, float height)
    {
        var widths = new float[Items.Count];
        var taken = Spacing * Math.Max(0, Items.Count - 1);
        var weights = 0f;
        for (var i = 0; i < Items.Count; i++)
        {
            if (Items[i].Kind == RowItemKind.Constant) taken += widths[i] = Items[i].Size;
            if (Items[i].Kind == RowItemKind.Relative) weights += Items[i].Size;
        }
        for (var i = 0; i < Items.Count; i++)
        {
            if (Items[i].Kind != RowItemKind.Auto) continue;
            taken += widths[i] = Items[i].Slot.Measure(Math.Max(0, width - taken), height).Width;
        }
        var rest = Math.Max(0, width - taken);
        for (var i = 0; i < Items.Count; i++)
            if (Items[i].Kind == RowItemKind.Relative)
                widths[i] = rest * Items[i].Size / weights;
        return widths;
    }

    public override Plan Measure(float width, float height)
    {
        if (Negative(width, height)) return Plan.Wrap;
        var widths = Widths(width, height);
        var tallest = 0f;
        var partial = false;
        for (var i = 0; i < Items.Count; i++)
        {
            if (done.Contains(i)) continue;
            var plan = Items[i].Slot.Measure(widths[i], height);
            if (plan.Fit == Fit.Wrap) return Plan.Wrap;
            tallest = Math.Max(tallest, plan.Height);
            partial |= plan.Fit == Fit.Partial;
        }
        var used = Items.Any(i => i.Kind == RowItemKind.Relative)
            ? width
            : widths.Sum() + Spacing * Math.Max(0, Items.Count - 1);
        return new Plan(used, tallest, partial ? Fit.Partial : Fit.Full);
    }

    public override void Draw(Canvas canvas, Box box)
    {
        var widths = Widths(box.W, box.H);
        var x = box.X;
        for (var i = 0; i < Items.Count; i++)
        {
            if (!done.Contains(i))
            {
                var plan = Items[i].Slot.Measure(widths[i], box.H);
                Items[i].Slot.Draw(canvas, new Box(x, box.Y, widths[i], box.H));
                if (plan.Fit == Fit.Full) done.Add(i);
            }
            x += widths[i] + Spacing;
        }
        if (done.Count == Items.Count) done.Clear();
    }
}

internal sealed class TableCell : Slot, ITableCellContainer
{
    public uint ColumnSpan = 1, RowSpan = 1;
    public int Row, Column;
}

/// Cells fill the grid left to right, skipping places that row-spanning cells above already hold.
/// A page break falls between rows, never inside a row or inside rows joined by a row span; the
/// header is drawn again on every page the table reaches.
internal sealed class TableElement : Element
{
    public readonly List<(bool Relative, float Size)> Columns = [];
    public readonly List<TableCell> HeaderCells = [];
    public readonly List<TableCell> Cells = [];
    private int nextRow;
    private Grid? header, body;
    private float laidOutWidth = float.NaN;
    private float[] columnX = [], columnWidth = [];

    /// Rows of placed cells; Tops[i] is where row i starts, Tops[Rows] the grid's height.
    private sealed record Grid(List<TableCell> Cells, float[] Tops, int[] SpanEnd)
    {
        public int Rows => SpanEnd.Length;
        public float Height(int first, int last) => Tops[last + 1] - Tops[first];
    }

    protected override IEnumerable<Element> Children => HeaderCells.Concat(Cells);

    public override void ApplyStyle(TextStyle style)
    {
        base.ApplyStyle(style);
        laidOutWidth = float.NaN;
    }

    private void LayOut(float width)
    {
        if (width == laidOutWidth) return;
        laidOutWidth = width;
        var fixedWidth = Columns.Where(c => !c.Relative).Sum(c => c.Size);
        var weights = Columns.Where(c => c.Relative).Sum(c => c.Size);
        var rest = Math.Max(0, width - fixedWidth);
        columnWidth = Columns.Select(c => c.Relative ? rest * c.Size / weights : c.Size).ToArray();
        columnX = new float[Columns.Count + 1];
        for (var i = 0; i < Columns.Count; i++) columnX[i + 1] = columnX[i] + columnWidth[i];
        header = BuildGrid(HeaderCells);
        body = BuildGrid(Cells);
    }

    private int Span(TableCell cell) => (int)Math.Clamp(cell.ColumnSpan, 1, (uint)Columns.Count);

    private float CellWidth(TableCell cell) => columnX[cell.Column + Span(cell)] - columnX[cell.Column];

    private Grid BuildGrid(List<TableCell> cells)
    {
        var taken = new HashSet<(int, int)>();
        int row = 0, column = 0, rows = 0;
        foreach (var cell in cells)
        {
            var span = Span(cell);
            while (column + span > Columns.Count || Enumerable.Range(column, span).Any(c => taken.Contains((row, c))))
            {
                if (++column + span > Columns.Count) (row, column) = (row + 1, 0);
            }
            (cell.Row, cell.Column) = (row, column);
            for (var r = row; r < row + cell.RowSpan; r++)
                for (var c = column; c < column + span; c++)
                    taken.Add((r, c));
            rows = Math.Max(rows, row + (int)cell.RowSpan);
            column += span;
        }

        // A row is as tall as its tallest cell; a cell spanning rows that needs more adds it to its last row.
        var heights = new float[rows];
        var spanEnd = Enumerable.Range(0, rows).ToArray();
        foreach (var cell in cells.OrderBy(c => c.RowSpan))
        {
            var last = cell.Row + (int)cell.RowSpan - 1;
            spanEnd[cell.Row] = Math.Max(spanEnd[cell.Row], last);
            var need = cell.Measure(CellWidth(cell), 1e6f).Height;
            var have = heights[cell.Row..(last + 1)].Sum();
            if (need > have) heights[last] += need - have;
        }
        var tops = new float[rows + 1];
        for (var i = 0; i < rows; i++) tops[i + 1] = tops[i] + heights[i];
        return new Grid(cells, tops, spanEnd);
    }

    /// The last body row that fits below the header, or nextRow - 1 when none does.
    private int LastRowThatFits(float height)
    {
        var space = height - header!.Tops[^1] + Epsilon;
        var last = nextRow - 1;
        for (var row = nextRow; row < body!.Rows;)
        {
            var end = row;
            for (var r = row; r <= end; r++) end = Math.Max(end, body.SpanEnd[r]);
            if (body.Height(nextRow, end) > space) break;
            last = end;
            row = end + 1;
        }
        return last;
    }

    public override Plan Measure(float width, float height)
    {
        if (Negative(width, height)) return Plan.Wrap;
        LayOut(width);
        var headerHeight = header!.Tops[^1];
        if (body!.Rows == 0)
            return headerHeight > height + Epsilon ? Plan.Wrap : new Plan(width, headerHeight, Fit.Full);
        var last = LastRowThatFits(height);
        if (last < nextRow) return Plan.Wrap;
        return new Plan(width, headerHeight + body.Height(nextRow, last), last == body.Rows - 1 ? Fit.Full : Fit.Partial);
    }

    public override void Draw(Canvas canvas, Box box)
    {
        LayOut(box.W);
        DrawRows(canvas, header!, 0, header!.Rows - 1, box.X, box.Y);
        if (body!.Rows == 0) return;
        var last = LastRowThatFits(box.H);
        DrawRows(canvas, body, nextRow, last, box.X, box.Y + header.Tops[^1]);
        nextRow = last + 1 >= body.Rows ? 0 : last + 1;
    }

    private void DrawRows(Canvas canvas, Grid grid, int first, int last, float x, float y)
    {
        foreach (var cell in grid.Cells.Where(c => c.Row >= first && c.Row <= last))
        {
            var box = new Box(x + columnX[cell.Column], y + grid.Tops[cell.Row] - grid.Tops[first],
                CellWidth(cell), grid.Height(cell.Row, cell.Row + (int)cell.RowSpan - 1));
            if (cell.Measure(box.W, box.H).Fit != Fit.Wrap)
                cell.Draw(canvas, box);
        }
    }
}

/// The primary layer sets the size; the other layers are drawn over the same box.
internal sealed class LayersElement : Element
{
    public readonly List<(Slot Slot, bool Primary)> Layers = [];

    protected override IEnumerable<Element> Children => Layers.Select(l => l.Slot);

    public override Plan Measure(float width, float height)
    {
        var primary = Layers.FirstOrDefault(l => l.Primary).Slot;
        return primary?.Measure(width, height) ?? new Slot().Measure(width, height);
    }

    public override void Draw(Canvas canvas, Box box)
    {
        foreach (var (slot, primary) in Layers)
            if (primary || slot.Measure(box.W, box.H).Fit != Fit.Wrap)
                slot.Draw(canvas, box);
    }
}

internal sealed class Canvas(XGraphics graphics, PdfPage page)
{
    public XGraphics Graphics => graphics;
    public PdfPage Page => page;

    public static XColor ToXColor(Color color) => XColor.FromArgb(color.A, color.R, color.G, color.B);

    public void Fill(Box box, Color color)
    {
        if (box.W > 0 && box.H > 0)
            graphics.DrawRectangle(new XSolidBrush(ToXColor(color)), box.X, box.Y, box.W, box.H);
    }
}
