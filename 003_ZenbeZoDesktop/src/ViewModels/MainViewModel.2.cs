using System.Windows.Input;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>
/// Dashboard summary card; Open runs when the card is chosen, and Value is preformatted text shown
/// as given.
/// </summary>
public sealed record StatCard(string Label, string Value, string Glyph, ICommand Open)
{
    /// <summary>
    /// Overridden so the card reads as "Label: Value" wherever it is turned into text, instead of
    /// the record's generated member listing.
    /// </summary>
    public override string ToString() => Label + ": " + Value;
}

public sealed record AttentionItem(string Text, string Button, ICommand Command);

public sealed record QuickAction(string Title, string Glyph, ICommand Command)
{
    public override string ToString() => Title;
}

public sealed record RecentLine(string Title, string Detail, string Amount);

/// <summary>
/// Height is kept separately from the display string Value, so the chart never parses text to size
/// a bar.
/// </summary>
public sealed record Bar(string Label, string Value, double Height)
{
    public override string ToString() => Label + ": " + Value;
}
