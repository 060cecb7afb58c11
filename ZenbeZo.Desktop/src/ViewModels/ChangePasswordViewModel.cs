/*
 * Runs the change-password screen, both when the user chooses to change it and when a change is
 * required before going on. Save checks that the two new entries match before posting the current
 * and new password, and restarts the shell on success.
 */
using System.Net.Http.Json;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

public sealed class ChangePasswordViewModel : ScreenViewModel
{
    private readonly ShellViewModel _shell;
    private readonly MeInfo _me;
    private string _current = "";
    private string _new = "";
    private string _confirm = "";

    public ChangePasswordViewModel(ShellViewModel shell, MeInfo me, bool forced)
    {
        _shell = shell;
        _me = me;
        Forced = forced;
        // Only the current and new fields are needed to enable Save; a confirmation that does not
        // match is reported by SaveAsync as an error instead of disabling the button.
        Save = new AsyncCommand(SaveAsync, () => Current.Length > 0 && New.Length > 0);
        // Leaving this screen signs the user out, also when the change was required, so the
        // unchanged password cannot be used to go on.
        Back = new AsyncCommand(() => _shell.SignOutAsync());
    }

    public bool Forced { get; }
    public string Intro => Forced
        ? "Choose your own password before you continue."
        : "Change your password.";

    public string Current { get => _current; set => Set(ref _current, value); }
    public string New { get => _new; set => Set(ref _new, value); }
    public string ConfirmNew { get => _confirm; set => Set(ref _confirm, value); }

    public AsyncCommand Save { get; }
    public AsyncCommand Back { get; }

    private Task SaveAsync() => RunAsync(async () =>
    {
        if (New != ConfirmNew)
        {
            Error = "The two new passwords are not the same.";
            return;
        }

        // Passwords are sent as typed, without trimming, so spaces count.
        var result = await _shell.Api.PostAsync("/lite/auth/change-password", new { current = Current, newPassword = New });
        if (!result.Ok)
        {
            Error = result.Problems;
            return;
        }

        // On success the shell runs its start sequence again instead of moving straight to the
        // main screen.
        await _shell.StartAsync();
    });
}
