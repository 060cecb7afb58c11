using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
namespace ZenbeZo.Desktop.Infrastructure;

// Every file the desktop produces goes through one of these dialogs, where the
// person chooses the folder and the name. Save, then open - the file lands
// somewhere they can keep it and opens in the viewer installed for that file type.
public static class FileSaver
{
    public const string Pdf = "PDF document (*.pdf)|*.pdf";
    public const string Csv = "CSV file (*.csv)|*.csv";
    public const string Xlsx = "Excel workbook (*.xlsx)|*.xlsx";
    public const string Images = "Pictures (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg";

    // Pick an existing file.
    // Null if the person cancelled, so callers can test for nothing.
    public static string? Pick(string filter, string title)
    {
        var d = new OpenFileDialog { Filter = filter, Title = title, CheckFileExists = true };
        return d.ShowDialog() == true ? d.FileName : null;
    }

    // Asks where to save, starting in Documents with the suggested name.
    // Null if the person cancelled.
    public static string? ChooseSavePath(string filter, string suggestedName, string title)
    {
        var d = new SaveFileDialog
        {
            Title = title,
            Filter = filter,
            FileName = suggestedName,
            DefaultExt = Path.GetExtension(suggestedName),
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
        };
        return d.ShowDialog() == true ? d.FileName : null;
    }

    /// <summary>
    /// Downloads first, then hands the bytes to the dialog overload. A failed fetch returns a null
    /// path with the server's error, or a fixed message when that error is null.
    /// </summary>
    public static async Task<(string? Path, string Error)> SaveAndOpenAsync(
        LiteApi api, string url, string suggestedName,
        string filter = Pdf)
    {
        var (bytes, error) = await api.DownloadAsync(url);
        if (bytes is null)
        {
            return (null, error ?? "The file could not be fetched.");
        }
        return await SaveAndOpenAsync(bytes, suggestedName, filter);
    }

    // What the server already produced, put somewhere the person keeps it and
    // opened in the viewer they have for that file type. Save, then open.
    public static async Task<(string? Path, string Error)> SaveAndOpenAsync(
        byte[] bytes, string suggestedName,
        string filter = Pdf)
    {
        var dialog = new SaveFileDialog
        {
            FileName = suggestedName,
            Filter = filter,
            Title = "Save as",
            DefaultExt = Path.GetExtension(suggestedName)
        };
        if (dialog.ShowDialog() != true)
        {
            // An empty error with a null path means the person cancelled, so callers can tell a
            // cancel from a failure.
            return (null, "");
        }

        try
        {
            await File.WriteAllBytesAsync(dialog.FileName, bytes);
            // UseShellExecute hands the path to the shell, which opens it in the viewer registered
            // for its extension; without it, Process.Start would try to run the file itself.
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(dialog.FileName) { UseShellExecute = true });
            return (dialog.FileName, "");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or Win32Exception)
        {
            return (null, "The file could not be saved there. Choose another place.");
        }
    }
}
