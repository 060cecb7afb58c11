/*
 * Exercises the desk's account flows over HTTP as a browser would, giving each test its own
 * clients from app.NewClient so that each client holds its own session. NewMemberAsync is the
 * common setup. The fixture admin invites a member, the invitation mail supplies a temporary
 * password, and the member signs in and swaps it for Password, after which the email and the
 * signed-in client are returned. LoginAsync returns the raw login response for status checks,
 * while Desk.SignInAsync reads the body. Totp computes the current authenticator code from a
 * base32 secret, and mails, texts and their codes are read back through Outside.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using OtpNet;

namespace RennoRex.Tests.People;

/// <summary>
/// The school desk's account flows, as a browser goes through them: self-serve signup, sign-in,
/// school selection, sessions, passwords, email change, tours and two-factor sign-in.
/// </summary>
public class DeskAccountTests(SchoolApp app) : IClassFixture<SchoolApp>
{
    /// <summary>
    /// The password every member ends up with after NewMemberAsync; the two-factor test also sends
    /// it under the property name Password in its anonymous objects.
    /// </summary>
    private const string Password = "Desk!Passw0rd";

    /// <summary>A member invited to the school who has signed in and set <see cref="Password"/>.</summary>
    private async Task<(string Email, HttpClient Client)> NewMemberAsync(string name)
    {
        // A Guid in N format keeps each member's email unique within the shared fixture.
        var email = $"{name.ToLowerInvariant()}-{Guid.NewGuid():N}@school.test";
        await SchoolApp.ReadAsync(await app.Admin.PostAsJsonAsync(app.School("users/invite"),
            new { Name = name, Email = email, PhoneNumber = Outside.NewPhone(), Role = "Member", Permissions = new[] { "staff.view" } }));
        // The temporary password is read from the invitation mail after its label.
        var temporary = Outside.ValueAfter(await Outside.MailAsync(email, "Invitation to"), "Temporary password:");
        var (client, _) = await Desk.SignInAsync(app, email, temporary);
        // Changing away from the temporary password is itself one password change, which is why
        // the password-change test later expects two alert mails.
        await SchoolApp.ReadAsync(await client.PutAsJsonAsync(app.School("auth/password-change"),
            new { CurrentPassword = temporary, NewPassword = Password, ConfirmPassword = Password }));
        return (email, client);
    }

    /// <summary>
    /// Returns the response unread, so callers can check its status code before or instead of
    /// reading the body.
    /// </summary>
    private Task<HttpResponseMessage> LoginAsync(HttpClient client, string email, string password) =>
        client.PostAsJsonAsync("/auth/login", new { Email = email, Password = password, SchoolApp.TurnstileToken });

    /// <summary>
    /// Decodes the base32 secret and computes the code for the current time step with OtpNet's
    /// default settings (six digits, 30-second step).
    /// </summary>
    private static string Totp(string secret) => new Totp(Base32Encoding.ToBytes(secret)).ComputeTotp();

    [Fact]
    public async Task School_signs_itself_up_verifies_the_code_and_its_admin_signs_in()
    {
        // The signup plan list is public and must include the fixture's plan.
        var plans = await SchoolApp.ReadAsync(await app.NewClient().GetAsync("/auth/school-signup/plans"));
        Assert.Contains(plans.EnumerateArray(), p => p.GetProperty("id").GetGuid() == app.PlanId);

        var adminEmail = $"signup-{app.Tag}@school.test";
        var adminPhone = Outside.NewPhone();
        var browser = app.NewClient();
        // Starting the signup returns the onboarding request id, which verify and complete must
        // both carry.
        var started = await SchoolApp.ReadAsync(await browser.PostAsJsonAsync("/auth/school-signup/start", new
        {
            SchoolName = "Riverside Academy " + app.Tag, Email = $"riverside-{app.Tag}@school.test", Phone = Outside.NewPhone(),
            AdminEmail = adminEmail, AdminPhone = adminPhone, SchoolApp.TurnstileToken,
        }));
        var requestId = started.GetProperty("onboardingRequestId").GetGuid();
        var code = Outside.SixDigitCode(await Outside.MailAsync(adminEmail, "Verify your email"));
        // The same code is texted to the admin's phone, as entered.
        Assert.Contains(code, (await Outside.SmsAsync(adminPhone)).Last().GetProperty("message").GetString());

        Assert.Equal(HttpStatusCode.BadRequest, (await browser.PostAsJsonAsync("/auth/school-signup/verify", new { OnboardingRequestId = requestId, Code = "000000" })).StatusCode);
        // The mailed code verifies the request, and complete, which picks the plan, is called
        // after it.
        Assert.Equal(HttpStatusCode.NoContent, (await browser.PostAsJsonAsync("/auth/school-signup/verify", new { OnboardingRequestId = requestId, Code = code })).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await browser.PostAsJsonAsync("/auth/school-signup/complete", new { OnboardingRequestId = requestId, PlanId = app.PlanId })).StatusCode);

        // Completion makes the school live, and the go-live mail holds the admin's temporary
        // password.
        var temporary = Outside.ValueAfter(await Outside.MailAsync(adminEmail, "is Live"), "Temporary password:");
        var (_, me) = await Desk.SignInAsync(app, adminEmail, temporary);
        Assert.Equal("Riverside Academy " + app.Tag, me.GetProperty("schoolName").GetString());
        Assert.Equal("SchoolAdmin", me.GetProperty("role").GetString());
        // The first sign-in is flagged as needing a password change.
        Assert.True(me.GetProperty("passwordChangeRequired").GetBoolean());
    }

    [Fact]
    public async Task Enterprise_inquiry_is_mailed_to_the_platform()
    {
        var school = "Enterprise College " + app.Tag;
        // The enterprise inquiry needs no signup request and answers 204.
        var response = await app.NewClient().PostAsJsonAsync("/auth/school-signup/enterprise-inquiry",
            new { SchoolName = school, AdminEmail = $"ent-{app.Tag}@school.test", AdminPhone = "0241234567", Notes = "Twelve campuses" });
        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);

        // The inquiry mail is found in the platform's inbox by the school name in its subject, and
        // it must carry the admin email and the notes.
        var mail = Outside.Text(await Outside.MailAsync("hello@schoolplatform.example", school));
        Assert.Contains($"ent-{app.Tag}@school.test", mail);
        Assert.Contains("Twelve campuses", mail);
    }

    [Fact]
    public async Task Login_refuses_a_wrong_password_and_signs_in_with_the_right_one()
    {
        var (email, _) = await NewMemberAsync("Ekow");
        var browser = app.NewClient();

        // A wrong password gives 401 with a message about remaining attempts and leaves the
        // browser without a session.
        var wrong = await LoginAsync(browser, email, "Not-the-password1");
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
        Assert.Contains("attempts left", await wrong.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Unauthorized, (await browser.GetAsync("/auth/me")).StatusCode);

        // The right password returns the member's own details for the fixture's school, and
        // /auth/me then answers for the same session.
        var me = await SchoolApp.ReadAsync(await LoginAsync(browser, email, Password));
        Assert.Equal(email, me.GetProperty("email").GetString());
        Assert.Equal(app.SchoolId, me.GetProperty("schoolId").GetGuid());
        Assert.Equal(email, (await SchoolApp.ReadAsync(await browser.GetAsync("/auth/me"))).GetProperty("email").GetString());
    }

    [Fact]
    public async Task Password_change_takes_the_new_password_and_sends_an_alert()
    {
        var (email, client) = await NewMemberAsync("Kojo");
        // A wrong current password is refused with 400.
        var wrong = await client.PutAsJsonAsync(app.School("auth/password-change"), new { CurrentPassword = "wrong", NewPassword = "Other!Passw0rd", ConfirmPassword = "Other!Passw0rd" });
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);

        await SchoolApp.ReadAsync(await client.PutAsJsonAsync(app.School("auth/password-change"),
            new { CurrentPassword = Password, NewPassword = "Other!Passw0rd", ConfirmPassword = "Other!Passw0rd" }));

        // MailAsync is asked for two mails: one alert from NewMemberAsync's change away from the
        // temporary password and one from this change.
        Assert.Equal(2, (await Outside.MailAsync(email, 2)).Count(m => m.GetProperty("subject").GetString()!.Contains("password was changed")));
        // The old password stops working and the new one signs in.
        Assert.Equal(HttpStatusCode.Unauthorized, (await LoginAsync(app.NewClient(), email, Password)).StatusCode);
        await Desk.SignInAsync(app, email, "Other!Passw0rd");
    }

    [Fact]
    public async Task Same_email_at_two_schools_picks_a_school_then_switches()
    {
        // The second school's admin address is invited to the fixture school as a member, so one
        // email has an account at each school.
        var other = await app.AddSchoolAsync("Lakeside School");
        var email = app.AdminEmailOf("Lakeside School");
        await SchoolApp.ReadAsync(await app.Admin.PostAsJsonAsync(app.School("users/invite"),
            new { Name = "Both Schools", Email = email, PhoneNumber = Outside.NewPhone(), Role = "Member", Permissions = new[] { "staff.view" } }));
        // Each account is given the same password, as one person would.
        foreach (var (subject, label, schoolId) in new[] { ("is Live", "Temporary password:", other), ("Invitation to", "Temporary password:", app.SchoolId) })
        {
            // For the other school the temporary password is in its go-live mail; for the fixture
            // school it is in the invitation.
            var temporary = Outside.ValueAfter(await Outside.MailAsync(email, subject), label);
            var (client, me) = await Desk.SignInAsync(app, email, temporary);
            Assert.Equal(schoolId, me.GetProperty("schoolId").GetGuid());
            await SchoolApp.ReadAsync(await client.PutAsJsonAsync($"/school/{schoolId}/auth/password-change",
                new { CurrentPassword = temporary, NewPassword = Password, ConfirmPassword = Password }));
        }

        var browser = app.NewClient();
        // With two accounts under one email and one password, login asks for a school to be picked
        // instead of signing in.
        var picker = await SchoolApp.ReadAsync(await LoginAsync(browser, email, Password));
        Assert.True(picker.GetProperty("requiresSchoolSelection").GetBoolean());
        // Both lists are sorted before comparing, so the order the schools come back in does not
        // matter.
        Assert.Equal(new[] { app.SchoolId, other }.Order(), picker.GetProperty("schools").EnumerateArray().Select(s => s.GetProperty("schoolId").GetGuid()).Order());

        // The selection token from the picker response is exchanged for a session at the chosen
        // school, which can then read its staff.
        var selected = await SchoolApp.ReadAsync(await browser.PostAsJsonAsync("/auth/select-school",
            new { SelectionToken = picker.GetProperty("selectionToken").GetString(), SchoolId = app.SchoolId }));
        Assert.Equal(app.SchoolId, selected.GetProperty("schoolId").GetGuid());
        Assert.Equal(HttpStatusCode.OK, (await browser.GetAsync(app.School("staff"))).StatusCode);

        // Switching moves the same browser to the other school, where the person is SchoolAdmin,
        // and /auth/me follows the switch.
        var switched = await SchoolApp.ReadAsync(await browser.PostAsJsonAsync("/auth/switch-school", new { SchoolId = other }));
        Assert.Equal(other, switched.GetProperty("schoolId").GetGuid());
        Assert.Equal("SchoolAdmin", switched.GetProperty("role").GetString());
        Assert.Equal(other, (await SchoolApp.ReadAsync(await browser.GetAsync("/auth/me"))).GetProperty("schoolId").GetGuid());
    }

    [Fact]
    public async Task Sessions_are_listed_and_another_one_can_be_revoked()
    {
        var (email, laptop) = await NewMemberAsync("Akua");
        // A second sign-in of the same member stands for another device.
        var (phone, _) = await Desk.SignInAsync(app, email, Password);

        var sessions = (await SchoolApp.ReadAsync(await laptop.GetAsync("/auth/sessions"))).EnumerateArray().ToList();
        // At least two sessions are required, not exactly two, and exactly one of them is marked
        // current for the asking client.
        Assert.True(sessions.Count >= 2);
        Assert.Single(sessions, s => s.GetProperty("isCurrent").GetBoolean());
        // The phone client's own current session gives the id to revoke.
        var fromPhone = (await SchoolApp.ReadAsync(await phone.GetAsync("/auth/sessions"))).EnumerateArray()
            .Single(s => s.GetProperty("isCurrent").GetBoolean()).GetProperty("id").GetGuid();

        // Revoking it from the laptop signs the phone out while the laptop stays signed in, and
        // the id leaves the list.
        Assert.Equal(HttpStatusCode.NoContent, (await laptop.DeleteAsync($"/auth/sessions/{fromPhone}")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await phone.GetAsync("/auth/me")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await laptop.GetAsync("/auth/me")).StatusCode);
        Assert.DoesNotContain((await SchoolApp.ReadAsync(await laptop.GetAsync("/auth/sessions"))).EnumerateArray(), s => s.GetProperty("id").GetGuid() == fromPhone);
    }

    [Fact]
    public async Task Logout_ends_this_session_and_logout_all_ends_every_one()
    {
        var (email, first) = await NewMemberAsync("Yaw");
        var (second, _) = await Desk.SignInAsync(app, email, Password);
        var (third, _) = await Desk.SignInAsync(app, email, Password);

        // Logout ends only the calling session.
        Assert.Equal(HttpStatusCode.NoContent, (await first.PostAsync("/auth/logout", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await first.GetAsync("/auth/me")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await second.GetAsync("/auth/me")).StatusCode);

        // logout-all from the second client also ends the third client's session.
        Assert.Equal(HttpStatusCode.NoContent, (await second.PostAsync("/auth/logout-all", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await second.GetAsync("/auth/me")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await third.GetAsync("/auth/me")).StatusCode);
    }

    [Fact]
    public async Task Forgotten_password_is_reset_through_the_mailed_link()
    {
        var (email, before) = await NewMemberAsync("Esi");
        var browser = app.NewClient();
        // Forgot-password answers 204 and mails a reset link.
        Assert.Equal(HttpStatusCode.NoContent, (await browser.PostAsJsonAsync("/auth/forgot-password", new { Email = email, SchoolApp.TurnstileToken })).StatusCode);

        var mail = await Outside.MailAsync(email, "Reset your Renvovex password");
        // The token is the hex value after token= in the link in the mail's HTML.
        var token = Regex.Match(mail.GetProperty("html").GetString()!, "token=([0-9a-fA-F]+)").Groups[1].Value;
        Assert.Equal(HttpStatusCode.NoContent, (await browser.PostAsJsonAsync("/auth/reset-password",
            new { Token = token, NewPassword = "Reset!Passw0rd", ConfirmPassword = "Reset!Passw0rd", SchoolApp.TurnstileToken })).StatusCode);
        // The link works once, and sessions signed in before the reset are ended.
        Assert.Equal(HttpStatusCode.BadRequest, (await browser.PostAsJsonAsync("/auth/reset-password",
            new { Token = token, NewPassword = "Again!Passw0rd", ConfirmPassword = "Again!Passw0rd", SchoolApp.TurnstileToken })).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await before.GetAsync("/auth/me")).StatusCode);

        // The old password no longer works, and the reset one does.
        Assert.Equal(HttpStatusCode.Unauthorized, (await LoginAsync(app.NewClient(), email, Password)).StatusCode);
        await Desk.SignInAsync(app, email, "Reset!Passw0rd");
    }

    [Fact]
    public async Task Email_change_is_confirmed_with_the_code_sent_to_the_new_address()
    {
        var (email, client) = await NewMemberAsync("Abla");
        var newEmail = $"abla-new-{Guid.NewGuid():N}@school.test";
        // The change needs the current password and answers 204.
        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsJsonAsync(app.School("auth/email-change"), new { CurrentPassword = Password, NewEmail = newEmail })).StatusCode);

        // The confirmation code is mailed to the new address.
        var code = Outside.SixDigitCode(await Outside.MailAsync(newEmail, "Confirm your new Renvovex email"));
        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsJsonAsync(app.School("auth/email-change/confirm"), new { Code = code })).StatusCode);

        // The old address is told of the change, and the mail names the new address.
        Assert.Contains(newEmail, Outside.Text(await Outside.MailAsync(email, "email was changed")));
        Assert.Equal(newEmail, (await SchoolApp.ReadAsync(await client.GetAsync("/auth/me"))).GetProperty("email").GetString());
        await Desk.SignInAsync(app, newEmail, Password);
        // Afterwards the new email signs in and the old one is refused with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await LoginAsync(app.NewClient(), email, Password)).StatusCode);
    }

    [Fact]
    public async Task Onboarding_tour_is_remembered_as_seen()
    {
        var (_, client) = await NewMemberAsync("Mawuli");
        // Marking a tour as seen takes the tour key in the path and answers 204.
        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync("/auth/onboarding-tours/staff-list/seen", null)).StatusCode);

        var me = await SchoolApp.ReadAsync(await client.GetAsync("/auth/me"));
        // /auth/me then lists exactly that one tour key.
        Assert.Equal(["staff-list"], me.GetProperty("onboardingToursSeen").EnumerateArray().Select(t => t.GetString()));
    }

    [Fact]
    public async Task Two_factor_sign_in_with_an_authenticator_code_recovery_codes_and_disable()
    {
        var (email, client) = await NewMemberAsync("Selasi");
        // Begin returns the authenticator secret, an otpauth URI that embeds it, and a pending
        // token that confirm must carry.
        var begun = await SchoolApp.ReadAsync(await client.PostAsync("/auth/2fa/begin", null));
        var secret = begun.GetProperty("secret").GetString()!;
        Assert.Contains(secret, begun.GetProperty("otpauthUri").GetString());

        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/auth/2fa/confirm", new { PendingToken = begun.GetProperty("pendingToken").GetString(), Code = "000000" })).StatusCode);
        // Confirming with a current code from the secret turns two-factor on and returns ten
        // recovery codes.
        var confirmed = await SchoolApp.ReadAsync(await client.PostAsJsonAsync("/auth/2fa/confirm",
            new { PendingToken = begun.GetProperty("pendingToken").GetString(), Code = Totp(secret) }));
        var recovery = confirmed.GetProperty("recoveryCodes").EnumerateArray().Select(c => c.GetString()!).ToList();
        Assert.Equal(10, recovery.Count);
        // An alert mail follows the enabling.
        await Outside.MailAsync(email, "Two-factor authentication was enabled");

        // Signing in now needs a second step.
        var browser = app.NewClient();
        // With two-factor on, the password alone yields only a challenge token and no session.
        var challenge = await SchoolApp.ReadAsync(await LoginAsync(browser, email, Password));
        Assert.True(challenge.GetProperty("requiresTwoFactor").GetBoolean());
        Assert.Equal(HttpStatusCode.Unauthorized, (await browser.GetAsync("/auth/me")).StatusCode);
        // The challenge token plus a current code completes the sign-in.
        var me = await SchoolApp.ReadAsync(await browser.PostAsJsonAsync("/auth/2fa/verify", new { ChallengeToken = challenge.GetProperty("challengeToken").GetString(), Code = Totp(secret) }));
        Assert.Equal(email, me.GetProperty("email").GetString());
        Assert.True(me.GetProperty("twoFactorEnabled").GetBoolean());

        // A recovery code signs in once.
        var second = app.NewClient();
        var again = await SchoolApp.ReadAsync(await LoginAsync(second, email, Password));
        // A recovery code in place of the authenticator code also completes a challenge.
        await SchoolApp.ReadAsync(await second.PostAsJsonAsync("/auth/2fa/verify", new { ChallengeToken = again.GetProperty("challengeToken").GetString(), Code = recovery[0] }));

        // Regenerating needs the password and a current code; Password here sends the constant
        // under the name Password.
        var regenerated = await SchoolApp.ReadAsync(await browser.PostAsJsonAsync("/auth/2fa/recovery-codes/regenerate", new { Password, Code = Totp(secret) }));
        var fresh = regenerated.GetProperty("codes").EnumerateArray().Select(c => c.GetString()!).ToList();
        Assert.Equal(10, fresh.Count);
        // The fresh ten share no code with the first set.
        Assert.Empty(fresh.Intersect(recovery));

        // Disabling with a wrong password is refused with 400, while the right password with a
        // current code succeeds.
        Assert.Equal(HttpStatusCode.BadRequest, (await browser.PostAsJsonAsync("/auth/2fa/disable", new { Password = "wrong", Code = Totp(secret) })).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await browser.PostAsJsonAsync("/auth/2fa/disable", new { Password, Code = Totp(secret) })).StatusCode);
        // After disabling, login returns the member directly, with twoFactorEnabled false.
        var plain = await SchoolApp.ReadAsync(await LoginAsync(app.NewClient(), email, Password));
        Assert.Equal(email, plain.GetProperty("email").GetString());
        Assert.False(plain.GetProperty("twoFactorEnabled").GetBoolean());
    }
}
