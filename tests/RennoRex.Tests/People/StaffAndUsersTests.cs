/*
 * Exercises the school-scoped staff and user endpoints end to end over HTTP. Admin calls go
 * through the shared SchoolApp fixture, and member calls use clients returned by Desk.SignInAsync.
 * Staff tests create records from multipart forms, then read them back by search, by id, as PDF
 * text or as a ClosedXML workbook, and push a filled-in import template back in. User tests start
 * with InviteAsync, which posts an invitation and takes the temporary password from the mailed
 * invitation, so every member test needs that mail before it can sign in. Names carry app.Tag and
 * emails carry a fresh Guid, because all tests in the class share one fixture instance.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using ClosedXML.Excel;

namespace RennoRex.Tests.People;

/// <summary>
/// The school desk's staff records and user accounts, as a school admin keeps them: staff with their
/// photo, PDFs, spreadsheet export and import; invited users, their permissions, sign-in, links to
/// staff and removal.
/// </summary>
public class StaffAndUsersTests(SchoolApp app) : IClassFixture<SchoolApp>
{
    /// <summary>
    /// All admin requests below use this single client from the fixture, which every test in the
    /// class shares.
    /// </summary>
    private HttpClient Admin => app.Admin;

    /// <summary>
    /// Maps the bool to the fixture's PNG bytes or to null. Without a photo, the created staff come
    /// back with a null imageUrl, as the first test asserts.
    /// </summary>
    private static MultipartFormDataContent StaffForm(string first, string last, string email, string phone, bool photo = false) =>
        SchoolApp.StaffForm(first, last, email, phone, photo ? SchoolApp.Png : null);

    /// <summary>
    /// Only the first name and phone vary here; the rest of the record, including the email that
    /// later tests reuse, comes from the fixture helper.
    /// </summary>
    private Task<JsonElement> AddStaffAsync(string first, string? phone = null) => app.AddStaffAsync(first, phone: phone);

    /// <summary>
    /// Invites either an existing staff record, when staffId is given, or a standalone user with a
    /// fresh email and phone, always with the Member role and the given permissions. It then reads
    /// the invitation mail sent to the email the server returned and pulls out the value after the
    /// temporary password label, which tests use for their first sign-in.
    /// </summary>
    private async Task<(JsonElement User, string Password)> InviteAsync(string name, string[] permissions, Guid? staffId = null)
    {
        // The Guid in N format is 32 hex digits with no dashes, as in kofi-<32 hex>@school.test,
        // so no two standalone invitations share an address.
        var email = $"{name.ToLowerInvariant()}-{Guid.NewGuid():N}@school.test";
        // The staff branch sends no name, email or phone. The invitation test checks that the
        // returned email equals the staff record's email.
        var user = staffId is { } id
            ? await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School($"users/invite/staff/{id}"), new { Role = "Member", Permissions = permissions }))
            : await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("users/invite"), new { Name = name, Email = email, PhoneNumber = Outside.NewPhone(), Role = "Member", Permissions = permissions }));
        // The mail is looked up by the email in the response, because in the staff branch the
        // locally built email is never sent.
        var mail = await Outside.MailAsync(user.GetProperty("email").GetString()!, "Invitation to");
        return (user, Outside.ValueAfter(mail, "Temporary password:"));
    }

    [Fact]
    public async Task Add_staff_with_a_form_then_list_search_and_get_them()
    {
        // A form without a photo must still get a server-assigned employee number and must return
        // a null imageUrl.
        var created = await SchoolApp.ReadAsync(await Admin.PostAsync(app.School("staff"),
            StaffForm("Akosua" + app.Tag, "Boateng", $"akosua-{app.Tag}@staff.test", "0244123456")));
        Assert.False(string.IsNullOrEmpty(created.GetProperty("employeeNumber").GetString()));
        Assert.Equal(JsonValueKind.Null, created.GetProperty("imageUrl").ValueKind);

        // The search uses the lowercase name while the record was created with a capital letter,
        // so exactly one hit requires a case-insensitive match. The tag keeps staff from other
        // tests out of the result.
        var found = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School($"staff?searchField=FirstName&search=akosua{app.Tag}")));
        var item = Assert.Single(found.GetProperty("items").EnumerateArray());
        Assert.Equal(created.GetProperty("id").GetGuid(), item.GetProperty("id").GetGuid());
        Assert.True(item.GetProperty("isTeacher").GetBoolean());

        var read = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School($"staff/{created.GetProperty("id")}")));
        Assert.Equal("Boateng", read.GetProperty("lastName").GetString());
        Assert.Equal("0244123456", read.GetProperty("phoneNumber").GetString());
        // This call passes no address, so the expected value is whatever SchoolApp.StaffForm
        // sends. Changing that helper breaks this assertion.
        Assert.Equal("4 Palm Street, Accra", read.GetProperty("address").GetString());
    }

    [Fact]
    public async Task Edit_staff_with_a_new_photo_keeps_the_photo()
    {
        var staff = await AddStaffAsync("Efua");
        // The PUT resends every field, including the existing email, and adds the fixture's PNG as
        // the new photo.
        var edited = await SchoolApp.ReadAsync(await Admin.PutAsync(app.School($"staff/{staff.GetProperty("id")}"),
            StaffForm("Efua", "Owusu", staff.GetProperty("email").GetString()!, "0209876543", photo: true)));

        Assert.Equal("Owusu", edited.GetProperty("lastName").GetString());
        Assert.Equal("0209876543", edited.GetProperty("phoneNumber").GetString());
        // Comparing the downloaded bytes with the uploaded PNG checks the stored file itself, not
        // just that some URL was set.
        Assert.Equal(SchoolApp.Png, await app.DownloadAsync(edited.GetProperty("imageUrl").GetString()!));
    }

    [Fact]
    public async Task Staff_data_PDFs_hold_each_staff_member()
    {
        var ama = await AddStaffAsync("Amapdf");
        var yaw = await AddStaffAsync("Yawpdf");

        // The JSON from the data endpoint goes to DownloadAsync, and PdfTextAsync turns the
        // fetched bytes into searchable text.
        var single = await SchoolApp.PdfTextAsync(await app.DownloadAsync(await SchoolApp.ReadAsync(await Admin.GetAsync(app.School($"staff/{ama.GetProperty("id")}/data")))));
        Assert.Contains("Amapdf", single);
        Assert.Contains(ama.GetProperty("employeeNumber").GetString()!, single);

        // The bulk endpoint takes a JSON body of ids and returns one PDF that must contain both
        // names.
        var bulk = await SchoolApp.PdfTextAsync(await app.DownloadAsync(await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(
            app.School("staff/data/bulk"), new { Ids = new[] { ama.GetProperty("id").GetGuid(), yaw.GetProperty("id").GetGuid() } }))));
        Assert.Contains("Amapdf", bulk);
        Assert.Contains("Yawpdf", bulk);
    }

    [Fact]
    public async Task Staff_Excel_export_lists_the_chosen_staff()
    {
        // The phone is given explicitly so that column 8 of the export can be compared with a
        // known value.
        var staff = await AddStaffAsync("Kwesixls", phone: "0241112223");
        var bytes = await app.DownloadAsync(await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(
            app.School("staff/excel/bulk"), new { Ids = new[] { staff.GetProperty("id").GetGuid() } })));

        // In this sheet row 2 holds the headers and row 3 the first staff member. With a single
        // chosen id, row 4 must be empty, which shows the export holds only the chosen staff.
        using var workbook = new XLWorkbook(new MemoryStream(bytes));
        var sheet = workbook.Worksheet("Staff");
        Assert.Equal("Employee No.", sheet.Cell(2, 1).GetString());
        Assert.Equal(staff.GetProperty("employeeNumber").GetString(), sheet.Cell(3, 1).GetString());
        Assert.Equal("Kwesixls", sheet.Cell(3, 2).GetString());
        Assert.Equal("0241112223", sheet.Cell(3, 8).GetString());
        Assert.True(sheet.Cell(4, 1).IsEmpty());
    }

    [Fact]
    public async Task Staff_bulk_import_adds_the_rows_of_the_filled_in_template()
    {
        // The template is fetched the same way as the exports, as JSON handed to DownloadAsync.
        var template = await app.DownloadAsync(await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("staff/bulk-import/template"))));
        using var workbook = new XLWorkbook(new MemoryStream(template));
        var sheet = workbook.Worksheet("Staff");
        // The template's headers sit in row 1, unlike the export's row 2, so its example rows are
        // rows 2 to 4.
        Assert.Equal("First Name*", sheet.Cell(1, 1).GetString());
        // The template's three example rows, under names of this run.
        for (var row = 2; row <= 4; row++)
        {
            // Only column 1, the first name, and column 5, the email, are rewritten; the other
            // columns keep the template's example values, which the later phone and isTeacher
            // checks depend on.
            sheet.Cell(row, 1).Value = $"Imported{row}{app.Tag}";
            sheet.Cell(row, 5).Value = $"imported{row}-{app.Tag}@staff.test";
        }
        using var filled = new MemoryStream();
        workbook.SaveAs(filled);

        // The workbook goes up as a multipart field named file. Three successes and no failures
        // match the three rewritten rows.
        var form = new MultipartFormDataContent { { new ByteArrayContent(filled.ToArray()), "file", "staff.xlsx" } };
        var result = await SchoolApp.ReadAsync(await Admin.PostAsync(app.School("staff/bulk-import"), form));
        Assert.Equal(3, result.GetProperty("successCount").GetInt32());
        Assert.Equal(0, result.GetProperty("failureCount").GetInt32());

        // The search uses the bare prefix, and the next assertion requires exactly this run's
        // three names. Any other staff whose first name matches Imported would make it fail.
        var found = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School($"staff?searchField=FirstName&search=Imported")));
        var names = found.GetProperty("items").EnumerateArray().Select(s => s.GetProperty("firstName").GetString()).Order().ToList();
        Assert.Equal([$"Imported2{app.Tag}", $"Imported3{app.Tag}", $"Imported4{app.Tag}"], names);
        // Single throws if the row-4 name is missing or appears twice.
        var kojo = found.GetProperty("items").EnumerateArray().Single(s => s.GetProperty("firstName").GetString() == $"Imported4{app.Tag}");
        // The third example row is a non-teaching member whose phone is written without its leading 0.
        Assert.False(kojo.GetProperty("isTeacher").GetBoolean());
        // The phone is checked on the full record read by id.
        var read = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School($"staff/{kojo.GetProperty("id")}")));
        Assert.Equal("0244000014", read.GetProperty("phoneNumber").GetString());
    }

    [Fact]
    public async Task Delete_staff_in_bulk_and_one_by_one()
    {
        var first = await AddStaffAsync("Gone1");
        var second = await AddStaffAsync("Gone2");
        var third = await AddStaffAsync("Gone3");

        // HttpClient.DeleteAsync has no overload that takes a body, so the bulk delete builds a
        // request message with JSON content.
        var bulk = await SchoolApp.ReadAsync(await Admin.SendAsync(new HttpRequestMessage(HttpMethod.Delete, app.School("staff/bulk"))
        {
            Content = JsonContent.Create(new { Ids = new[] { first.GetProperty("id").GetGuid(), second.GetProperty("id").GetGuid() } }),
        }));
        // deleted reports how many records were removed: 2, one for each id sent.
        Assert.Equal(2, bulk.GetProperty("deleted").GetInt32());
        // The single delete answers 204 with no body, so its status is checked directly instead of
        // going through ReadAsync.
        Assert.Equal(HttpStatusCode.NoContent, (await Admin.DeleteAsync(app.School($"staff/{third.GetProperty("id")}"))).StatusCode);

        // Both delete paths must leave the records unreadable, so every id must now give 404.
        foreach (var gone in new[] { first, second, third })
            Assert.Equal(HttpStatusCode.NotFound, (await Admin.GetAsync(app.School($"staff/{gone.GetProperty("id")}"))).StatusCode);
    }

    [Fact]
    public async Task Permission_catalogue_lists_the_permission_keys()
    {
        // Searching the raw JSON for each key in quotes works whatever shape the grouping takes,
        // as long as the key appears as a whole JSON string.
        var groups = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("users/available-permissions")));
        var text = groups.GetRawText();
        foreach (var key in new[] { "staff.view", "staff.manage", "users.manage", "payroll.disburse", "announcements.manage" })
            Assert.Contains($"\"{key}\"", text);
    }

    [Fact]
    public async Task Invite_a_staff_member_and_a_standalone_user_mails_and_texts_their_sign_in()
    {
        // The fresh number goes on the staff record, so the SMS lookup below reads texts sent to
        // that record's number.
        var phone = Outside.NewPhone();
        var staff = await AddStaffAsync("Abena", phone: phone);
        var (linked, linkedPassword) = await InviteAsync("Abena", ["staff.view"], staff.GetProperty("id").GetGuid());
        Assert.Equal(staff.GetProperty("email").GetString(), linked.GetProperty("email").GetString());
        Assert.Equal(staff.GetProperty("id").GetGuid(), linked.GetProperty("staffId").GetGuid());
        Assert.Equal("Abena Mensah", linked.GetProperty("staffName").GetString());
        // The status stays Pending after the invitation. The last user test shows it turns
        // Accepted only after sign-in and a password change.
        Assert.Equal("Pending", linked.GetProperty("invitationStatus").GetString());
        // The invitation is texted to the number as the staff record holds it.
        Assert.Contains(linkedPassword, (await Outside.SmsAsync(phone)).Last().GetProperty("message").GetString());
        // Linking an account also sets isUser on the staff record itself.
        Assert.True((await SchoolApp.ReadAsync(await Admin.GetAsync(app.School($"staff/{staff.GetProperty("id")}")))).GetProperty("isUser").GetBoolean());

        var (standalone, password) = await InviteAsync("Yaa", ["students.view"]);
        Assert.Equal(JsonValueKind.Null, standalone.GetProperty("staffId").ValueKind);
        // A standalone user signs in with the mailed temporary password, must change it, and holds
        // exactly the one permission granted.
        var (_, me) = await Desk.SignInAsync(app, standalone.GetProperty("email").GetString()!, password);
        Assert.True(me.GetProperty("passwordChangeRequired").GetBoolean());
        Assert.Equal(["students.view"], me.GetProperty("permissions").EnumerateArray().Select(p => p.GetString()));
    }

    [Fact]
    public async Task Member_signs_in_and_is_held_to_their_permissions()
    {
        var (kofi, password) = await InviteAsync("Kofi", ["staff.view"]);
        var (member, me) = await Desk.SignInAsync(app, kofi.GetProperty("email").GetString()!, password);
        Assert.Equal("Member", me.GetProperty("role").GetString());

        // staff.view allows listing staff (200) but not creating staff or listing users (both
        // 403).
        Assert.Equal(HttpStatusCode.OK, (await member.GetAsync(app.School("staff"))).StatusCode);
        // The form data here is never stored, because the request is refused.
        Assert.Equal(HttpStatusCode.Forbidden, (await member.PostAsync(app.School("staff"), StaffForm("Not", "Allowed", "no@staff.test", "0240000000"))).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await member.GetAsync(app.School("users"))).StatusCode);
    }

    [Fact]
    public async Task Changed_permissions_reach_the_users_live_session()
    {
        var (esi, password) = await InviteAsync("Esi", ["staff.view"]);
        var (member, _) = await Desk.SignInAsync(app, esi.GetProperty("email").GetString()!, password);
        Assert.Equal(HttpStatusCode.Forbidden, (await member.GetAsync(app.School("users"))).StatusCode);

        // The PUT replaces the whole permission set, so staff.view is sent again alongside
        // users.manage. permissionCount then equals 2.
        var updated = await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(app.School($"users/{esi.GetProperty("id")}/permissions"),
            new { Role = "Member", Permissions = new[] { "staff.view", "users.manage" }, RequireTwoFactor = false }));
        Assert.Equal(2, updated.GetProperty("permissionCount").GetInt32());

        // The same member client, with no new sign-in, now gets 200, so the change applies to the
        // existing session.
        Assert.Equal(HttpStatusCode.OK, (await member.GetAsync(app.School("users"))).StatusCode);
        var me = await SchoolApp.ReadAsync(await member.GetAsync("/auth/me"));
        Assert.Contains("users.manage", me.GetProperty("permissions").EnumerateArray().Select(p => p.GetString()));
    }

    [Fact]
    public async Task Deactivated_user_is_signed_out_and_refused_until_activated()
    {
        var (ato, password) = await InviteAsync("Ato", ["staff.view"]);
        var email = ato.GetProperty("email").GetString()!;
        var (member, _) = await Desk.SignInAsync(app, email, password);

        var off = await SchoolApp.ReadAsync(await Admin.PostAsync(app.School($"users/{ato.GetProperty("id")}/deactivate"), null));
        Assert.False(off.GetProperty("isActive").GetBoolean());
        // The existing session gets 401 because it is no longer valid. A fresh login at the next
        // step gets 403, meaning the account itself is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await member.GetAsync(app.School("staff"))).StatusCode);
        // NewClient gives a client without the member's session, so this login attempt starts from
        // nothing.
        var refused = await app.NewClient().PostAsJsonAsync("/auth/login", new { Email = email, Password = password, SchoolApp.TurnstileToken });
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);

        var on = await SchoolApp.ReadAsync(await Admin.PostAsync(app.School($"users/{ato.GetProperty("id")}/activate"), null));
        Assert.True(on.GetProperty("isActive").GetBoolean());
        // Signing in again after activation is the final check.
        await Desk.SignInAsync(app, email, password);
    }

    [Fact]
    public async Task Admin_resets_a_users_password_to_a_new_mailed_one()
    {
        var (adjoa, password) = await InviteAsync("Adjoa", ["staff.view"]);
        var email = adjoa.GetProperty("email").GetString()!;
        var (member, _) = await Desk.SignInAsync(app, email, password);

        await SchoolApp.ReadAsync(await Admin.PostAsync(app.School($"users/{adjoa.GetProperty("id")}/reset-password"), null));
        var mail = await Outside.MailAsync(email, "password was reset");
        var newPassword = Outside.ValueAfter(mail, "New password:");
        // The reset issues a different password and mails it.
        Assert.NotEqual(password, newPassword);

        // Both the old session and the old password now give 401, unlike the 403 a deactivated
        // account gets at login.
        Assert.Equal(HttpStatusCode.Unauthorized, (await member.GetAsync(app.School("staff"))).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient().PostAsJsonAsync("/auth/login", new { Email = email, Password = password, SchoolApp.TurnstileToken })).StatusCode);
        var (_, me) = await Desk.SignInAsync(app, email, newPassword);
        // The reset password is again temporary, so a change is required.
        Assert.True(me.GetProperty("passwordChangeRequired").GetBoolean());
    }

    [Fact]
    public async Task Link_a_user_to_staff_and_unlink_them()
    {
        var staff = await AddStaffAsync("Linked");
        var (user, _) = await InviteAsync("Nana", ["staff.view"]);
        // The same path both links and unlinks, depending on the StaffId sent.
        var path = app.School($"users/{user.GetProperty("id")}/staff-link");

        var linked = await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(path, new { StaffId = staff.GetProperty("id").GetGuid() }));
        Assert.Equal(staff.GetProperty("id").GetGuid(), linked.GetProperty("staffId").GetGuid());
        Assert.Equal("Linked Mensah", linked.GetProperty("staffName").GetString());
        // The staff member already has an account (under another email), so they can't be invited to a second one.
        var invited = await Admin.PostAsJsonAsync(app.School($"users/invite/staff/{staff.GetProperty("id")}"), new { Role = "Member", Permissions = new[] { "staff.view" } });
        // The refusal comes as 400 with a message containing already linked.
        Assert.Equal(HttpStatusCode.BadRequest, invited.StatusCode);
        Assert.Contains("already linked", await invited.Content.ReadAsStringAsync());

        // The null is cast because an anonymous type member can't be typed from a bare null. As
        // Guid?, it serialises StaffId as JSON null, which unlinks the user.
        var unlinked = await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(path, new { StaffId = (Guid?)null }));
        Assert.Equal(JsonValueKind.Null, unlinked.GetProperty("staffId").ValueKind);
        // A full read by id checks that the unlink cleared both the id and the derived staffName.
        var read = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School($"users/{user.GetProperty("id")}")));
        Assert.Equal(JsonValueKind.Null, read.GetProperty("staffId").ValueKind);
        Assert.Equal(JsonValueKind.Null, read.GetProperty("staffName").ValueKind);
    }

    [Fact]
    public async Task User_required_to_use_two_factor_must_set_it_up_before_the_desk_opens()
    {
        var (user, password) = await InviteAsync("Kwabena", ["staff.view"]);
        // The permissions PUT also carries the RequireTwoFactor flag, here switched on with the
        // permissions unchanged.
        var updated = await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(app.School($"users/{user.GetProperty("id")}/permissions"),
            new { Role = "Member", Permissions = new[] { "staff.view" }, RequireTwoFactor = true }));
        Assert.True(updated.GetProperty("twoFactorRequired").GetBoolean());

        var (member, me) = await Desk.SignInAsync(app, user.GetProperty("email").GetString()!, password);
        Assert.True(me.GetProperty("twoFactorRequired").GetBoolean());
        // 428 is the HTTP Precondition Required status. The sign-in succeeds, but school routes
        // refuse the user until two-factor setup is done.
        Assert.Equal((HttpStatusCode)428, (await member.GetAsync(app.School("staff"))).StatusCode);
        // The /auth/2fa/begin route stays open, so the required setup can start from this session.
        Assert.Equal(HttpStatusCode.OK, (await member.PostAsync("/auth/2fa/begin", null)).StatusCode);
    }

    [Fact]
    public async Task Invitation_is_accepted_once_the_user_signs_in_and_changes_the_password()
    {
        var (user, password) = await InviteAsync("Afia", ["staff.view"]);
        var (member, _) = await Desk.SignInAsync(app, user.GetProperty("email").GetString()!, password);
        var path = app.School($"users/{user.GetProperty("id")}");
        // Signing in alone does not accept the invitation.
        Assert.Equal("Pending", (await SchoolApp.ReadAsync(await Admin.GetAsync(path))).GetProperty("invitationStatus").GetString());

        (await member.PutAsJsonAsync(app.School("auth/password-change"),
            new { CurrentPassword = password, NewPassword = "Afia!Passw0rd", ConfirmPassword = "Afia!Passw0rd" })).EnsureSuccessStatusCode();

        // After the school-scoped password change, the invitation shows Accepted and a last login
        // time is recorded.
        var read = await SchoolApp.ReadAsync(await Admin.GetAsync(path));
        Assert.Equal("Accepted", read.GetProperty("invitationStatus").GetString());
        Assert.NotEqual(JsonValueKind.Null, read.GetProperty("lastLogin").ValueKind);
    }

    [Fact]
    public async Task Deleted_user_is_gone_and_can_no_longer_sign_in()
    {
        var (user, password) = await InviteAsync("Fiifi", ["staff.view"]);
        var (member, _) = await Desk.SignInAsync(app, user.GetProperty("email").GetString()!, password);

        // A user delete answers 204, like a single staff delete.
        Assert.Equal(HttpStatusCode.NoContent, (await Admin.DeleteAsync(app.School($"users/{user.GetProperty("id")}"))).StatusCode);

        // Deletion gives 404 on read, 401 for the live session and 401 at login.
        Assert.Equal(HttpStatusCode.NotFound, (await Admin.GetAsync(app.School($"users/{user.GetProperty("id")}"))).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await member.GetAsync(app.School("staff"))).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient().PostAsJsonAsync("/auth/login",
            new { Email = user.GetProperty("email").GetString(), Password = password, SchoolApp.TurnstileToken })).StatusCode);
    }
}
