/*
 * Shows the new recovery key and holds the user there until they confirm they have written it
 * down. Copy and print report through Notice, and Continue runs the shell's start sequence.
 */
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

public sealed class RecoveryKeyViewModel : ScreenViewModel
{
    private readonly ShellViewModel _shell;
    private bool _written;
    private string _notice = "";

    public RecoveryKeyViewModel(ShellViewModel shell, string key)
    {
        _shell = shell;
        Key = key;
        // Continue stays disabled until the Written box is ticked.
        Continue = new AsyncCommand(shell.StartAsync, () => Written);

        Copy = new AsyncCommand(async () =>
        {
            var ok = await Platform.Current.CopyTextAsync(Key);
            // When copying fails the message tells the user to copy the key by hand.
            Notice = ok ? "Copied." : "Could not copy. Select the key and copy it by hand.";
        });

        Print = new AsyncCommand(async () =>
        {
            var error = await Platform.Current.PrintRecoveryKeyAsync(Key);
            // Only a failed print changes Notice; a successful print leaves the previous message
            // as it was.
            if (error != null) Notice = error;
        });
    }

    public string Key { get; }

    public bool Written
    {
        get => _written;
        set => Set(ref _written, value);
    }

    public string Notice
    {
        get => _notice;
        private set => Set(ref _notice, value);
    }

    public AsyncCommand Continue { get; }
    public AsyncCommand Copy { get; }
    public AsyncCommand Print { get; }
}
