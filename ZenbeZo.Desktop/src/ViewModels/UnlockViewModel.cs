/*
 * Takes the school's recovery key and posts it to the unlock endpoint, then runs the shell's start
 * sequence again on success.
 */
using System.Net.Http.Json;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

public sealed class UnlockViewModel : ScreenViewModel
{
    private readonly ShellViewModel _shell;
    private string _key = "";

    public UnlockViewModel(ShellViewModel shell)
    {
        _shell = shell;
        // Unlock is enabled only when the key has text other than spaces.
        Unlock = new AsyncCommand(UnlockAsync, () => RecoveryKey.Trim().Length > 0);
    }

    public string RecoveryKey
    {
        get => _key;
        set => Set(ref _key, value);
    }

    public AsyncCommand Unlock { get; }

    private Task UnlockAsync() => RunAsync(async () =>
    {
        // Spaces around a pasted key are trimmed before it is sent.
        var result = await _shell.Api.PostAsync("/lite/unlock", new { recoveryKey = RecoveryKey.Trim() });
        if (!result.Ok)
        {
            Error = result.Problems;
            return;
        }

        // Failures keep the typed key so it can be corrected; success runs the start sequence
        // again instead of choosing the next screen here.
        await _shell.StartAsync();
    });
}
