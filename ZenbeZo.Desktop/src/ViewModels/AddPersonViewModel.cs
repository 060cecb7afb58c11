/*
 * Collects a new staff member's details and posts them to the server. On success it keeps the
 * returned created-user data in Result and then calls Close with true. A failed post leaves Result
 * unset, puts the server's problems in Error and does not call Close.
 */
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>Adding a staff member. The server issues a temporary password, shown once afterwards.</summary>
public sealed class AddPersonViewModel : ScreenViewModel
{
    private readonly LiteApi _api;
    private TemplateInfo? _template;
    private string _name = "";
    private string _username = "";
    private string _email = "";

    public AddPersonViewModel(LiteApi api, IReadOnlyList<TemplateInfo> templates)
    {
        _api = api;
        Templates = templates;
        // Defaults to the first template that is not the owner's, and falls back to the first of
        // any kind. With an empty list it stays null, and Save then asks for a role to be chosen.
        _template = templates.FirstOrDefault(t => !t.IsOwner) ?? templates.FirstOrDefault();
        Save = new AsyncCommand(SaveAsync);
    }

    public IReadOnlyList<TemplateInfo> Templates { get; }

    public string Name { get => _name; set => Set(ref _name, value); }
    public string Username { get => _username; set => Set(ref _username, value); }
    public string Email { get => _email; set => Set(ref _email, value); }
    /// <summary>
    /// RoleDescription is derived from Template, so it is raised only when Set reports a change.
    /// </summary>
    public TemplateInfo? Template { get => _template; set { if (Set(ref _template, value)) Raise(nameof(RoleDescription)); } }

    public string RoleDescription => Template?.Description ?? "";

    /// <summary>Set on save; the page reads it once to show the temporary password.</summary>
    public CreatedUserInfo? Result { get; private set; }

    public Action<bool>? Close { get; set; }
    public AsyncCommand Save { get; }

    private Task SaveAsync() => RunAsync(async () =>
    {
        if (Template is null) { Error = "Choose a role for this person."; return; }

        var result = await _api.PostAsync("/lite/users", new
        {
            name = Name.Trim(),
            username = Username.Trim(),
            template = Template.Name,
            email = string.IsNullOrWhiteSpace(Email) ? null : Email.Trim(),
            permissionAssignmentCodes = Array.Empty<string>(),
        });

        if (!result.Ok) { Error = result.Problems; return; }

        Result = result.As<CreatedUserInfo>();
        Close?.Invoke(true);
    });
}
