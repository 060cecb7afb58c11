namespace ZenbeZo.Desktop.Infrastructure;

/// What the application asks of the desktop rather than doing itself.
/// Clipboard, printing, the browser and the uninstaller all reach outside
/// the process. It also keeps the rest of the application testable
/// without opening dialogs over the tests.
public interface IPlatformServices
{
    Task<bool> CopyTextAsync(string text);
    /// <summary>
    /// WpfPlatform always returns null.
    /// </summary>
    Task<string?> PrintRecoveryKeyAsync(string key);
    void OpenUrl(string url);
    void ShowFolder(string path);
    // Only an installed copy has Update.exe beside it; the uninstall screen
    // needs to be able to say when there is none.
    bool CanUninstall { get; }
    /// <summary>
    /// Shown when CanUninstall is false.
    /// </summary>
    string UninstallSteps { get; }
    void StartUninstall();
}
