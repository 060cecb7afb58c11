/*
 * Shows the licence held by Renvovex and lets the person activate a key or check this computer in.
 * Both actions run through RunAsync, which receives the failures in Error. After a change they
 * reload the licence and then refresh the main banner. Until the first load returns, _licence is
 * null: StateText reads "Checking...", Message and Computer are empty, and ValidUntil reads "Not
 * applicable".
 */
using System.Windows;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>The licence state, the activation key and the installation code.</summary>
public sealed class LicenceViewModel : ScreenViewModel
{
    private readonly MainViewModel _main;
    private LicenceInfo? _licence;
    private string _key = "";
    private string _notice = "";

    public LicenceViewModel(MainViewModel main)
    {
        _main = main;
        // Activate is enabled only when the key has at least one character that is not white
        // space.
        Activate = new AsyncCommand(ActivateAsync, () => Key.Trim().Length > 0);
        CheckIn = new AsyncCommand(CheckInAsync);
        Buy = new RelayCommand(ShellViewModel.OpenBuyPage);
        // The load is started without being awaited, so the constructor returns before the licence
        // is known.
        _ = LoadAsync();
    }

    public string Key { get => _key; set => Set(ref _key, value); }

    public string Notice { get => _notice; private set { if (Set(ref _notice, value)) Raise(nameof(HasNotice)); } }
    public bool HasNotice => _notice.Length > 0;

    public string StateText => _licence?.State switch
    {
        "Trial" => "Free trial",
        "Active" => "Licensed",
        "Expiring" => "Licensed, ending soon",
        "Grace" => "Needs attention",
        "ReadOnly" => "Editing paused",
        "Invalid" => "Not valid on this computer",
        _ => "Checking..."
    };

    public string Message => _licence?.Message ?? "";
    /// <summary>
    /// The date is shown in the current culture's long format. It reads "Not applicable" when there
    /// is no licence or no end date.
    /// </summary>
    public string ValidUntil => _licence?.ValidUntil?.ToLocalTime().ToString("D") ?? "Not applicable";

    /// <summary>The first characters of the installation code, for a support conversation.</summary>
    public string Computer => _licence?.InstallationId.ToString()[..8] ?? "";

    public AsyncCommand Activate { get; }
    public AsyncCommand CheckIn { get; }
    public RelayCommand Buy { get; }

    private async Task LoadAsync()
    {
        var result = await _main.Api.GetAsync("/lite/licence");
        _licence = result.As<LicenceInfo>();
        // Each of these properties is computed from _licence, so each one is raised by name after
        // it is replaced.
        Raise(nameof(StateText));
        Raise(nameof(Message));
        Raise(nameof(ValidUntil));
        Raise(nameof(Computer));
    }

    private Task ActivateAsync() => RunAsync(async () =>
    {
        Notice = "";
        var result = await _main.Api.PostAsync("/lite/licence/activate", new { licenceKey = Key.Trim() });
        // On failure the typed key is kept, so the person can correct it and try again.
        if (!result.Ok) { Error = result.Problems; return; }
        Key = "";
        Notice = "Your licence is active. Thank you.";
        // The licence is reloaded before the banner, so this screen shows the new state as well.
        await LoadAsync();
        await _main.RefreshBannerAsync();
    });

    /// <summary>Ask Renvovex to check this computer in now.</summary>
    private Task CheckInAsync() => RunAsync(async () =>
    {
        Notice = "";
        var result = await _main.Api.PostAsync("/lite/licence/check-in", null);
        // The licence and banner are reloaded even after a failed check-in, so the screen shows
        // whatever state Renvovex now holds.
        if (!result.Ok) { Error = result.Problems; }
        else Notice = "Checked in with Renvovex. Your licence is up to date.";
        await LoadAsync();
        await _main.RefreshBannerAsync();
    });
}
