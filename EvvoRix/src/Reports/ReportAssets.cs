using System.Reflection;

namespace EvvoRix.Reports;

/// <summary>
/// Static assets embedded into the shared library so the report builders
/// render without depending on files being copied next to the executable.
/// </summary>
public static class ReportAssets
{
    private static string Load(string fileName)
    {
        var asm = typeof(ReportAssets).Assembly;
        // Matches by suffix, ignoring case, because manifest names carry a namespace and folder
        // prefix; if several resources share the suffix, the first one listed wins.
        var name = asm.GetManifestResourceNames()
            .FirstOrDefault(n => n.EndsWith(fileName, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException(
                $"Embedded report asset '{fileName}' was not found.");

        // A listed name always resolves to a stream, so the null-forgiving operator holds.
        using var stream = asm.GetManifestResourceStream(name)!;
        using var reader = new StreamReader(stream);
        // The whole file is read into memory as text.
        return reader.ReadToEnd();
    }

    /// <summary>Placeholder avatar used when a student's photo can't be loaded.</summary>
    public static string StudentFallbackSvg { get; } = Load("student-fallback.svg");
}
