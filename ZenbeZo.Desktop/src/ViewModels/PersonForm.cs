/*
 * Builds the Add or Edit person form: it loads templates, classes, subjects and, for a new person,
 * staff not yet linked to a user, then wires the fields together with change handlers. Only a
 * failed template load stops the build; every other failed load leaves an empty list or a missing
 * field. Picking a role resets the permission ticks and switches the teaching field's kind, and
 * picking a staff member copies their details over. The submit callback POSTs a new user or PUTs
 * the details, then sends permissions only when they differ from what is expected, and sends
 * assignments last.
 */
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>Builds the Add a person and Edit a person forms, which want the templates, classes and subjects up front.</summary>
public static class PersonForm
{
    /// <summary>
    /// Section titles, which place each field under a heading on the form.
    /// </summary>
    private const string Person = "Person";
    private const string Access = "What they can do";
    private const string Teaching = "What they teach";
    private const string Detail = "Fine tune what they can do";

    /// <summary>
    /// When the templates cannot be read, fail receives the problem text and the method returns
    /// null, so the caller gets no form at all.
    /// </summary>
    public static async Task<FormViewModel?> BuildAsync(MainViewModel main, PersonRow? existing, Action<string> fail)
    {
        var templatesResult = await main.Api.GetAsync("/lite/templates");
        if (!templatesResult.Ok)
        {
            fail(templatesResult.Problems);
            return null;
        }
        // Owner templates are dropped, so they never appear as roles and never supply default
        // ticks; a null body gives an empty list.
        var templates = (templatesResult.As<List<TemplateInfo>>() ?? [])
            .Where(t => !t.IsOwner).ToList();

        var classesResult = await main.Api.GetAsync(S("/classes/select"));
        // A failed class or subject load does not stop the form; the teaching field simply offers
        // nothing to choose.
        var classes = classesResult.Ok
            ? J.Items(classesResult.Data, "items").Select(e => new Option(J.Str(e, "id"), J.Str(e, "className"))).ToList()
            : new List<Option>();
        var subjectsResult = await main.Api.GetAsync(S("/subjects/select"));
        var allSubjects = subjectsResult.Ok
            ? J.Items(subjectsResult.Data, "items").Select(e => new Option(J.Str(e, "id"), J.Str(e, "subjectName"))).ToList()
            : [];

        // An owner account's access is not edited here, so nothing is asked about permissions or roles for one.
        var isOwnerTarget = existing?.User.IsOwner == true;

        var fields = new List<FormField>();

        ChoiceField? link = null;
        if (existing is null)
        {
            // The empty id is the default selection, and the link handler ignores empty ids, so
            // leaving this choice copies nothing.
            var staffOptions = new List<Option> { new("", "Not linked to a staff member") };
            // Only the first 500 staff are requested, and the Where below drops those already
            // marked as users.
            var staffResult = await main.Api.GetAsync(S("/staff?page=1&pageSize=500"));
            if (staffResult.Ok)
            {
                staffOptions.AddRange(J.Items(staffResult.Data, "items")
                    .Where(s => !J.Bool(s, "isUser"))
                    .Select(s => new Option(J.Str(s, "id"), $"{J.Str(s, "firstName")} {J.Str(s, "lastName")} ({J.Str(s, "employeeNumber")})")));
            }
            // Name, phone and email fill themselves from the staff member, but stay editable.
            link = new ChoiceField("StaffId", "Link to a staff member (optional)", staffOptions, "")
            {
                Section = Person,
                Wide = true,
                Hint = "Choose a staff member to fill in their name, phone and email. You can still change them.",
            };
            fields.Add(link);
        }

        // The username is how they sign in, and it cannot be changed afterwards, so it is not editable here.
        var name = new TextField("Name", "Full name", existing?.Name) { Required = true, Section = Person };
        // This field is created even when editing because the staff handler may fill it; it is
        // only placed on the form for a new person.
        var username = new TextField("Username", "Username", existing?.Username)
        {
            Required = existing is null, Section = Person,
            Hint = "3 to 40 letters or numbers. They type this to sign in.",
        };
        var phone = new TextField("PhoneNumber", "Phone number (optional)", existing?.User.PhoneNumber) { Section = Person };
        var email = new TextField("Email", "Email (optional)", existing?.User.Email) { Section = Person };
        fields.AddRange(existing is null ? [name, username, phone, email] : [name, phone, email]);  // the username never changes

        // The role, the checkboxes and the teaching only apply when the person is not an owner account.
        ChoiceField? role = null;
        AssignmentField? teaching = null;
        MultiField? permissionTicks = null;
        var assignmentsLoaded = true;
        if (!isOwnerTarget)
        {
            // Only asked for when the person is not an owner; if it fails, permissionTicks stays
            // null, so no checkboxes appear and no permission PUT is ever sent.
            var permissionsResult = await main.Api.GetAsync("/lite/permissions");
            if (permissionsResult.Ok)
            {
                // Owner-only keys are left out and the rest are sorted ordinally, so the checkbox
                // order does not depend on the server's order.
                var keys = J.Items(permissionsResult.Data, "items")
                    .Where(k => !J.Bool(k, "ownerOnly"))
                    .Select(k => J.Str(k, "key"))
                    .OrderBy(k => k, StringComparer.Ordinal)
                    .ToList();
                // A new person starts with the first template's keys, which matches the role
                // field's default of the first role; an existing person starts with their current
                // permissions.
                var ticked = existing is null
                    ? templates.FirstOrDefault()?.Keys ?? []
                    : existing.User.Permissions;
                permissionTicks = new MultiField("Permissions", "Permissions", keys.Select(k => new Option(k, PermissionText(k))), ticked)
                {
                    TextIds = true, Section = Detail, Wide = true,
                };
            }

            var roles = templates.Select(t => new Option(t.Name, t.Name + ": " + t.Description)).ToList();
            var current = existing?.User.Template;
            // Preselects the person's current template when it is in the list; otherwise a new
            // person gets the first role and an existing person gets none, which is allowed
            // because the role is then not required.
            role = new ChoiceField("Template", "Role", roles, roles.FirstOrDefault(o => o.Id == current)?.Id
                    ?? (existing is null ? roles.FirstOrDefault()?.Id : null))
            {
                Required = existing is null, Section = Access, Wide = true,
            };
            teaching = new AssignmentField("Assignments", "Classes and subjects", classes,
                async classId =>
                {
                    // A class's subjects come from the class detail, kept only where the id is
                    // also in allSubjects, compared without case; a failed call or a missing
                    // subjects array gives an empty list.
                    var detail = await main.Api.GetAsync(S("/classes/" + classId));
                    if (!detail.Ok || !detail.Data.TryGetProperty("subjects", out var subjects) || subjects.ValueKind != System.Text.Json.JsonValueKind.Array)
                    {
                        return [];
                    }
                    var ids = subjects.EnumerateArray().Select(x => J.Str(x, "id")).ToHashSet(StringComparer.OrdinalIgnoreCase);
                    return allSubjects.Where(s => ids.Contains(s.Id)).ToList();
                })
            {
                Section = Teaching, Wide = true,
            };
            // Fields end up as the person fields, then role, teaching and permissions.
            fields.AddRange([role, teaching]);
            if (permissionTicks is not null)
            {
                fields.Add(permissionTicks);
            }

            // Choosing a known role brings that role's own boxes back.
            role.PropertyChanged += (_, e) =>
            {
                // Only changes to Selected matter. Choosing a listed role overwrites any custom
                // ticks with that role's keys.
                if (e.PropertyName != nameof(ChoiceField.Selected) || permissionTicks is null)
                {
                    return;
                }
                var pick = role.Selected;
                if (pick is null)
                {
                    return;
                }
                // A selection that matches no template leaves the ticks as they are.
                var found = templates.FirstOrDefault(t => t.Name == pick.Id);
                if (found is not null)
                {
                    permissionTicks.SetTicked(found.Keys);
                }
            };

            // Teaching choices depend on the role: a class teacher sees classes, a subject teacher sees subjects.
            void RefreshTeachingKind()
            {
                // Matches the two template names exactly; any other role, or none, sets Kind to an
                // empty string.
                teaching.Kind = role.Selected?.Id switch { "Class teacher" => "ClassTeacher", "Subject teacher" => "SubjectTeacher", _ => "" };
            }
            role.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(ChoiceField.Selected)) RefreshTeachingKind();
            };
            // Run once now because the handler only reacts to later changes, so the kind must
            // already match the preselected role.
            RefreshTeachingKind();

