// Stand-in for QuestPDF (see Infrastructure.cs): the colours and page sizes the reports name.
using QuestPDF.Infrastructure;

namespace QuestPDF.Helpers;

public sealed record PageSize(float Width, float Height)
{
    public PageSize Landscape() => new(Math.Max(Width, Height), Math.Min(Width, Height));
    public PageSize Portrait() => new(Math.Min(Width, Height), Math.Max(Width, Height));
}

/// <summary>
/// Only A3, A4 and A5 exist here; QuestPDF's PageSizes has many more, Letter among them.
/// </summary>
public static class PageSizes
{
    public static PageSize A3 => new(841.89f, 1190.55f);
    public static PageSize A4 => new(595.28f, 841.89f);
    public static PageSize A5 => new(419.53f, 595.28f);
}

/// <summary>Material design palette entries: Lighten5..1 = 50..400, Medium = 500, Darken1..4 = 600..900.</summary>
public static class Colors
{
    /// <summary>
    /// Only the entries below exist here; QuestPDF's Colors covers every shade of the whole
    /// Material palette.
    /// </summary>
    public static Color White => Color.FromHex("#FFFFFF");
    public static Color Black => Color.FromHex("#000000");

    public static class Grey
    {
        public static Color Lighten5 => Color.FromHex("#FAFAFA");
        public static Color Lighten4 => Color.FromHex("#F5F5F5");
        public static Color Lighten3 => Color.FromHex("#EEEEEE");
        public static Color Lighten2 => Color.FromHex("#E0E0E0");
        public static Color Lighten1 => Color.FromHex("#BDBDBD");
        public static Color Medium => Color.FromHex("#9E9E9E");
        public static Color Darken1 => Color.FromHex("#757575");
        public static Color Darken2 => Color.FromHex("#616161");
        public static Color Darken3 => Color.FromHex("#424242");
    }

    public static class Blue
    {
        public static Color Lighten3 => Color.FromHex("#90CAF9");
        public static Color Darken2 => Color.FromHex("#1976D2");
        public static Color Darken3 => Color.FromHex("#1565C0");
    }

    public static class BlueGrey
    {
        public static Color Darken4 => Color.FromHex("#263238");
    }

    public static class Green
    {
        public static Color Darken2 => Color.FromHex("#388E3C");
    }

    public static class Red
    {
        public static Color Darken2 => Color.FromHex("#D32F2F");
    }

    public static class Amber
    {
        public static Color Lighten4 => Color.FromHex("#FFECB3");
        public static Color Darken2 => Color.FromHex("#FFA000");
        public static Color Darken3 => Color.FromHex("#FF8F00");
    }
}
