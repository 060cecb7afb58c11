/*
 * Every screen change goes through Show, which sets ShowArt, disposes the outgoing screen if it is
 * disposable and then sets Current. The problem screen's Retry and SignOutAsync both rerun
 * StartAsync, so each of them re-checks the engine state from scratch. ShowMain is the only route
 * that hides the artwork.
 */
using System.Text.Json;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

    /// <summary>
    /// Owns which screen is on display. On startup it asks the engine where it is and lands on the
    /// right screen: the unlock form, the landing page, the change-of-password form or the
    /// application.
    /// </summary>
    public sealed class ShellViewModel : ObservableObject
{
    private object? _current;
    private bool _showArt;
    /// <summary>
    /// Starts as "NotSetUp", and a missing status falls back to it, so an unreadable state leads to
    /// the landing page.
    /// </summary>
    private string _engineState = "NotSetUp";

    public const string WebsiteUrl = "https://www.renvovex.com";

    public const string BuyUrl = "https://renvovex.com/zenbezo";

    public ShellViewModel(LiteApi api) => Api = api;

    public LiteApi Api { get; }

    /// <summary>The screen currently on display.</summary>
    public object? Current { get => _current; private set { if (Set(ref _current, value)) Raise(nameof(Signed)); } }
    /// <summary>
    /// Non-null only while the application screen is current; Current's setter raises its change.
    /// </summary>
    public MainViewModel? Signed => _current as MainViewModel;

    /// <summary>True on every screen that is not the application, where the artwork panel is shown.</summary>
    public bool ShowArt { get => _showArt; private set => Set(ref _showArt, value); }

    /// <summary>
    /// Has no setter, so StartAsync raises the change itself after updating the field.
    /// </summary>
    public string EngineState => _engineState;

    public async Task StartAsync()
    {
        ApiResult status = await Api.GetAsync("/lite/status");
        // A failed status request shows the problem screen, whose Retry calls StartAsync again.
        if (!status.Ok) { ShowProblem(status.Problems); return; }
        _engineState = status.As<StatusInfo>()?.Status ?? "NotSetUp";
        Raise(nameof(EngineState));

        // Locked is checked before NotSetUp; any other status goes on to ask who is signed in.
        if (_engineState == "Locked") { ShowUnlock(); return; }
        if (_engineState == "NotSetUp") { await ShowLandingAsync(); return; }

        ApiResult me = await Api.GetAsync("/lite/auth/me");
        // If that request fails or yields no user, the code falls through to the landing page.
        if (me.Ok && me.As<MeInfo>() is { } info)
        {
            // A required password change takes precedence over opening the application.
            if (info.MustChangePassword) ShowChangePassword(info, forced: true);
            else ShowMain(info);
            return;
        }
        await ShowLandingAsync();
    }

    public async Task ShowLandingAsync()
    {
        ApiResult licence = await Api.GetAsync("/lite/licence");
        // The licence request's outcome is not checked; whatever As yields is passed straight to
        // the landing page.
        Show(new LandingViewModel(this, licence.As<LicenceInfo>()), true);
    }
    public void ShowLogin() => Show(new LoginViewModel(this), true);
    public void ShowActivate() => Show(new ActivateViewModel(this), true);
    public void ShowSetup(string? schoolName = null) => Show(new SetupViewModel(this, schoolName), true);
    public void ShowRecoveryKey(string key) => Show(new RecoveryKeyViewModel(this, key), true);
    public void ShowUnlock() => Show(new UnlockViewModel(this), true);
    public void ShowChangePassword(MeInfo me, bool forced) => Show(new ChangePasswordViewModel(this, me, forced), true);
    /// <summary>
    /// The only screen shown with the artwork panel hidden.
    /// </summary>
    public void ShowMain(MeInfo me, string? section = null) => Show(new MainViewModel(this, me, section), false);
    public void ShowProblem(string message) => Show(new ProblemViewModel(this, message), true);

    public async Task SignOutAsync()
    {
        await Api.PostAsync("/lite/auth/logout");
        // The logout result is ignored; StartAsync then decides where to land.
        await StartAsync();
    }

    public static void OpenWebsite() => Platform.Current.OpenUrl(WebsiteUrl);
    public static void OpenBuyPage() => Platform.Current.OpenUrl(BuyUrl);

    private void Show(object screen, bool art)
    {
        ShowArt = art;
        (_current as IDisposable)?.Dispose();
        Current = screen;
    }
}
