/*
 * Posts the trimmed licence key to the activation endpoint, then either opens setup with the
 * licence's school name or restarts the shell. A failed call shows its problems in Error and
 * leaves the screen as it is.
 */
using System.Net.Http.Json;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

public sealed class ActivateViewModel : ScreenViewModel
{
    private readonly ShellViewModel _shell;
    private string _licenceKey = "";

    public ActivateViewModel(ShellViewModel shell)
    {
        _shell = shell;
        // The key must have some non-space text, so "  " trims to length 0 and keeps Activate
        // disabled.
        Activate = new AsyncCommand(ActivateAsync, () => LicenceKey.Trim().Length > 0);
        // Back restarts the shell from the top.
        Back = new AsyncCommand(shell.StartAsync);
    }

    public string LicenceKey
    {
        get => _licenceKey;
        set => Set(ref _licenceKey, value);
    }

    public AsyncCommand Activate { get; }
    public AsyncCommand Back { get; }

    private Task ActivateAsync() => RunAsync(async () =>
    {
        var result = await _shell.Api.PostAsync("/lite/licence/activate", new { licenceKey = LicenceKey.Trim() });
        if (!result.Ok)
        {
            Error = result.Problems;
            return;
        }

        // Before setup, activation leads into setup with the school name from the licence filled
        // in; otherwise the shell restarts.
        if (_shell.EngineState == "NotSetUp")
            _shell.ShowSetup(result.As<LicenceInfo>()?.SchoolName);
        else
            await _shell.StartAsync();
    });
}
