/*
 * Lists staff from the server and drives adding, editing, switching on or off and password resets.
 * Each change goes through the server and is followed by a full reload. The reload rebuilds every
 * PersonRow and reselects the affected person by id, so the selection survives. Add and Edit open
 * a shared form page. Its callback navigates back here and reloads only when the form reports
 * success.
 */
using System.Collections.ObjectModel;
using ZenbeZo.Desktop.Infrastructure;
using ZenbeZo.Desktop.Views;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>A staff member as a row in the list.</summary>
public sealed class PersonRow
{
    public PersonRow(UserInfo user) => User = user;

    public UserInfo User { get; }
    public string Name => User.Name;
    public string Username => User.Username;
    /// <summary>
    /// Owner takes precedence over any template, and a missing template shows as Staff.
    /// </summary>
    public string Role => User.IsOwner ? "Owner" : User.Template ?? "Staff";

    /// <summary>
    /// The checks run in order, so an inactive user reads "Switched off" even when also locked or
    /// due a new password.
    /// </summary>
    public string Status => !User.IsActive ? "Switched off"
        : User.Locked ? "Locked for a moment"
        : User.MustChangePassword ? "Must choose a password"
        : "Active";

    public string LastSignIn => User.LastLoginAt is { } at ? at.ToLocalTime().ToString("g") : "Never";

    public override string ToString() => Name;
}

/// <summary>
/// Staff. List, add, edit, switch off or on, and reset a password.
/// </summary>
public sealed class PeopleViewModel : ScreenViewModel
{
    private readonly MainViewModel _main;
    private PersonRow? _selected;

    public ObservableCollection<PersonRow> People { get; } = new();

    public PeopleViewModel(MainViewModel main)
    {
        _main = main;
        Add = new AsyncCommand(AddAsync);
        Edit = new AsyncCommand(EditAsync, () => Selected is not null);
        // This condition and the reset condition below both exclude the signed-in user's own row.
        ToggleActive = new AsyncCommand(ToggleActiveAsync, () => Selected is not null && Selected.User.Id != main.Me.Id);
        ResetPassword = new AsyncCommand(ResetPasswordAsync, () => Selected is not null && Selected.User.Id != main.Me.Id);
        _ = LoadAsync();
    }

    public PersonRow? Selected
    {
        get => _selected;
        set { if (Set(ref _selected, value)) { Raise(nameof(ToggleText)); Raise(nameof(HasSelection)); } }
    }

    public bool HasSelection => Selected is not null;
    /// <summary>
    /// A null selection does not equal false, so the text reads "Switch off" when nothing is
    /// selected.
    /// </summary>
    public string ToggleText => Selected?.User.IsActive == false ? "Switch on" : "Switch off";

    public AsyncCommand Add { get; }
    public AsyncCommand Edit { get; }
    public AsyncCommand ToggleActive { get; }
    public AsyncCommand ResetPassword { get; }

    private async Task LoadAsync(Guid? keep = null)
    {
        var result = await _main.Api.GetAsync("/lite/users");
        if (!result.Ok) { Error = result.Problems; return; }

        // A failed fetch returns before the list is cleared, so the old rows and selection stay on
        // screen.
        People.Clear();
        foreach (var person in result.As<List<UserInfo>>() ?? []) People.Add(new PersonRow(person));
        // Rows are new objects after a reload, so the selection is matched by id. With no id, or
        // an id missing from the new list, the selection becomes null.
        Selected = keep is { } id ? People.FirstOrDefault(p => p.User.Id == id) : null;
    }

    private async Task AddAsync() => await OpenFormAsync(null);

    private async Task EditAsync()
    {
        if (Selected is { } row) await OpenFormAsync(row);
    }

    private async Task OpenFormAsync(PersonRow? row)
    {
        Error = "";
        // The callback lets form building write into Error. A null form means nothing opens.
        var form = await PersonForm.BuildAsync(_main, row, message => Error = message);
        if (form is null) return;

        _main.Navigate(new FormPageViewModel(form, ok =>
        {
            _main.Navigate(this);
            // For a new person, row is null, so the reload selects nothing.
            if (ok) _ = LoadAsync(row?.User.Id);
        }));
    }

    private async Task ToggleActiveAsync()
    {
        var row = Selected;
        if (row is null) return;

        // Only switching off asks for confirmation. Switching an inactive user back on posts
        // straight away.
        if (row.User.IsActive && !Dialogs.Confirm(
                $"Switch off {row.Name}?",
                "They are signed out now and cannot sign in until you switch them on again. Their records are kept.",
                "Switch off",
                true)) return;

        // Sends the opposite of the state held in the row, which is the state shown at the last
        // load.
        var result = await _main.Api.PostAsync($"/lite/users/{row.User.Id}/active", new { active = !row.User.IsActive });
        if (!result.Ok) { Error = result.Problems; return; }

        Error = "";
        await LoadAsync(row.User.Id);
    }

    private async Task ResetPasswordAsync()
    {
        var row = Selected;
        if (row is null) return;

        if (!Dialogs.Confirm($"Reset the password for {row.Name}?",
            "They will be signed out and must choose a new password when they next sign in.",
            "Reset password"))
            return;

        var result = await _main.Api.PostAsync($"/lite/users/{row.User.Id}/reset-password");
        if (!result.Ok) { Error = result.Problems; return; }

        Error = "";
        // A missing property leads to an empty password in the dialog rather than an exception.
        var temporary = result.Data.TryGetProperty("temporaryPassword", out var t) ? t.GetString() ?? "" : "";
        // The list is reloaded first, so it already reflects the reset when the dialog appears.
        await LoadAsync(row.User.Id);

        // This is the one moment the temporary password is shown, so it has to be seen and
        // passed over now.
        Dialogs.ShowTemporaryPassword(row.Name, row.Username, temporary);
    }
}
