/*
 * Writes the PDF bytes to a temporary file, runs pdftotext on it with "-" so the text goes to
 * standard output, and returns that text with white space collapsed; a non-zero exit fails the
 * test with the tool's error output.
 */
using System.Diagnostics;

namespace EvvoRix.Tests;

/// <summary>Reads a PDF back with poppler-utils (pdftotext).</summary>
internal static class Pdf
{
    /// <summary>The text in reading order, with each run of white space made one space.</summary>
    public static string Text(byte[] pdf)
    {
        // A null separator splits on any white space, and dropping empty entries turns line and
        // page breaks into single spaces.
        return string.Join(' ', Run("pdftotext", pdf, "{0} -").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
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
            // Runs even when the assertion throws, so no temporary file is left behind.
            File.Delete(file);
        }
    }
}
