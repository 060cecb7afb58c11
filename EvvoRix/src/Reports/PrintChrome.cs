/*
 * Registers the embedded font files with QuestPDF once per process, and defines the shared print
 * data: the branding shown in headers and a label/value pair.
 */
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Reflection;

namespace EvvoRix.Reports;

/// Sora and Great Vibes, embedded so exports don't depend on the host having
/// either font installed.
public static class PrintFonts
{
    public const string Sora = "Sora";
    public const string GreatVibes = "Great Vibes";

    public static void Register() => _ = Registration.Value;

    /// <summary>
    /// Lazy defaults to thread-safe single execution, so concurrent first calls register the fonts
    /// only once. If a font is missing, the exception is cached and rethrown on every later
    /// Register call.
    /// </summary>
    private static readonly Lazy<bool> Registration = new(() =>
    {
        var assembly = typeof(PrintFonts).Assembly;
        RegisterFont(assembly, "Sora-Regular.ttf");
        RegisterFont(assembly, "Sora-Bold.ttf");
        RegisterFont(assembly, "GreatVibes-Regular.ttf");
        return true;
    });

    private static void RegisterFont(Assembly assembly, string fileName)
    {
        // Matches on the end of the name, ignoring case, because manifest resource names carry a
        // namespace and folder prefix; the first match wins.
        var resourceName = Array.Find(assembly.GetManifestResourceNames(),
            n => n.EndsWith(fileName, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"Embedded font '{fileName}' was not found.");

        // The stream is disposed as soon as RegisterFont returns.
        using var stream = assembly.GetManifestResourceStream(resourceName)!;
        FontManager.RegisterFont(stream);
    }
}

/// Institution identity as it appears in the print header.
public record PrintBrand
{
    public required string SchoolName { get; init; }
    public string? Motto { get; init; }
    public string? Address { get; init; }
    public string? Phone { get; init; }
    public string? Email { get; init; }
    public byte[]? Logo { get; init; }
}

public readonly record struct InfoItem(string Label, string Value);