            if (existing is not null)
            {
                // If this fails, the field loads empty and assignmentsLoaded turns false, which
                // stops submit from replacing their assignments with that empty list.
                var assignments = await main.Api.GetAsync($"/lite/users/{existing.User.Id}/assignments");
                assignmentsLoaded = assignments.Ok;
                await teaching.LoadAsync(assignments.Ok ? [.. J.Items(assignments.Data, "items")] : []);
            }
        }

        // Choosing a staff member copies their details over so the person does not have to be typed twice.
        if (link is not null)
        {
            // Runs on every new staff choice and overwrites name, phone and email, including
            // anything already typed.
            link.PropertyChanged += async (_, e) =>
            {
                if (e.PropertyName != nameof(ChoiceField.Selected) || link.Selected is not Option picked || string.IsNullOrEmpty(picked.Id))
                {
                    return;
                }
                var staff = await main.Api.GetAsync(S("/staff/" + picked.Id));
                if (!staff.Ok)
                {
                    return;
                }
                var details = staff.Data;
                // Trim removes the joining space when one part is empty, so first "Ana" and last
                // "" give "Ana".
                name.Text = (J.Str(details, "firstName") + " " + J.Str(details, "lastName")).Trim();
                phone.Text = J.Str(details, "phoneNumber");
                email.Text = J.Str(details, "email");
                // The username is only suggested while blank, so a typed or earlier suggested
                // username survives picking another staff member.
                if (string.IsNullOrWhiteSpace(username.Text))
                {
                    username.Text = SuggestUsername(J.Str(details, "email"), J.Str(details, "firstName"), J.Str(details, "lastName"));
                }
            };
        }

        // Reads main.Me.SchoolId on every call, including calls made later from the handlers and
        // the submit callback.
        string S(string path) => $"/school/{main.Me.SchoolId}{path}";

        // Title, description, button text, fields and the submit callback, whose returned API
        // result is the form's outcome.
        return new FormViewModel(
            existing is null ? "Add a person" : "Edit " + existing.Name,
            existing is null
                ? "A person signs in with their username and a temporary password you give them."
                : $"Username: {existing.Username}. It cannot be changed. Change their details, role, permissions and what they teach.",
            existing is null ? "Add person" : "Save",
            fields,
            async form =>
            {
                // teaching is null for an owner, so inputs is empty and nothing about teaching is
                // sent for one.
                var inputs = teaching?.ToInputs() ?? [];
                if (existing is null)
                {
                    // The POST carries no permissions; they are sent separately below, and only
                    // when the ticks differ from the chosen template's keys.
                    var made = await main.Api.PostAsync("/lite/users", new
                    {
                        name = name.Text.Trim(),
                        username = username.Text.Trim(),
                        template = role?.Selected?.Id,
                        email = email.Text.Trim(),
                        phoneNumber = phone.Text.Trim(),
                    });
                    if (!made.Ok)
                    {
                        return made;
                    }

                    var created = made.As<CreatedUserInfo>();
                    // Needs a parsed created user, a checkbox field and a chosen role; without any
                    // of them the permission step is skipped.
                    if (created is not null && permissionTicks is not null && role?.Selected is Option chosen)
                    {
                        var pack = templates.FirstOrDefault(t => t.Name == chosen.Id);
                        // Order does not matter: ticks {b, a} against keys {a, b} send nothing. An
                        // unknown template counts as no keys, so any tick differs.
                        if (Differs(permissionTicks.TickedIds, pack?.Keys))
                        {
                            var tickResult = await main.Api.PutAsync($"/lite/users/{created.User.Id}", new { permissions = permissionTicks.TickedIds });
                            // The user already exists at this point, so this failure and the
                            // assignment failure below only raise a notification and the POST's
                            // result is still returned.
                            if (!tickResult.Ok)
                            {
                                NotificationCenter.Instance.Error(
                                    $"{name.Text.Trim()} was added with the role's usual permissions, but your changes to them could not be saved: {tickResult.Problems} Open them from the People list to try again.");
                            }
                        }
                    }
                    if (created is not null && inputs.Count > 0)
                    {
                        var assigned = await main.Api.PutAsync($"/lite/users/{created.User.Id}/assignments", new { assignments = inputs });
                        if (!assigned.Ok)
                        {
                            NotificationCenter.Instance.Error(
                                $"{name.Text.Trim()} was added, but their classes could not be saved: {assigned.Problems} Open them from the People list to try again.");
                        }
                    }
                    if (created is not null)
                    {
                        // The temporary password is shown only when the created user could be read
                        // from the response.
                        Views.Dialogs.ShowTemporaryPassword(created.User.Name, created.User.Username, created.TemporaryPassword);
                    }
                    return made;
                }

                // Name, email and phone are always sent; the template is null unless a different
                // role was picked.
                var result = await main.Api.PutAsync($"/lite/users/{existing.User.Id}", new
                {
                    name = name.Text.Trim(),
                    email = email.Text.Trim(),
                    phoneNumber = phone.Text.Trim(),
                    // Only send a template choice that is actually a new pick.
                    template = role?.Selected?.Id is string chosenId && chosenId != existing.User.Template ? chosenId : null,
                });
                // For an owner account nothing more is sent after the details.
                if (!result.Ok || isOwnerTarget)
                {
                    return result;
                }
                if (permissionTicks is not null)
                {
                    var newRole = role?.Selected?.Id;
                    // When the role changed, the ticks are compared with the new template's keys;
                    // otherwise with the permissions the person had when the form opened.
                    // Unchanged role and untouched ticks send no second PUT.
                    var expected = newRole is not null && newRole != existing.User.Template
                        ? templates.FirstOrDefault(t => t.Name == role!.Selected!.Id)?.Keys
                        : existing.User.Permissions;
                    if (Differs(permissionTicks.TickedIds, expected))
                    {
                        var tickedNow = await main.Api.PutAsync($"/lite/users/{existing.User.Id}", new { permissions = permissionTicks.TickedIds });
                        if (!tickedNow.Ok)
                        {
                            // A failed permission save returns straight away, so the assignments
                            // are not sent.
                            return tickedNow;
                        }
                    }
                }
                // Sent for an existing person whose assignments loaded, even when empty, which
                // clears their assignments.
                if (!assignmentsLoaded)
                {
                    return result;
                }
                // The assignments PUT's result becomes the form's result.
                return await main.Api.PutAsync($"/lite/users/{existing.User.Id}/assignments", new { assignments = inputs });
            });
    }

    /// <summary>True when the ticked set is not the expected one.</summary>
    private static bool Differs(IEnumerable<string> ticked, IEnumerable<string>? expected)
        => !ticked.ToHashSet(StringComparer.Ordinal).SetEquals(expected ?? []);

    /// <summary>A permission key turned into words for the checkbox list: "leave.apply" becomes "Leave: apply".</summary>
    private static string PermissionText(string key)
    {
        // Splits at the first dot only, so later dots stay in the second part.
        var parts = key.Split('.', 2);
        var group = char.ToUpperInvariant(parts[0][0]) + parts[0][1..];
        // For "leave.apply-for.other" the parts are "leave" and "apply-for.other", giving "Leave:
        // apply for other"; a key with no dot gives just the capitalised group.
        return parts.Length == 1 ? group : $"{group}: {parts[1].Replace('.', ' ').Replace('-', ' ')}";
    }

    /// <summary>
    /// Taken from the email before the @, or from the first name and the last initial when that is
    /// shorter than three. Letters and numbers only, and nothing shorter than three.
    /// </summary>
    private static string SuggestUsername(string email, string first, string last)
    {
        // Text before the first @; an email without @ gives an empty string.
        var fromEmail = email.Contains('@') ? email[..email.IndexOf('@')] : "";
        // Under three characters from the email, the first name plus the last name's initial is
        // used, with spaces removed.
        var basis = fromEmail.Length >= 3 ? fromEmail : (first + (last.Length > 0 ? last[..1] : "")).Replace(" ", "");
        var clean = new string(basis.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
        return clean.Length >= 3 ? clean : clean + "user";
    }
}
