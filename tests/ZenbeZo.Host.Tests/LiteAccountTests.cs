/*
 * End-to-end tests of accounts on one set-up school shared through the lite school collection.
 * They cover first run and its recovery key, sign-in sessions, lockout after wrong passwords,
 * changing a password, making people from role templates, updating, switching off and resetting
 * them, and teaching assignments that keep a teacher to their classes. The tests share the school
 * and its Owner client, so each makes its own users under distinct usernames. A test that changes
 * shared state, such as the Owner's password, puts it back before it ends.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace ZenbeZo.Host.Tests;

/// <summary>First run, signing in, people and their teaching scope.</summary>
[Collection("lite school")]
public class LiteAccountTests(LiteSchool school)
{
    /// <summary>
    /// The collection's Owner client, used for every call that needs an Owner.
    /// </summary>
    private HttpClient Owner => school.Owner;

    [Fact]
    public async Task First_run_makes_the_school_and_its_Owner_and_cannot_run_twice()
    {
        var me = await Owner.GetFromJsonAsync<JsonElement>("/lite/auth/me");

        // The signed-in Owner is the user that first run made, in the school it made.
        Assert.Equal(school.Setup.GetProperty("ownerUserId").GetGuid(), me.GetProperty("id").GetGuid());
        Assert.Equal(school.SchoolId, me.GetProperty("schoolId").GetGuid());
        Assert.Equal("Ama Owusu", me.Str("name"));
        Assert.True(me.GetProperty("isOwner").GetBoolean());
        // The recovery key is five groups of five upper-case letters or digits joined by dashes.
        Assert.Matches("^([A-Z0-9]{5}-){4}[A-Z0-9]{5}$", school.Setup.Str("recoveryKey"));
        Assert.Equal("Akwaaba Basic School", (await Owner.GetFromJsonAsync<JsonElement>(school.School("profile"))).Str("name"));
        // The school name shows up in the audit log, so the setup was recorded there.
        Assert.Contains("Akwaaba Basic School", await Owner.GetStringAsync("/lite/audit?take=200"));
        // A second setup on a store that is already set up is refused with 409 Conflict.
        await Owner.PostAsJsonAsync("/lite/setup", new { schoolName = "Again" }).RefusedAsync(HttpStatusCode.Conflict);
    }

    [Fact]
    public async Task Sign_in_opens_a_session_that_me_reads_and_logout_ends()
    {
        var desktop = school.App.Desktop();

        // A wrong password gets 401 and a message that does not say which part was wrong.
        var wrong = await school.SignInAsync(desktop, "ama", "wrong-password").RefusedAsync(HttpStatusCode.Unauthorized);
        Assert.Contains("The username or password is not right.", wrong);
        // Username matching ignores surrounding spaces and case, so " AMA " signs in as the stored
        // Ama.
        var signedIn = await school.SignInAsync(desktop, " AMA ", LiteSchool.Password).OkAsync();
        Assert.Equal("Ama", signedIn.Str("username"));
        Assert.Equal("Ama Owusu", (await desktop.GetFromJsonAsync<JsonElement>("/lite/auth/me")).Str("name"));

        // After logout the same cookie-carrying client is no longer signed in.
        await desktop.PostAsync("/lite/auth/logout", null).OkAsync();
        await desktop.GetAsync("/lite/auth/me").RefusedAsync(HttpStatusCode.Unauthorized);
    }

    [Fact]
    public async Task Five_wrong_passwords_lock_the_account_so_the_sixth_try_and_the_right_one_are_refused()
    {
        // A fresh user, so the lockout touches no account that other tests sign in with.
        var (id, password) = await school.NewUserAsync("lockme", "Bursar");
        var desktop = school.App.Desktop();

        for (var i = 0; i < 5; i++)
        {
            await school.SignInAsync(desktop, "lockme", "not-the-password").RefusedAsync(HttpStatusCode.Unauthorized);
        }
        // Five wrong tries reach the limit. The sixth try gets the lock message, and even the
        // right password is refused while the lock holds.
        var sixth = await school.SignInAsync(desktop, "lockme", "not-the-password").RefusedAsync(HttpStatusCode.Unauthorized);
        var right = await school.SignInAsync(desktop, "lockme", password).RefusedAsync(HttpStatusCode.Unauthorized);

        Assert.Contains("Too many wrong passwords. Try again in 15 minutes.", sixth);
        Assert.Contains("Too many wrong passwords", right);
        var users = await Owner.GetFromJsonAsync<JsonElement>("/lite/users");
        // The users list reports the lock through lockedNow.
        Assert.True(users.EnumerateArray().Single(u => u.GetProperty("id").GetGuid() == id).GetProperty("lockedNow").GetBoolean());
    }

    [Fact]
    public async Task Changing_a_password_needs_the_current_one_and_the_old_one_stops_working()
    {
        const string newPassword = "owner-pass-2";
        // The current password is checked first, and a wrong one gets 400.
        var wrong = await Owner.PostAsJsonAsync("/lite/auth/change-password", new { current = "not-it", newPassword })
            .RefusedAsync(HttpStatusCode.BadRequest);
        Assert.Contains("Your current password is not right.", wrong);

        await Owner.PostAsJsonAsync("/lite/auth/change-password", new { current = LiteSchool.Password, newPassword }).OkAsync();
        var desktop = school.App.Desktop();
        // After the change the old password fails and the new one signs in.
        await school.SignInAsync(desktop, "ama", LiteSchool.Password).RefusedAsync(HttpStatusCode.Unauthorized);
        await school.SignInAsync(desktop, "ama", newPassword).OkAsync();

        // Back to the password the other tests sign in with.
        await Owner.PostAsJsonAsync("/lite/auth/change-password", new { current = newPassword, newPassword = LiteSchool.Password }).OkAsync();
    }

    [Fact]
    public async Task A_new_person_signs_in_with_the_temporary_password_and_must_choose_their_own_first()
    {
        // A new person gets a temporary password and starts with mustChangePassword set.
        var (_, temporary) = await school.NewUserAsync("abena", "Class teacher", "Abena Owusu");
        var abena = await school.SignedInAsync("abena", temporary);

        Assert.True((await abena.GetFromJsonAsync<JsonElement>("/lite/auth/me")).GetProperty("mustChangePassword").GetBoolean());
        // Until they choose their own password, school routes answer 403 with that reason, while
        // /lite/auth/me still answers.
        var held = await abena.GetAsync(school.School("classes")).RefusedAsync(HttpStatusCode.Forbidden);
        Assert.Contains("Choose your own password first.", held);

        await abena.PostAsJsonAsync("/lite/auth/change-password", new { current = temporary, newPassword = "abena-pass-1" }).OkAsync();

        Assert.False((await abena.GetFromJsonAsync<JsonElement>("/lite/auth/me")).GetProperty("mustChangePassword").GetBoolean());
        await abena.GetAsync(school.School("classes")).OkAsync();
    }

    [Fact]
    public async Task The_Owner_makes_a_person_from_a_role_and_lists_them()
    {
        var permissions = await Owner.GetFromJsonAsync<JsonElement>("/lite/permissions");
        // The permission catalogue marks users.manage as Owner-only.
        Assert.True(permissions.EnumerateArray().Single(p => p.Str("key") == "users.manage").GetProperty("ownerOnly").GetBoolean());
        var bursar = (await Owner.GetFromJsonAsync<JsonElement>("/lite/templates")).EnumerateArray().Single(t => t.Str("name") == "Bursar");

        // Making a person from the Bursar template gives them exactly that template's keys.
        var made = await Owner.PostAsJsonAsync("/lite/users", new { name = "Yaw Darko", username = "Yaw.Darko", template = "Bursar" }).OkAsync();

        // The temporary password has twelve characters from letters and digits, with I, O, l, o, 0
        // and 1 left out.
        Assert.Matches("^[A-HJ-NP-Za-km-np-z2-9]{12}$", made.Str("temporaryPassword"));
        var listed = (await Owner.GetFromJsonAsync<JsonElement>("/lite/users")).EnumerateArray().Single(u => u.Str("username") == "Yaw.Darko");
        Assert.Equal("Bursar", listed.Str("template"));
        Assert.False(listed.GetProperty("isOwner").GetBoolean());
        Assert.True(listed.GetProperty("mustChangePassword").GetBoolean());
        // Both sides are ordered first, so key order does not matter.
        Assert.Equal(bursar.GetProperty("keys").EnumerateArray().Select(k => k.GetString()).Order(),
            listed.GetProperty("permissions").EnumerateArray().Select(k => k.GetString()).Order());
        // Usernames are unique without regard to case, so yaw.darko clashes with Yaw.Darko.
        var taken = await Owner.PostAsJsonAsync("/lite/users", new { name = "Yaw Two", username = "yaw.darko", template = "Bursar" })
            .RefusedAsync(HttpStatusCode.BadRequest);
        Assert.Contains("That username is already taken.", taken);
    }

    [Fact]
    public async Task The_Owner_updates_switches_off_and_resets_a_person()
    {
        var (id, temporary) = await school.NewUserAsync("efua", "Bursar", "Efua Boateng");

        // A PUT with permissions replaces the whole set, so the Bursar keys become just fees.view.
        var updated = await Owner.PutAsJsonAsync($"/lite/users/{id}", new { name = "Efua Mensah", permissions = new[] { "fees.view" } }).OkAsync();
        Assert.Equal("Efua Mensah", updated.Str("name"));
        Assert.Equal(new[] { "fees.view" }, updated.GetProperty("permissions").EnumerateArray().Select(k => k.GetString()));

        await Owner.PostAsJsonAsync($"/lite/users/{id}/active", new { active = false }).OkAsync();
        // A switched-off account cannot sign in, even with the right password.
        var off = await school.SignInAsync(school.App.Desktop(), "efua", temporary).RefusedAsync(HttpStatusCode.Unauthorized);
        Assert.Contains("This account is switched off.", off);
        await Owner.PostAsJsonAsync($"/lite/users/{id}/active", new { active = true }).OkAsync();

        // A reset issues a new temporary password. The old temporary one stops working, and the
        // new one signs in with mustChangePassword set again.
        var reset = await Owner.PostAsync($"/lite/users/{id}/reset-password", null).OkAsync();
        var desktop = school.App.Desktop();
        await school.SignInAsync(desktop, "efua", temporary).RefusedAsync(HttpStatusCode.Unauthorized);
        var me = await school.SignInAsync(desktop, "efua", reset.Str("temporaryPassword")).OkAsync();
        Assert.True(me.GetProperty("mustChangePassword").GetBoolean());

        // Even the Owner cannot switch off their own account.
        var self = await Owner.PostAsJsonAsync($"/lite/users/{school.Setup.Str("ownerUserId")}/active", new { active = false })
            .RefusedAsync(HttpStatusCode.BadRequest);
        Assert.Contains("You cannot switch off your own account.", self);
    }

    [Fact]
    public async Task Teaching_assignments_are_stored_with_their_names_and_a_class_teacher_has_one_class()
    {
        var (id, _) = await school.NewUserAsync("kofi", "Class teacher", "Kofi Adjei");

        // The assignments are sent as one complete list for the user.
        var saved = await Owner.PutAsJsonAsync($"/lite/users/{id}/assignments", new
        {
            assignments = new object[]
            {
                new { kind = "ClassTeacher", classRoomId = school.Basic1, allSubjects = true },
                new { kind = "SubjectTeacher", classRoomId = school.Basic2, subjectId = school.Maths },
            },
        }).OkAsync();

        // Each saved row carries the class and subject names. The class-teacher row has no subject
        // name, which gives the trailing space in "Basic 1 ".
        Assert.Equal(new[] { "Basic 1 ", "Basic 2 Mathematics" }, saved.EnumerateArray().Select(a => $"{a.Str("className")} {a.Str("subjectName")}"));
        // The user's own list and the school-wide list both show the two rows.
        Assert.Equal(2, (await Owner.GetFromJsonAsync<JsonElement>($"/lite/users/{id}/assignments")).GetArrayLength());
        var all = await Owner.GetFromJsonAsync<JsonElement>("/lite/assignments");
        Assert.Equal(2, all.EnumerateArray().Count(a => a.GetProperty("userId").GetGuid() == id));

        // Two ClassTeacher rows in one list are refused with 400.
        var twoClasses = await Owner.PutAsJsonAsync($"/lite/users/{id}/assignments", new
        {
            assignments = new[]
            {
                new { kind = "ClassTeacher", classRoomId = school.Basic1, allSubjects = true },
                new { kind = "ClassTeacher", classRoomId = school.Basic2, allSubjects = true },
            },
        }).RefusedAsync(HttpStatusCode.BadRequest);
        Assert.Contains("A class teacher has one class.", twoClasses);
    }

    [Fact]
    public async Task A_teacher_works_in_their_own_class_and_is_refused_another_with_the_reason()
    {
        // Kwame is made class teacher of Basic 1 and then chooses his own password, so the only
        // refusal left to test is scope.
        var (id, temporary) = await school.NewUserAsync("kwame", "Class teacher");
        await Owner.PutAsJsonAsync($"/lite/users/{id}/assignments",
            new { assignments = new[] { new { kind = "ClassTeacher", classRoomId = school.Basic1, allSubjects = true } } }).OkAsync();
        var kwame = await school.SignedInAsync("kwame", temporary);
        await kwame.PostAsJsonAsync("/lite/auth/change-password", new { current = temporary, newPassword = "kwame-pass-1" }).OkAsync();
        // Builds the roster URL for a class in the shared year and term, on today's date.
        string Roster(Guid classId) =>
            school.School($"attendance/roster?academicYearId={school.YearId}&classRoomId={classId}&termId={school.TermId}&date={DateTime.UtcNow:yyyy-MM-dd}");

        await kwame.GetAsync(Roster(school.Basic1)).OkAsync();
        // Basic 2 is outside his assignments, so he gets 403 with the scope reason, while the
        // Owner opens the same roster.
        var refused = await kwame.GetAsync(Roster(school.Basic2)).RefusedAsync(HttpStatusCode.Forbidden);

        var errors = JsonDocument.Parse(refused).RootElement.GetProperty("errors");
        Assert.StartsWith("You can only do this for the classes and subjects you were given.", errors[0].GetString());
        await Owner.GetAsync(Roster(school.Basic2)).OkAsync();
    }
}
