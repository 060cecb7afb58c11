/*
 * Drives the platform console's admin-account endpoints over HTTP through one shared PlatformApp
 * fixture, whose Platform client acts as the owner (the first test checks this through /me).
 * Helpers make fresh admins either by self-registration from an anonymous client or by owner
 * invitation, where the temporary password is read from the captured invitation mail, and they
 * find an admin's id through the owner's admin search. Each test then follows one lifecycle, such
 * as activation, permissions, two-factor enrolment and reset, password reset or change, or
 * sessions. It mixes the owner's client with new clients signed in through ConsoleSignInAsync. All
 * tests share one fixture and database, so every account gets a unique email and no test depends
 * on another's admins.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Platform;

/// <summary>
/// The console's own accounts: the first admin and its owner rights, other admins joining and being
/// managed, passwords, two-factor sign-in and sessions.
/// </summary>
public class ConsoleAdminTests(PlatformApp app) : IClassFixture<PlatformApp>
{
    /// <summary>
    /// The GUID is formatted as 32 hex digits and the whole string is cut to 20 characters, so
    /// uniqueness rests on what survives the cut. For example, "reg" gives "reg-" plus 16 hex
    /// digits, followed by the tagged domain. A prefix of 19 or more characters would leave no GUID
    /// digits at all.
    /// </summary>
    private string NewEmail(string who) => $"{who}-{Guid.NewGuid():N}"[..20] + $"@{app.Tag}.console.test";

    /// <summary>
    /// Tests that sign this admin in type the default password literally, so changing the default
    /// breaks them.
    /// </summary>
    private async Task<(Guid Id, string Email)> RegisteredAdminAsync(string password = "Reg1st3r!Pass")
    {
        var email = NewEmail("reg");
        // An anonymous client is used, so the account is self-registered rather than created by
        // the owner. Other tests rely on that to get an inactive Member.
        await ReadAsync(await app.NewClient().PostAsJsonAsync("/platform/auth/register", new { Email = email, Name = "Esi Registered", Password = password }));
        return (await AdminIdAsync(email), email);
    }

    /// <summary>
    /// Single() throws unless the search by this exact email returns one admin. That holds only
    /// because NewEmail makes each address unique.
    /// </summary>
    private async Task<Guid> AdminIdAsync(string email) =>
        (await ReadAsync(await app.Platform.GetAsync("/platform/auth/admins?pageSize=100&search=" + Uri.EscapeDataString(email))))
            .GetProperty("items").EnumerateArray().Single().GetProperty("id").GetGuid();

    /// <summary>
    /// A null permissions argument becomes an empty array. The temporary password is taken from the
    /// mailed invitation, from the text after "Temporary password:".
    /// </summary>
    private async Task<(string Email, string Password)> InvitedAdminAsync(string role = "PlatformAdmin", string[]? permissions = null)
    {
        var email = NewEmail("inv");
        await ReadAsync(await app.Platform.PostAsJsonAsync("/platform/auth/admins/invite",
            new { Email = email, Name = "Yaw Invited", Role = role, Permissions = permissions ?? [] }));
        return (email, Outside.ValueAfter(await Outside.MailAsync(email, "Invitation to the Renvovex platform console"), "Temporary password:"));
    }

    /// <summary>
    /// The Platform client is the bootstrapped owner, so this test needs no sign-in of its own.
    /// </summary>
    [Fact]
    public async Task Bootstrapped_first_admin_is_the_owner_and_can_act_as_owner()
    {
        var me = await ReadAsync(await app.Platform.GetAsync("/platform/auth/me"));
        Assert.True(me.GetProperty("isOwner").GetBoolean());
        Assert.Equal("PlatformAdmin", me.GetProperty("role").GetString());

        // Owner-only: the jobs list, and deleting another admin.
        var jobs = await ReadAsync(await app.Platform.GetAsync("/platform/jobs"));
        // Only the owner sees the jobs list, so reading it here also shows that owner rights are
        // in force.
        Assert.Contains(jobs.EnumerateArray(), j => j.GetProperty("id").GetString() == "subscription-invoice-job");
        // A fresh registered admin is the target, so no shared account is deleted. The second
        // delete of the same id returns 404.
        var (id, _) = await RegisteredAdminAsync();
        Assert.Equal(HttpStatusCode.NoContent, (await app.Platform.DeleteAsync($"/platform/auth/admins/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await app.Platform.DeleteAsync($"/platform/auth/admins/{id}")).StatusCode);
    }

    [Fact]
    public async Task Self_registered_admin_waits_for_activation()
    {
        var (id, email) = await RegisteredAdminAsync();

        // The correct password gets 403 rather than 401: the credentials are right, but the
        // account is not yet active.
        var login = await app.NewClient().PostAsJsonAsync("/platform/auth/login", new { Email = email, Password = "Reg1st3r!Pass", SchoolApp.TurnstileToken });
        Assert.Equal(HttpStatusCode.Forbidden, login.StatusCode);
        var listed = (await ReadAsync(await app.Platform.GetAsync("/platform/auth/admins?pageSize=100"))).GetProperty("items").EnumerateArray()
            .Single(a => a.GetProperty("id").GetGuid() == id);
        Assert.Equal("Member", listed.GetProperty("role").GetString());
        Assert.False(listed.GetProperty("isActive").GetBoolean());
        Assert.False(listed.GetProperty("isOwner").GetBoolean());
    }

    [Fact]
    public async Task Invited_admin_gets_a_mailed_password_and_must_change_it()
    {
        var (email, password) = await InvitedAdminAsync();

        // No code function is passed because an invited admin has no second factor yet. If login
        // asked for one, calling the null code function would throw.
        var admin = await app.ConsoleSignInAsync(email, password);
        var me = await ReadAsync(await admin.GetAsync("/platform/auth/me"));
        Assert.True(me.GetProperty("passwordChangeRequired").GetBoolean());
        Assert.Equal("PlatformAdmin", me.GetProperty("role").GetString());
        Assert.False(me.GetProperty("isOwner").GetBoolean());
        // Not the owner: the owner-only jobs list stays closed to it.
        Assert.Equal(HttpStatusCode.Forbidden, (await admin.GetAsync("/platform/jobs")).StatusCode);
    }

    [Fact]
    public async Task Admin_created_from_the_console_starts_inactive_until_activated()
    {
        var email = NewEmail("new");
        // The owner sets the password here, so no mail is needed to sign in later.
        var created = await ReadAsync(await app.Platform.PostAsJsonAsync("/platform/auth/admins", new { Email = email, Name = "Kwesi Created", Password = "Cr3ated!Pass" }));
        Assert.False(created.GetProperty("isActive").GetBoolean());

        // Plain activation gives the PlatformAdmin role, unlike activate-as-member below.
        var activated = await ReadAsync(await app.Platform.PatchAsync($"/platform/auth/admins/{created.GetProperty("id")}/activate", null));
        Assert.Equal("PlatformAdmin", activated.GetProperty("role").GetString());
        // This sign-in works only because the account was activated first.
        var me = await ReadAsync(await (await app.ConsoleSignInAsync(email, "Cr3ated!Pass")).GetAsync("/platform/auth/me"));
        Assert.Equal("Kwesi Created", me.GetProperty("name").GetString());
    }

    [Fact]
    public async Task Admins_are_deactivated_activated_as_members_and_given_permissions()
    {
        var (id, email) = await RegisteredAdminAsync();
        var route = $"/platform/auth/admins/{id}";

        await ReadAsync(await app.Platform.PatchAsync(route + "/activate", null));
        var deactivated = await ReadAsync(await app.Platform.PatchAsync(route + "/deactivate", null));
        // Deactivating an activated admin also drops its role back to Member.
        Assert.Equal(("Member", false), (deactivated.GetProperty("role").GetString(), deactivated.GetProperty("isActive").GetBoolean()));

        // The repeated permission in the request comes back once, so duplicates are collapsed.
        var member = await ReadAsync(await app.Platform.PatchAsJsonAsync(route + "/activate-as-member", new { Permissions = new[] { "schools.view", "schools.view" } }));
        Assert.True(member.GetProperty("isActive").GetBoolean());
        Assert.Equal(["schools.view"], member.GetProperty("permissions").EnumerateArray().Select(p => p.GetString()));

        // PUT replaces the whole set: schools.view is gone afterwards, and the 403 on
        // /platform/schools confirms it.
        var granted = await ReadAsync(await app.Platform.PutAsJsonAsync(route + "/permissions", new { Permissions = new[] { "alerts.manage" } }));
        Assert.Equal(["alerts.manage"], granted.GetProperty("permissions").EnumerateArray().Select(p => p.GetString()));

        // The member signs in and reaches what it was granted, and nothing else.
        var signedIn = await app.ConsoleSignInAsync(email, "Reg1st3r!Pass");
        Assert.Equal(HttpStatusCode.OK, (await signedIn.GetAsync("/platform/alerts")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await signedIn.GetAsync("/platform/schools")).StatusCode);
    }

    [Fact]
    public async Task Two_factor_enrolment_recovery_codes_and_disable()
    {
        var (email, password) = await InvitedAdminAsync();
        var admin = await app.ConsoleSignInAsync(email, password);

        var begin = await ReadAsync(await admin.PostAsync("/platform/auth/2fa/begin", null));
        var secret = begin.GetProperty("secret").GetString()!;
        // A wrong code at confirm gives 400. At the sign-in verify step in the owner test, it
        // gives 401.
        var wrong = await admin.PostAsJsonAsync("/platform/auth/2fa/confirm", new { PendingToken = begin.GetProperty("pendingToken").GetString(), Code = "000000" });
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        // The same pending token still works after the failed attempt. PlatformApp.Code computes
        // the current time-based code from the base32 secret.
        var confirmed = await ReadAsync(await admin.PostAsJsonAsync("/platform/auth/2fa/confirm", new { PendingToken = begin.GetProperty("pendingToken").GetString(), Code = PlatformApp.Code(secret) }));
        var firstCodes = confirmed.GetProperty("recoveryCodes").EnumerateArray().Select(c => c.GetString()!).ToList();
        Assert.NotEmpty(firstCodes);
        Assert.True((await ReadAsync(await admin.GetAsync("/platform/auth/me"))).GetProperty("twoFactorEnabled").GetBoolean());
        // Waits for the "enabled" notice mail. The result is not used.
        await Outside.MailAsync(email, "Two-factor authentication was enabled");

        // Regenerating the codes needs both the password and a current authenticator code.
        var regenerated = await ReadAsync(await admin.PostAsJsonAsync("/platform/auth/2fa/recovery-codes/regenerate", new { Password = password, Code = PlatformApp.Code(secret) }));
        var newCodes = regenerated.GetProperty("recoveryCodes").EnumerateArray().Select(c => c.GetString()!).ToList();
        // No code from the first set reappears, so regeneration issues an entirely new set.
        Assert.Empty(newCodes.Intersect(firstCodes));

        // An old recovery code no longer turns it off; a new one does.
        var refused = await admin.PostAsJsonAsync("/platform/auth/2fa/disable", new { Password = password, Code = firstCodes[0] });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await admin.PostAsJsonAsync("/platform/auth/2fa/disable", new { Password = password, Code = newCodes[0] })).StatusCode);
        Assert.False((await ReadAsync(await admin.GetAsync("/platform/auth/me"))).GetProperty("twoFactorEnabled").GetBoolean());
    }

    [Fact]
    public async Task Owner_signs_in_with_the_second_factor()
    {
        var client = app.NewClient();
        // Earlier tests on the shared fixture may have sent sign-in notices already. So the test
        // counts them first and later waits for the count to rise, rather than expecting an exact
        // number.
        var notices = (await Outside.MailAsync(app.OwnerEmail)).Count(m => m.GetProperty("subject").GetString() == "New sign-in to your Renvovex account");
        var login = await ReadAsync(await client.PostAsJsonAsync("/platform/auth/login", new { Email = app.OwnerEmail, Password = SchoolApp.OwnerPassword, SchoolApp.TurnstileToken }));
        Assert.True(login.GetProperty("requiresTwoFactor").GetBoolean());
        // Passing the password step alone gives no session; /me stays 401 until the second factor
        // is verified.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/platform/auth/me")).StatusCode);

        var token = login.GetProperty("challengeToken").GetString();
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsJsonAsync("/platform/auth/2fa/verify", new { ChallengeToken = token, Code = "000000" })).StatusCode);
        // The challenge token survives one wrong code and is then used with the owner's current
        // code.
        var verified = await ReadAsync(await client.PostAsJsonAsync("/platform/auth/2fa/verify", new { ChallengeToken = token, Code = app.OwnerCode() }));
        Assert.True(verified.GetProperty("isOwner").GetBoolean());
        Assert.Equal(app.OwnerEmail, (await ReadAsync(await client.GetAsync("/platform/auth/me"))).GetProperty("email").GetString());
        // The notice may arrive after the response, so the check is repeated until the count
        // exceeds the one taken before.
        await SchoolApp.EventuallyAsync(async () => (await Outside.MailAsync(app.OwnerEmail)).Count(m => m.GetProperty("subject").GetString() == "New sign-in to your Renvovex account") > notices, "sign-in notice");
    }

    [Fact]
    public async Task Owner_resets_another_admins_two_factor()
    {
        var (email, password) = await InvitedAdminAsync();
        var admin = await app.ConsoleSignInAsync(email, password);
        var begin = await ReadAsync(await admin.PostAsync("/platform/auth/2fa/begin", null));
        // Enrols the second factor, so that the reset below has something to undo.
        await ReadAsync(await admin.PostAsJsonAsync("/platform/auth/2fa/confirm", new { PendingToken = begin.GetProperty("pendingToken").GetString(), Code = PlatformApp.Code(begin.GetProperty("secret").GetString()!) }));

        var id = await AdminIdAsync(email);
        Assert.Equal(HttpStatusCode.NoContent, (await app.Platform.PostAsync($"/platform/auth/admins/{id}/2fa/reset", null)).StatusCode);

        // After the owner's reset, the password alone signs in again. The reset also leaves a
        // 2fa.reset notification pointing at this admin's id.
        var login = await ReadAsync(await app.NewClient().PostAsJsonAsync("/platform/auth/login", new { Email = email, Password = password, SchoolApp.TurnstileToken }));
        Assert.False(login.GetProperty("requiresTwoFactor").GetBoolean());
        Assert.Contains(await app.NotificationsAsync("2fa.reset"), n => n.GetProperty("relatedEntityId").GetGuid() == id);
    }

    [Fact]
    public async Task Owner_forces_a_password_reset_and_the_new_password_is_mailed()
    {
        var (id, email) = await RegisteredAdminAsync();
        // The admin is activated first; otherwise sign-in would be refused as in the
        // self-registration test, whatever the password.
        await ReadAsync(await app.Platform.PatchAsync($"/platform/auth/admins/{id}/activate", null));

        Assert.Equal(HttpStatusCode.NoContent, (await app.Platform.PostAsync($"/platform/auth/admins/{id}/password-reset", null)).StatusCode);

        var password = Outside.ValueAfter(await Outside.MailAsync(email, "Your Renvovex platform password was reset"), "New password:");
        // The old password now gets 401, so the reset replaces it rather than adding a second one.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient().PostAsJsonAsync("/platform/auth/login", new { Email = email, Password = "Reg1st3r!Pass", SchoolApp.TurnstileToken })).StatusCode);
        var me = await ReadAsync(await (await app.ConsoleSignInAsync(email, password)).GetAsync("/platform/auth/me"));
        // A mailed reset password is marked as one that must be changed, like an invitation's
        // temporary password.
        Assert.True(me.GetProperty("passwordChangeRequired").GetBoolean());
    }

    [Fact]
    public async Task Admin_changes_own_password()
    {
        var (email, password) = await InvitedAdminAsync();
        var admin = await app.ConsoleSignInAsync(email, password);

        // A wrong current password gives 400, and the password stays unchanged, so the correct one
        // still works on the next line.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PutAsJsonAsync("/platform/auth/password-change", new { CurrentPassword = "wrong", NewPassword = "Ch4nged!Pass" })).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await admin.PutAsJsonAsync("/platform/auth/password-change", new { CurrentPassword = password, NewPassword = "Ch4nged!Pass" })).StatusCode);

        await Outside.MailAsync(email, "Your Renvovex platform password was changed");
        var me = await ReadAsync(await (await app.ConsoleSignInAsync(email, "Ch4nged!Pass")).GetAsync("/platform/auth/me"));
        // The invited admin started with passwordChangeRequired true; changing the password clears
        // it.
        Assert.False(me.GetProperty("passwordChangeRequired").GetBoolean());
    }

    [Fact]
    public async Task Sessions_are_listed_revoked_one_by_one_and_all_at_once()
    {
        var (email, password) = await InvitedAdminAsync();
        var first = await app.ConsoleSignInAsync(email, password);
        // Each sign-in opens its own session, so the three clients hold three separate sessions
        // for one admin.
        var second = await app.ConsoleSignInAsync(email, password);
        var third = await app.ConsoleSignInAsync(email, password);

        var sessions = (await ReadAsync(await first.GetAsync("/platform/auth/sessions"))).EnumerateArray().ToList();
        Assert.Equal(3, sessions.Count);
        Assert.Single(sessions, s => s.GetProperty("isCurrent").GetBoolean());

        // The session chosen could belong to either the second or the third client, and the test
        // does not know which.
        var other = sessions.First(s => !s.GetProperty("isCurrent").GetBoolean()).GetProperty("id").GetGuid();
        Assert.Equal(HttpStatusCode.NoContent, (await first.DeleteAsync($"/platform/auth/sessions/{other}")).StatusCode);
        Assert.Equal(2, (await ReadAsync(await first.GetAsync("/platform/auth/sessions"))).GetArrayLength());

        Assert.Equal(HttpStatusCode.NoContent, (await first.PostAsync("/platform/auth/logout", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await first.GetAsync("/platform/auth/me")).StatusCode);

        // Uses whichever of the two remaining clients still has a live session, since one of them
        // was revoked above.
        var still = (await second.GetAsync("/platform/auth/me")).IsSuccessStatusCode ? second : third;
        // logout-all ends the caller's own session as well, so both clients get 401 afterwards.
        Assert.Equal(HttpStatusCode.NoContent, (await still.PostAsync("/platform/auth/logout-all", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await second.GetAsync("/platform/auth/me")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await third.GetAsync("/platform/auth/me")).StatusCode);
        var id = await AdminIdAsync(email);
        // Checks the store directly: no session rows remain for this admin, not just rejected
        // cookies.
        Assert.Equal(0, await app.DbAsync(db => db.AuthSessions.CountAsync(s => s.UserId == id)));
    }
}
