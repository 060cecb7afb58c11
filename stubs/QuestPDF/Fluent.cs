// Stand-in for QuestPDF (see Infrastructure.cs): the fluent calls that build documents, and PDF output.
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using QuestPDF.Layout;

namespace QuestPDF.Fluent;

public sealed class Document : IDocument
{
    private readonly Action<IDocumentContainer> compose;

    private Document(Action<IDocumentContainer> compose) => this.compose = compose;

    public static Document Create(Action<IDocumentContainer> handler) => new(handler);

    /// <summary>One document holding the pages of each given document, in order.</summary>
    public static Document Merge(IEnumerable<IDocument> documents)
    {
        var list = documents.ToList();
        return new Document(container => list.ForEach(document => document.Compose(container)));
    }

    public void Compose(IDocumentContainer container) => compose(container);
}

internal sealed class DocumentContainer : IDocumentContainer
{
    public readonly List<PageDescriptor> Pages = [];
}

public sealed class PageDescriptor
{
    internal PageSize PageSize = PageSizes.A4;
    internal float Left, Top, Right, Bottom;
    internal Func<TextStyle, TextStyle> Style = style => style;
    internal readonly Slot ContentSlot = new(), FooterSlot = new(), ForegroundSlot = new();

    public void Size(PageSize size) => PageSize = size;

    /// <summary>
    /// Every Unit argument in this file is ignored, so all sizes, margins, paddings and borders are
    /// taken as points; QuestPDF instead converts the value from the given unit, such as
    /// centimetres or inches.
    /// </summary>
    public void Margin(float value, Unit unit = Unit.Point) => Left = Top = Right = Bottom = value;

    public void MarginLeft(float value, Unit unit = Unit.Point) => Left = value;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Style = handler;

    /// <summary>The space between the margins above the footer; it flows onto further pages.</summary>
    public IContainer Content() => ContentSlot;

    /// <summary>Drawn at the foot of every page.</summary>
    public IContainer Footer() => FooterSlot;

    /// <summary>Drawn over the whole page, margins included, on every page.</summary>
    public IContainer Foreground() => ForegroundSlot;
}

public sealed class ColumnDescriptor
{
    internal readonly ColumnElement Column = new();

    public void Spacing(float value, Unit unit = Unit.Point) => Column.Spacing = value;

    public IContainer Item()
    {
        var slot = new Slot();
        Column.Items.Add(slot);
        return slot;
    }
}

public sealed class RowDescriptor
{
    internal readonly RowElement Row = new();

    public void Spacing(float value, Unit unit = Unit.Point) => Row.Spacing = value;

    public IContainer RelativeItem(float size = 1) => Add(RowItemKind.Relative, size);

    public IContainer ConstantItem(float size, Unit unit = Unit.Point) => Add(RowItemKind.Constant, size);

    public IContainer AutoItem() => Add(RowItemKind.Auto, 0);

    private Slot Add(RowItemKind kind, float size)
    {
        var slot = new Slot();
        Row.Items.Add((kind, size, slot));
        return slot;
    }
}

public sealed class TableDescriptor
{
    internal readonly TableElement Table = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) =>
        handler(new TableColumnsDefinitionDescriptor(Table));

    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(Table.HeaderCells));

    public ITableCellContainer Cell() => new TableCellDescriptor(Table.Cells).Cell();
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly TableElement table;

    internal TableColumnsDefinitionDescriptor(TableElement table) => this.table = table;

    public void RelativeColumn(float size = 1) => table.Columns.Add((true, size));

    public void ConstantColumn(float size, Unit unit = Unit.Point) => table.Columns.Add((false, size));
}

public sealed class TableCellDescriptor
{
    private readonly List<TableCell> cells;

    internal TableCellDescriptor(List<TableCell> cells) => this.cells = cells;

    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        cells.Add(cell);
        return cell;
    }
}

public sealed class LayersDescriptor
{
    internal readonly LayersElement Layers = new();

    public IContainer PrimaryLayer() => Add(true);

    public IContainer Layer() => Add(false);

    private Slot Add(bool primary)
    {
        var slot = new Slot();
        Layers.Layers.Add((slot, primary));
        return slot;
    }
}

/// <summary>Styles one span; the alignment applies to the whole paragraph.</summary>
public sealed class TextSpanDescriptor
{
    private readonly TextBlock block;
    private readonly TextSpan span;

    internal TextSpanDescriptor(TextBlock block, TextSpan span) => (this.block, this.span) = (block, span);

    private TextSpanDescriptor Style(Func<TextStyle, TextStyle> change)
    {
        span.Style = change(span.Style);
        return this;
    }

