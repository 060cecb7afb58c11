using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZenbeZo.Desktop.Infrastructure;

/// Everything the application needs from the desktop it is running on.
/// Dialogs, printing files and opening the browser are how the application
/// looks to the person at the keyboard, so this implementation is what a real
/// launch uses.
public sealed class WpfPlatform : IPlatformServices
{
    public Task<bool> CopyTextAsync(string text)
    {
        try
        {
            // The clipboard can be held by another process, which surfaces as a COMException and
            // is reported back as false.
            Clipboard.SetText(text);
            return Task.FromResult(true);
        }
        catch (System.Runtime.InteropServices.COMException)
        {
            return Task.FromResult(false);
        }
    }

    public Task<string?> PrintRecoveryKeyAsync(string key)
    {
        var dialog = new PrintDialog();
        // Returns null both on cancel and after printing, so callers cannot tell the two apart.
        if (dialog.ShowDialog() != true) return Task.FromResult<string?>(null);
        var page = new FlowDocument(new Paragraph(new Run("ZenbeZo recovery key")) { FontSize = 22, FontWeight = FontWeights.SemiBold })
        {
            PagePadding = new Thickness(72),
            ColumnWidth = double.PositiveInfinity,
            PageWidth = dialog.PrintableAreaWidth,
            PageHeight = dialog.PrintableAreaHeight,
        };
        page.Blocks.Add(new Paragraph(new Run("Keep this paper somewhere safe. It opens your school's data if this computer is replaced or Windows is reinstalled. Renvovex cannot recover it for you.")));
        // A monospaced font at a large size keeps the key's characters easy to tell apart.
        page.Blocks.Add(new Paragraph(new Run(key)) { FontFamily = new FontFamily("Consolas"), FontSize = 24, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 24, 0, 0) });
        dialog.PrintDocument(((IDocumentPaginatorSource)page).DocumentPaginator, "ZenbeZo recovery key");
        return Task.FromResult<string?>(null);
    }

    public void OpenUrl(string url) =>
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

    // ArgumentList quotes the path as a single argument, so a folder name
    // holding spaces or & reaches explorer.exe intact.
    public void ShowFolder(string path)
    {
        try { Process.Start(new ProcessStartInfo("explorer.exe") { ArgumentList = { path }, UseShellExecute = false }); }
        catch (Exception e) when (e is System.ComponentModel.Win32Exception or InvalidOperationException) { }
    }

    // The uninstaller sits beside the install folder. A file that may be
    // missing is looked for rather than assumed.
    static string? Uninstaller
    {
        get
        {
            // The path resolves to the parent of the app folder; for example, Base\current\ gives
            // Base\Update.exe.
            var up = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "Update.exe"));
            return File.Exists(up) ? up : null;
        }
    }
    public bool CanUninstall => Uninstaller is not null;

    public string UninstallSteps => "This copy was not put here by the installer, so remove it by deleting the folder it runs from.";

    public void StartUninstall()
    {
        var up = Uninstaller;
        if (up is null) return;

        // Close once the removal has begun. Staying open until it finishes would
        // leave a window that no longer answers for however long the machine
        // takes to delete files.
        UpdateService.BeforeRestart?.Invoke();
        Process.Start(new ProcessStartInfo(up, "--uninstall") { UseShellExecute = false });
        Application.Current.Shutdown();
    }
}
