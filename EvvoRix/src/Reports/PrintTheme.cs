/*
 * Default theme values and two helpers: colour parsing with a fallback, and initials used when no
 * logo image exists.
 */
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

public static class PrintTheme
{
    public const string DefaultMotto = "Education is key";

    public static Color DefaultPrimary => Colors.Blue.Darken3;
    public static Color DefaultSecondary => Colors.Blue.Lighten3;
    public static Color NeutralStripe => Colors.Grey.Lighten4;

    /// <summary>
    /// Blank input, and any exception Color.FromHex throws on the hex text, both give back the
    /// fallback.
    /// </summary>
    public static Color ParseColor(string? hex, Color fallback)
    {
        if (string.IsNullOrWhiteSpace(hex)) return fallback;
        try { return Color.FromHex(hex); }
        catch { return fallback; }
    }

    /// <summary>
    /// Splits on spaces only. "Green Valley School" gives "GV", "Academy" gives "AC", "X" gives
    /// "X", and an empty or all-space name gives "?".
    /// </summary>
    public static string GetInitials(string name)
    {
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length >= 2
            ? $"{parts[0][0]}{parts[1][0]}".ToUpperInvariant()
            : parts.Length == 1
                ? (parts[0].Length >= 2 ? parts[0][..2] : parts[0]).ToUpperInvariant()
                : "?";
    }
}
