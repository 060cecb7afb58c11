using System.Diagnostics;

namespace ZenbeZo.Host.Tests;

/// <summary>Reads a PDF back with poppler-utils' pdftotext.</summary>
internal static class Pdf
{
    /// <summary>The text in reading order, with each run of white space made one space.</summary>
    public static string Text(byte[] pdf)
    {
        var file = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(file, pdf);
            using var process = Process.Start(new ProcessStartInfo("pdftotext", $"-layout {file} -") { RedirectStandardOutput = true })!;
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return string.Join(' ', output.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
