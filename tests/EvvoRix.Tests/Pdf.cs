using System.Diagnostics;

namespace EvvoRix.Tests;

/// <summary>Reads a PDF back with poppler-utils (pdftotext, pdfinfo).</summary>
internal static class Pdf
{
    /// <summary>The text in reading order, with each run of white space made one space.</summary>
    public static string Text(byte[] pdf, int? page = null)
    {
        var range = page is null ? "" : $"-f {page} -l {page} ";
        return string.Join(' ', Run("pdftotext", pdf, range + "{0} -").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
    }

    public static int Pages(byte[] pdf)
    {
        var info = Run("pdfinfo", pdf, "{0}");
        var line = info.Split('\n').Single(l => l.StartsWith("Pages:"));
        return int.Parse(line["Pages:".Length..].Trim());
    }

    private static string Run(string tool, byte[] pdf, string args)
    {
        var file = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(file, pdf);
            using var process = Process.Start(new ProcessStartInfo(tool, string.Format(args, file))
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            })!;
            var output = process.StandardOutput.ReadToEnd();
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, $"{tool} failed: {error}");
            return output;
        }
        finally
        {
            File.Delete(file);
        }
    }
}
