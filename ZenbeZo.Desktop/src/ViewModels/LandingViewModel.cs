/*
 * Picks which entry actions the first screen offers from the engine state and the licence state,
 * and passes each button to the matching shell navigation.
 */
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

public sealed class LandingViewModel : ScreenViewModel
{
    public LandingViewModel(ShellViewModel shell, LicenceInfo? licence)
    {
        // A fresh install hides sign-in and offers the trial; an install with no active or
        // expiring licence offers activation.
        var needsSetup = shell.EngineState == "NotSetUp";
        var hasLicence = licence?.State is "Active" or "Expiring";

        ShowLogin = !needsSetup;
        ShowActivate = !hasLicence;
        ShowTrial = needsSetup;

        // Falls back to 30 days when there is no licence info or no trial length, for example
        // "Start 30 day free trial".
        TrialText = $"Start {licence?.TrialDays ?? 30} day free trial";
        // The licence message appears only on a set-up install whose licence is neither active nor
        // expiring.
        Status = (needsSetup || hasLicence) ? "" : licence?.Message ?? "";

        Login = new RelayCommand(shell.ShowLogin);
        Activate = new RelayCommand(shell.ShowActivate);
        StartTrial = new RelayCommand(() => shell.ShowSetup(null));
        Buy = new RelayCommand(ShellViewModel.OpenBuyPage);
    }

    public bool ShowLogin { get; }
    public bool ShowActivate { get; }
    public bool ShowTrial { get; }
    public string TrialText { get; }
    public string Status { get; }
    public bool HasStatus => Status.Length > 0;
    /// <summary>
    /// Activation is the primary button only when sign-in is hidden, that is on a fresh install
    /// without a licence; otherwise it sits beside sign-in.
    /// </summary>
    public bool ShowActivatePrimary => ShowActivate && !ShowLogin;
    public bool ShowActivateSecondary => ShowActivate && ShowLogin;

    public RelayCommand Login { get; }
    public RelayCommand Activate { get; }
    public RelayCommand StartTrial { get; }
    public RelayCommand Buy { get; }
}
