// Stand-in for QuestPDF, written for this repo from the calls its reports make (QuestPDF is not
// served by any package registry here). It holds only the types and members those callers use,
// builds the element tree their fluent calls describe, lays it out on pages and draws it with
// PdfSharpCore. Fonts come from Debian's fonts-dejavu unless a registered font has the family asked for.
using System.Globalization;

namespace QuestPDF
{
    using QuestPDF.Infrastructure;

    public static class Settings
    {
        public static LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType
    {
        Professional
    }

    /// <summary>Lengths are given in points; the callers use no other unit.</summary>
    public enum Unit
    {
        Point
    }

    public interface IContainer
    {
    }

    public interface ITableCellContainer : IContainer
    {
    }

    public interface IDocumentContainer
    {
    }

    public interface IDocument
    {
        void Compose(IDocumentContainer container);
    }

    public readonly struct Color
    {
        private readonly uint argb;

        private Color(uint argb) => this.argb = argb;

        internal byte A => (byte)(argb >> 24);
        internal byte R => (byte)(argb >> 16);
        internal byte G => (byte)(argb >> 8);
        internal byte B => (byte)argb;

        /// <summary>Reads "#RRGGBB" or "#AARRGGBB" (the '#' is optional).</summary>
        public static Color FromHex(string hex)
        {
            var digits = hex.Trim().TrimStart('#');
            if (digits.Length is not (6 or 8) || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
                throw new ArgumentException($"'{hex}' is not a hex colour.", nameof(hex));
            return new Color(digits.Length == 6 ? 0xFF000000 | value : value);
        }

        public Color WithAlpha(float alpha) =>
            new(((uint)Math.Round(Math.Clamp(alpha, 0f, 1f) * 255) << 24) | (argb & 0x00FFFFFF));

        public static implicit operator string(Color color) => color.ToString();

        public override string ToString() =>
            A == 0xFF ? $"#{argb & 0x00FFFFFF:X6}" : $"#{argb:X8}";
    }

    /// <summary>
    /// A text style in which every unset value is taken from the enclosing style.
    /// </summary>
    public sealed record TextStyle
    {
        internal static readonly TextStyle Empty = new();

        private TextStyle()
        {
        }

        internal string? Family { get; init; }
        internal float? Size { get; init; }
        internal Color? Colour { get; init; }
        internal bool? IsBold { get; init; }
        internal bool? IsItalic { get; init; }
        internal float? Spacing { get; init; }
        internal float? Height { get; init; }

        public TextStyle FontFamily(string family) => this with { Family = family };
        public TextStyle FontSize(float size) => this with { Size = size };
        public TextStyle FontColor(Color color) => this with { Colour = color };
        public TextStyle Bold() => this with { IsBold = true };
        internal TextStyle SemiBold() => this with { IsBold = true };
        internal TextStyle Italic() => this with { IsItalic = true };
        internal TextStyle LetterSpacing(float spacing) => this with { Spacing = spacing };
        internal TextStyle LineHeight(float factor) => this with { Height = factor };

        internal TextStyle Over(TextStyle parent) => new()
        {
            Family = Family ?? parent.Family,
            Size = Size ?? parent.Size,
            Colour = Colour ?? parent.Colour,
            IsBold = IsBold ?? parent.IsBold,
            IsItalic = IsItalic ?? parent.IsItalic,
            Spacing = Spacing ?? parent.Spacing,
            Height = Height ?? parent.Height
        };
    }
}