    public TextSpanDescriptor FontSize(float size) => Style(s => s.FontSize(size));
    public TextSpanDescriptor FontColor(Color color) => Style(s => s.FontColor(color));
    public TextSpanDescriptor FontFamily(string family) => Style(s => s.FontFamily(family));
    public TextSpanDescriptor Bold() => Style(s => s.Bold());
    public TextSpanDescriptor SemiBold() => Style(s => s.SemiBold());
    public TextSpanDescriptor Italic() => Style(s => s.Italic());
    public TextSpanDescriptor LetterSpacing(float spacing) => Style(s => s.LetterSpacing(spacing));
    public TextSpanDescriptor LineHeight(float factor) => Style(s => s.LineHeight(factor));

    public TextSpanDescriptor AlignCenter()
    {
        block.Align = 0.5f;
        return this;
    }
}

public sealed class TextDescriptor
{
    internal readonly TextBlock Block = new();

    public TextSpanDescriptor Span(string? text) => Add(text, null);

    public TextSpanDescriptor Hyperlink(string? text, string url) => Add(text, url);

    public void AlignCenter() => Block.Align = 0.5f;

    private TextSpanDescriptor Add(string? text, string? url)
    {
        var span = new TextSpan { Text = text ?? "", Url = url };
        Block.Spans.Add(span);
        return new TextSpanDescriptor(Block, span);
    }
}

public sealed class ImageDescriptor
{
    private readonly Picture picture;

    internal ImageDescriptor(Picture picture) => this.picture = picture;

    /// <summary>Scales the image to the largest size that fits the space, keeping its shape.</summary>
    public ImageDescriptor FitArea()
    {
        picture.FitArea = true;
        return this;
    }
}

public sealed class LineDescriptor
{
    private readonly Line line;

    internal LineDescriptor(Line line) => this.line = line;

    public LineDescriptor LineColor(Color color)
    {
        line.Color = color;
        return this;
    }
}

public static class DocumentContainerExtensions
{
    public static void Page(this IDocumentContainer container, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((DocumentContainer)container).Pages.Add(page);
    }
}

public static class ContainerExtensions
{
    private static T Attach<T>(this IContainer container, T element) where T : Element
    {
        ((Slot)container).Child = element;
        return element;
    }

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static IContainer Padding(this IContainer container, float value, Unit unit = Unit.Point) =>
        container.Attach(new Padding { Left = value, Top = value, Right = value, Bottom = value });

    public static IContainer PaddingVertical(this IContainer container, float value, Unit unit = Unit.Point) =>
        container.Attach(new Padding { Top = value, Bottom = value });

    public static IContainer PaddingHorizontal(this IContainer container, float value, Unit unit = Unit.Point) =>
        container.Attach(new Padding { Left = value, Right = value });

    public static IContainer PaddingTop(this IContainer container, float value, Unit unit = Unit.Point) =>
        container.Attach(new Padding { Top = value });

    public static IContainer PaddingBottom(this IContainer container, float value, Unit unit = Unit.Point) =>
        container.Attach(new Padding { Bottom = value });

    public static IContainer PaddingLeft(this IContainer container, float value, Unit unit = Unit.Point) =>
        container.Attach(new Padding { Left = value });

    public static IContainer PaddingRight(this IContainer container, float value, Unit unit = Unit.Point) =>
        container.Attach(new Padding { Right = value });

    // Border widths and colour set one after another on the same container shape one border.
    private static IContainer Edge(IContainer container, Action<Border> set)
    {
        var border = container is Border { Child: null } existing ? existing : container.Attach(new Border());
        set(border);
        return border;
    }

    public static IContainer Border(this IContainer container, float value, Unit unit = Unit.Point) =>
        Edge(container, border => border.Left = border.Top = border.Right = border.Bottom = value);

    public static IContainer BorderTop(this IContainer container, float value, Unit unit = Unit.Point) =>
        Edge(container, border => border.Top = value);

    public static IContainer BorderBottom(this IContainer container, float value, Unit unit = Unit.Point) =>
        Edge(container, border => border.Bottom = value);

    public static IContainer BorderLeft(this IContainer container, float value, Unit unit = Unit.Point) =>
        Edge(container, border => border.Left = value);

    public static IContainer BorderRight(this IContainer container, float value, Unit unit = Unit.Point) =>
        Edge(container, border => border.Right = value);

    public static IContainer BorderColor(this IContainer container, Color color) =>
        Edge(container, border => border.Color = color);

    public static IContainer Background(this IContainer container, Color color) =>
        container.Attach(new Background { Color = color });

    public static IContainer AlignLeft(this IContainer container) => container.Attach(new Align { Horizontal = 0 });
    public static IContainer AlignCenter(this IContainer container) => container.Attach(new Align { Horizontal = 0.5f });
    public static IContainer AlignRight(this IContainer container) => container.Attach(new Align { Horizontal = 1 });
    public static IContainer AlignTop(this IContainer container) => container.Attach(new Align { Vertical = 0 });
    public static IContainer AlignMiddle(this IContainer container) => container.Attach(new Align { Vertical = 0.5f });
    public static IContainer AlignBottom(this IContainer container) => container.Attach(new Align { Vertical = 1 });

