/*
 * Signs a user in with a username and password and sends them either to the main screen or, when a
 * password change is required, to the forced change-password screen.
 */
using System.Net.Http.Json;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

public sealed class LoginViewModel : ScreenViewModel
{
    private readonly ShellViewModel _shell;
    private string _username = "";
    private string _password = "";

    public LoginViewModel(ShellViewModel shell)
    {
        _shell = shell;
        // Sign-in is enabled only when the username has text other than spaces and the password is
        // not empty.
        SignIn = new AsyncCommand(SignInAsync, () => Username.Trim().Length > 0 && Password.Length > 0);
        Back = new AsyncCommand(shell.ShowLandingAsync);
    }

    public string Username
    {
        get => _username;
        set => Set(ref _username, value);
    }

    public string Password
    {
        get => _password;
        set => Set(ref _password, value);
    }

    public AsyncCommand SignIn { get; }
    public AsyncCommand Back { get; }

    private Task SignInAsync() => RunAsync(async () =>
    {
        // The username is trimmed but the password is sent exactly as typed.
        var result = await _shell.Api.PostAsync("/lite/auth/login", new { username = Username.Trim(), password = Password });
        if (!result.Ok)
        {
            Error = result.Problems;
            // Failed sign-ins clear the password so the next try starts from an empty box, while
            // the username is kept.
            Password = "";
            return;
        }

        var me = result.As<MeInfo>();
        // A required password change comes before the main screen.
        if (me.MustChangePassword) _shell.ShowChangePassword(me, forced: true);
        else _shell.ShowMain(me);
    });
}
