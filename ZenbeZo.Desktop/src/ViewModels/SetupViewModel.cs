/*
 * Collects the school and owner details for a new install and posts them to the setup endpoint. On
 * success it shows the recovery key screen with the key the server returns, and Back returns to
 * the landing screen.
 */
using System.Net.Http.Json;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

public sealed class SetupViewModel : ScreenViewModel
{
    private readonly ShellViewModel _shell;
    private string _schoolName;
    private string _schoolAddress = "";
    private string _ownerName = "";
    private string _username = "";
    private string _password = "";
    private string _confirm = "";

    public SetupViewModel(ShellViewModel shell, string? schoolName)
    {
        _shell = shell;
        // Can be prefilled with a school name passed by the caller; the trial button passes null,
        // which starts empty.
        _schoolName = schoolName ?? "";
        // Create is always enabled; empty or invalid fields are left for the server to report
        // through Error.
        Create = new AsyncCommand(CreateAsync);
        Back = new AsyncCommand(shell.ShowLandingAsync);
    }

    public string SchoolName { get => _schoolName; set => Set(ref _schoolName, value); }
    public string SchoolAddress { get => _schoolAddress; set => Set(ref _schoolAddress, value); }
    public string OwnerName { get => _ownerName; set => Set(ref _ownerName, value); }
    public string Username { get => _username; set => Set(ref _username, value); }
    public string Password { get => _password; set => Set(ref _password, value); }
    public string ConfirmPassword { get => _confirm; set => Set(ref _confirm, value); }

    public AsyncCommand Create { get; }
    public AsyncCommand Back { get; }

    private Task CreateAsync() => RunAsync(async () =>
    {
        // The only check made here is that both password entries match, before anything is sent.
        if (Password != ConfirmPassword)
        {
            Error = "The two passwords are not the same. Type the password again in both boxes.";
            return;
        }

        // Every text field is trimmed except the password, which is sent as typed.
        var result = await _shell.Api.PostAsync("/lite/setup", new
        {
            schoolName = SchoolName.Trim(),
            schoolAddress = SchoolAddress.Trim(),
            ownerName = OwnerName.Trim(),
            ownerUsername = Username.Trim(),
            ownerPassword = Password,
        });

        if (!result.Ok)
        {
            Error = result.Problems;
            return;
        }

        // The recovery key is shown straight away, before the shell starts, so the user can write
        // it down first.
        _shell.ShowRecoveryKey(result.As<SetupResult>().RecoveryKey);
    });
}