    public static IContainer Width(this IContainer container, float value, Unit unit = Unit.Point) =>
        container.Attach(new Constrained { MinWidth = value, MaxWidth = value });

    public static IContainer Height(this IContainer container, float value, Unit unit = Unit.Point) =>
        container.Attach(new Constrained { MinHeight = value, MaxHeight = value });

    public static IContainer MinHeight(this IContainer container, float value, Unit unit = Unit.Point) =>
        container.Attach(new Constrained { MinHeight = value });

    public static IContainer MaxHeight(this IContainer container, float value, Unit unit = Unit.Point) =>
        container.Attach(new Constrained { MaxHeight = value });

    public static IContainer ShowEntire(this IContainer container) => container.Attach(new ShowEntire());

    public static IContainer EnsureSpace(this IContainer container) => container.Attach(new EnsureSpace());

    public static IContainer Rotate(this IContainer container, float degrees) =>
        container.Attach(new Rotate { Degrees = degrees });

    public static IContainer RotateLeft(this IContainer container) => container.Attach(new RotateLeft());

    public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> handler) =>
        container.Attach(new DefaultStyle { Style = handler });

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var descriptor = new ColumnDescriptor();
        handler(descriptor);
        container.Attach(descriptor.Column);
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var descriptor = new RowDescriptor();
        handler(descriptor);
        container.Attach(descriptor.Row);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var descriptor = new TableDescriptor();
        handler(descriptor);
        container.Attach(descriptor.Table);
    }

    public static void Layers(this IContainer container, Action<LayersDescriptor> handler)
    {
        var descriptor = new LayersDescriptor();
        handler(descriptor);
        container.Attach(descriptor.Layers);
    }

    public static TextSpanDescriptor Text(this IContainer container, string? text)
    {
        var descriptor = new TextDescriptor();
        var span = descriptor.Span(text);
        container.Attach(descriptor.Block);
        return span;
    }

    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        var descriptor = new TextDescriptor();
        handler(descriptor);
        container.Attach(descriptor.Block);
    }

    public static ImageDescriptor Image(this IContainer container, byte[] data) =>
        new(container.Attach(new Picture(data)));

    public static LineDescriptor LineHorizontal(this IContainer container, float thickness, Unit unit = Unit.Point) =>
        new(container.Attach(new Line { Thickness = thickness }));

    public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint columns)
    {
        ((TableCell)cell).ColumnSpan = columns;
        return cell;
    }

    public static ITableCellContainer RowSpan(this ITableCellContainer cell, uint rows)
    {
        ((TableCell)cell).RowSpan = rows;
        return cell;
    }
}

public static class GenerateExtensions
{
    /// <summary>Lays the document out and returns the PDF file's bytes.</summary>
    public static byte[] GeneratePdf(this IDocument document)
    {
        var container = new DocumentContainer();
        document.Compose(container);
        using var pdf = new PdfDocument();
        foreach (var page in container.Pages)
            Render(pdf, page);
        using var output = new MemoryStream();
        pdf.Save(output, false);
        return output.ToArray();
    }

    /// <summary>Adds pages until the page's content has been drawn to its end.</summary>
    private static void Render(PdfDocument pdf, PageDescriptor spec)
    {
        var style = spec.Style(TextStyle.Empty);
        foreach (var slot in new[] { spec.ContentSlot, spec.FooterSlot, spec.ForegroundSlot })
            slot.ApplyStyle(style);

        var (pageWidth, pageHeight) = (spec.PageSize.Width, spec.PageSize.Height);
        var (x, y) = (spec.Left, spec.Top);
        var (width, height) = (pageWidth - spec.Left - spec.Right, pageHeight - spec.Top - spec.Bottom);
        while (true)
        {
            var page = pdf.AddPage();
            page.Width = XUnit.FromPoint(pageWidth);
            page.Height = XUnit.FromPoint(pageHeight);
            using var graphics = XGraphics.FromPdfPage(page);
            var canvas = new Canvas(graphics, page);

            var footer = spec.FooterSlot.Measure(width, height);
            // Layout failures throw InvalidOperationException in this stub, whereas QuestPDF
            // reports them with its own DocumentLayoutException.
            if (footer.Fit != Fit.Full)
                throw new InvalidOperationException("The page footer does not fit on the page.");
            var contentHeight = height - footer.Height;
            var content = spec.ContentSlot.Measure(width, contentHeight);
            if (content.Fit == Fit.Wrap)
                throw new InvalidOperationException(
                    "The content cannot be laid out: an element that cannot be split is larger than the page's content area.");

            spec.ContentSlot.Draw(canvas, new Box(x, y, width, contentHeight));
            spec.FooterSlot.Draw(canvas, new Box(x, y + height - footer.Height, width, footer.Height));
            if (spec.ForegroundSlot.Measure(pageWidth, pageHeight).Fit != Fit.Wrap)
                spec.ForegroundSlot.Draw(canvas, new Box(0, 0, pageWidth, pageHeight));

            if (content.Fit == Fit.Full) return;
        }
    }
}
