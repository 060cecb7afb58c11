/*
 * Exercises the Assess account endpoints over HTTP through the shared AssessApp fixture. It covers
 * public pricing and sign-up, member sign-in and password changes, account and organisation
 * settings, team management, two-factor and code sign-in, password reset, email change, the
 * dashboard and the public demo. Most tests create a fresh member through NewMemberAsync, so their
 * changes leave the fixture's owner alone; a few use the owner or a separate Nigeria organisation.
 * Mailed passwords, links and codes are read through Outside, and platform settings are switched
 * on through the Platform client before the feature that needs them is called.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using OtpNet;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Assess;

/// <summary>
/// Renvovex Assess public pricing, sign-up, sign-in and the account: settings, team, two-factor,
/// code sign-in, password reset, email change, dashboard and the public demo.
/// </summary>
[Collection(AssessCollection.Name)]
public class AssessAccountTests(AssessApp app)
{
    /// <summary>
    /// Every new member in these tests is created with this password, and tests that change it sign
    /// in afterwards with the new one.
    /// </summary>
    private const string MemberPassword = "Member!Pass123";

    /// <summary>
    /// Pricing is read two ways. The landing endpoint needs an x-landing-page header matching the
    /// LandingPageToken set on the platform and answers 401 without it. The signup endpoint is read
    /// with no header at all.
    /// </summary>
    [Fact]
    public async Task Public_pricing_is_read_by_the_landing_page_with_its_token_and_by_signup()
    {
        // The token carries app.Tag, so it differs from any value an earlier run left on the
        // platform.
        var token = "landing-" + app.Tag;
        (await app.Platform.PutAsJsonAsync("/platform/app-information", new { Key = "LandingPageToken", Value = token })).EnsureSuccessStatusCode();
        var visitor = app.NewClient();
        Assert.Equal(HttpStatusCode.Unauthorized, (await visitor.GetAsync("/public/assess-pricing")).StatusCode);

        visitor.DefaultRequestHeaders.Add("x-landing-page", token);
        var landing = await ReadAsync(await visitor.GetAsync("/public/assess-pricing"));
        var signup = await ReadAsync(await app.NewClient().GetAsync("/public/assess-pricing/signup"));
        foreach (var pricing in new[] { landing, signup })
        {
            Assert.Equal("GHS", pricing.GetProperty("currency").GetString());
            // Both answers must list the fixture's plan at 50 GHS with 100 seats included each
            // month.
            var starter = pricing.GetProperty("plans").EnumerateArray().Single(p => p.GetProperty("code").GetString() == app.PlanCode);
            Assert.Equal(50m, starter.GetProperty("amountMajor").GetDecimal());
            Assert.Equal(100, starter.GetProperty("includedSeatsPerMonth").GetInt32());
        }
    }

    /// <summary>
    /// The fixture's self-signed-up organisation is read from the platform as approved
    /// automatically, with a verified contact phone, on the starter plan. The public sign-up path
    /// is then checked for a taken slug, a free email and a slug held by a started application.
    /// </summary>
    [Fact]
    public async Task Organisation_signs_itself_up_and_is_approved_on_a_trial_of_the_starter_plan()
    {
        var org = await ReadAsync(await app.Platform.GetAsync($"/platform/assess/organizations/{app.OrgId}"));
        Assert.Equal("Approved", org.GetProperty("status").GetString());
        Assert.Equal("Automatic", org.GetProperty("reviewedBy").GetString());
        Assert.Equal("GH", org.GetProperty("country").GetString());
        Assert.Equal(app.OrgOwnerEmail, org.GetProperty("contactEmail").GetString());
        Assert.NotEqual(JsonValueKind.Null, org.GetProperty("contactPhoneVerifiedAt").ValueKind);
        Assert.Equal("starter", org.GetProperty("planCode").GetString());

        var visitor = app.NewClient();
        var taken = await ReadAsync(await visitor.GetAsync($"/assess/applications/check-slug?slug={app.OrgSlug}"));
        Assert.False(taken.GetProperty("available").GetBoolean());
        var email = $"next-{app.Tag}@assess.test";
        Assert.True((await ReadAsync(await visitor.PostAsJsonAsync("/assess/applications/check-contact", new { Email = email, Country = "GH" }))).GetProperty("available").GetBoolean());
        var application = new
        {
            OrganisationName = "Hilltop " + app.Tag, Slug = "hilltop-" + app.Tag, ContactName = "Yaa", Email = email, Country = "GH", SchoolApp.TurnstileToken,
        };
        var started = await ReadAsync(await visitor.PostAsJsonAsync("/assess/applications", application));
        // Starting an application reports no phone code sent, and asking to resend straight away
        // is refused with 429 Too Many Requests.
        Assert.False(started.GetProperty("phoneCodeSent").GetBoolean());
        var resend = await visitor.PostAsync($"/assess/applications/{started.GetProperty("applicationId")}/resend", null);
        Assert.Equal(HttpStatusCode.TooManyRequests, resend.StatusCode);
        // The started application holds its web address until it is finished or expires.
        Assert.False((await ReadAsync(await visitor.GetAsync($"/assess/applications/check-slug?slug=hilltop-{app.Tag}"))).GetProperty("available").GetBoolean());
        // Starting again with the same email and address replaces the first application.
        await ReadAsync(await visitor.PostAsJsonAsync("/assess/applications", application));
    }

    /// <summary>
    /// After the password change and logout, the same client gets 401 and the old password is
    /// refused. The new password signs in as Staff.
    /// </summary>
    [Fact]
    public async Task Member_signs_in_reads_who_they_are_changes_password_and_signs_out()
    {
        var (member, email, _) = await app.NewMemberAsync(MemberPassword);
        var me = await ReadAsync(await member.GetAsync("/assess/auth/me"));
        Assert.Equal(email, me.GetProperty("email").GetString());
        Assert.Equal(app.OrgId, me.GetProperty("organisationId").GetGuid());
        Assert.False(me.GetProperty("passwordChangeRequired").GetBoolean());

        (await member.PostAsJsonAsync("/assess/auth/change-password", new { CurrentPassword = MemberPassword, NewPassword = "Changed!Pass456" })).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.NoContent, (await member.PostAsync("/assess/auth/logout", null)).StatusCode);
        // Logout ends the session on this client, so the cookie it still holds no longer works.
        Assert.Equal(HttpStatusCode.Unauthorized, (await member.GetAsync("/assess/auth/me")).StatusCode);

        var wrong = await app.NewClient().PostAsJsonAsync("/assess/auth/login", new { Email = email, Password = MemberPassword, SchoolApp.TurnstileToken });
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
        var again = await app.AssessSignInAsync(email, "Changed!Pass456");
        Assert.Equal("Staff", (await ReadAsync(await again.GetAsync("/assess/auth/me"))).GetProperty("role").GetString());
    }

    /// <summary>
    /// The name set through PUT /assess/account also appears as userName on /assess/auth/me, and
    /// the account reports the country as GH.
    /// </summary>
    [Fact]
    public async Task Own_account_details_are_read_and_changed()
    {
        var (member, email, _) = await app.NewMemberAsync(MemberPassword);
        var phone = Outside.NewPhone();
        var updated = await ReadAsync(await member.PutAsJsonAsync("/assess/account", new { Name = "Kwame Asare-Bediako", Phone = phone }));
        Assert.Equal("Kwame Asare-Bediako", updated.GetProperty("name").GetString());

        var account = await ReadAsync(await member.GetAsync("/assess/account"));
        Assert.Equal(email, account.GetProperty("email").GetString());
        Assert.Equal(phone, account.GetProperty("phone").GetString());
        Assert.Equal("GH", account.GetProperty("country").GetString());
        Assert.Equal("Kwame Asare-Bediako", (await ReadAsync(await member.GetAsync("/assess/auth/me"))).GetProperty("userName").GetString());
    }

    /// <summary>
    /// Uses a separate Nigeria organisation, so renaming it and moving its slug do not affect the
    /// fixture's main organisation.
    /// </summary>
    [Fact]
    public async Task Organisation_settings_web_address_logo_and_banner_are_changed()
    {
        var (owner, _) = await app.NigeriaOrgAsync();
        var slug = "lagos-prep-school-" + app.Tag;
        var settings = await ReadAsync(await owner.PutAsJsonAsync("/assess/organisation", new { Name = "Lagos Prep School", BrandColor = "#1F6FEB", DefaultDurationMinutes = 40 }));
        Assert.Equal("#1F6FEB", settings.GetProperty("brandColor").GetString());
        // The slug PUT answers with the slug now in use, which must be the new one.
        Assert.Equal(slug, (await ReadAsync(await owner.PutAsJsonAsync("/assess/organisation/slug", new { Slug = slug }))).GetProperty("slug").GetString());

        var logo = await ReadAsync(await owner.PostAsync("/assess/organisation/logo", Png("logo.png", 64, 64)));
        await ReadAsync(await owner.PostAsync("/assess/organisation/banner", Png("banner.png", 600, 200)));

        var read = await ReadAsync(await owner.GetAsync("/assess/organisation"));
        Assert.Equal("Lagos Prep School", read.GetProperty("name").GetString());
        Assert.Equal(40, read.GetProperty("defaultDurationMinutes").GetInt32());
        Assert.NotEqual(JsonValueKind.Null, read.GetProperty("bannerUrl").ValueKind);
        // Only the path of logoUrl is requested, through an anonymous client. The test server is
        // reached whatever host the URL names, and the check shows the logo needs no sign-in.
        var file = await app.NewClient().GetAsync(new Uri(logo.GetProperty("logoUrl").GetString()!).AbsolutePath);
        Assert.Equal("image/png", file.Content.Headers.ContentType?.MediaType);
        // The public booking page is found by the new slug and shows the new name.
        Assert.Equal("Lagos Prep School", (await ReadAsync(await app.NewClient().GetAsync($"/assess/book/public/{slug}"))).GetProperty("organisationName").GetString());
    }

    /// <summary>
    /// Builds a blank PNG of the given size in memory with ImageSharp. It wraps the image as a
    /// multipart "file" part with the given file name and the image/png content type.
    /// </summary>
    private static MultipartFormDataContent Png(string name, int width, int height)
    {
        using var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(width, height);
        var stream = new MemoryStream();
        SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, stream);
        var content = new ByteArrayContent(stream.ToArray());
        content.Headers.ContentType = new("image/png");
        return new MultipartFormDataContent { { content, "file", name } };
    }

    /// <summary>
    /// Invites a Staff member, promotes them to Admin, requires two-factor, resets their password
    /// and then removes them.
    /// </summary>
    [Fact]
    public async Task Team_member_is_invited_given_a_role_reset_required_to_use_two_factor_and_removed()
    {
        var email = $"team-{app.Tag}@assess.test";
        var invited = await ReadAsync(await app.Owner.PostAsJsonAsync("/assess/team", new { Name = "Efua Mensah", Email = email, Role = "Staff" }));
        var id = invited.GetProperty("id").GetGuid();
        var first = Outside.ValueAfter(await Outside.MailAsync(email, "You were added to"), "Temporary password:");

        var edited = await ReadAsync(await app.Owner.PutAsJsonAsync($"/assess/team/{id}", new { Role = "Admin", IsActive = true }));
        // invitePending stays true after the edit, because the member has not signed in yet.
        Assert.Equal(("Admin", true), (edited.GetProperty("role").GetString(), edited.GetProperty("invitePending").GetBoolean()));
        Assert.Equal(HttpStatusCode.NoContent, (await app.Owner.PostAsJsonAsync($"/assess/team/{id}/two-factor/require", new { Required = true })).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await app.Owner.PostAsync($"/assess/team/{id}/reset-password", null)).StatusCode);
        var reset = Outside.ValueAfter(await Outside.MailAsync(email, "password was reset"), "Temporary password:");
        // The reset mails a new temporary password that differs from the one in the invitation.
        Assert.NotEqual(first, reset);

        var listed = (await ReadAsync(await app.Owner.GetAsync("/assess/team"))).GetProperty("members").EnumerateArray().Single(m => m.GetProperty("id").GetGuid() == id);
        Assert.Equal("Admin", listed.GetProperty("role").GetString());
        Assert.True(listed.GetProperty("twoFactorRequired").GetBoolean());
        Assert.True(listed.GetProperty("invitePending").GetBoolean());
        var member = await app.AssessSignInAsync(email, reset);
        // The member signs in with the reset password but has not enrolled in the required
        // two-factor, so reading papers is refused with 428 Precondition Required.
        Assert.Equal(428, (int)(await member.GetAsync("/assess/papers")).StatusCode);

        Assert.Equal(HttpStatusCode.NoContent, (await app.Owner.DeleteAsync($"/assess/team/{id}")).StatusCode);
        Assert.DoesNotContain((await ReadAsync(await app.Owner.GetAsync("/assess/team"))).GetProperty("members").EnumerateArray(), m => m.GetProperty("id").GetGuid() == id);
        var refused = await app.NewClient().PostAsJsonAsync("/assess/auth/login", new { Email = email, Password = reset, SchoolApp.TurnstileToken });
        // After removal, the same password is refused at sign-in.
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
    }

    /// <summary>
    /// Enrolment begins with a secret and a pending token. A TOTP code computed from the secret
    /// confirms it, and the confirmation returns ten recovery codes.
    /// </summary>
    [Fact]
    public async Task Two_factor_is_enrolled_asked_for_at_sign_in_and_turned_off()
    {
        var (member, email, _) = await app.NewMemberAsync(MemberPassword);
        var begun = await ReadAsync(await member.PostAsync("/assess/account/2fa/begin", null));
        // A Totp built from only a key uses OtpNet's defaults, a 30-second step and six digits,
        // and the server's check has to agree with them.
        var totp = new Totp(Base32Encoding.ToBytes(begun.GetProperty("secret").GetString()));
        var confirmed = await ReadAsync(await member.PostAsJsonAsync("/assess/account/2fa/confirm", new { PendingToken = begun.GetProperty("pendingToken").GetString(), Code = totp.ComputeTotp() }));
        Assert.Equal(10, confirmed.GetProperty("recoveryCodes").GetArrayLength());

        var browser = app.NewClient();
        // With two-factor on, the password gets a challenge instead of a session. /me stays 401
        // until the code is verified with the challenge token.
        var challenge = await ReadAsync(await browser.PostAsJsonAsync("/assess/auth/login", new { Email = email, Password = MemberPassword, SchoolApp.TurnstileToken }));
        Assert.True(challenge.GetProperty("requiresTwoFactor").GetBoolean());
        Assert.Equal(HttpStatusCode.Unauthorized, (await browser.GetAsync("/assess/auth/me")).StatusCode);
        await ReadAsync(await browser.PostAsJsonAsync("/assess/auth/2fa/verify", new { ChallengeToken = challenge.GetProperty("challengeToken").GetString(), Code = totp.ComputeTotp() }));
        Assert.True((await ReadAsync(await browser.GetAsync("/assess/auth/me"))).GetProperty("twoFactorEnabled").GetBoolean());

        // Turning two-factor off needs both the password and a current code. Afterwards a plain
        // login returns the account directly.
        Assert.Equal(HttpStatusCode.NoContent, (await browser.PostAsJsonAsync("/assess/account/2fa/disable", new { Password = MemberPassword, Code = totp.ComputeTotp() })).StatusCode);
        Assert.False((await ReadAsync(await browser.GetAsync("/assess/account/2fa/status"))).GetProperty("enabled").GetBoolean());
        var plain = await ReadAsync(await app.NewClient().PostAsJsonAsync("/assess/auth/login", new { Email = email, Password = MemberPassword, SchoolApp.TurnstileToken }));
        Assert.Equal(email, plain.GetProperty("email").GetString());
    }

    /// <summary>
    /// Code sign-in is turned on with the current password, and the six-digit code mailed after a
    /// request then signs in once.
    /// </summary>
    [Fact]
    public async Task Member_signs_in_with_an_emailed_code_once_turned_on()
    {
        var (member, email, _) = await app.NewMemberAsync(MemberPassword);
        var visitor = app.NewClient();
        // Asked for before code sign-in is turned on: nothing is sent.
        (await visitor.PostAsJsonAsync("/assess/auth/code/request", new { Email = email, SchoolApp.TurnstileToken })).EnsureSuccessStatusCode();

        Assert.True((await ReadAsync(await member.PutAsJsonAsync("/assess/account/code-login", new { Enabled = true, CurrentPassword = MemberPassword }))).GetProperty("codeLoginEnabled").GetBoolean());
        (await visitor.PostAsJsonAsync("/assess/auth/code/request", new { Email = email, SchoolApp.TurnstileToken })).EnsureSuccessStatusCode();
        var code = Outside.SixDigitCode(await Outside.MailAsync(email, "sign-in code"));
        var session = await ReadAsync(await visitor.PostAsJsonAsync("/assess/auth/code/verify", new { Email = email, Code = code }));
        Assert.Equal(email, session.GetProperty("email").GetString());
        Assert.Equal(email, (await ReadAsync(await visitor.GetAsync("/assess/auth/me"))).GetProperty("email").GetString());
        // The same code is refused on a fresh client, so each code works only once.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient().PostAsJsonAsync("/assess/auth/code/verify", new { Email = email, Code = code })).StatusCode);
        // Only one mail with "sign-in code" in its subject is found among the address's recent
        // mail.
        Assert.Single(await Outside.MailAsync(email, 2), m => m.GetProperty("subject").GetString()!.Contains("sign-in code"));
    }

    [Fact]
    public async Task Forgotten_password_is_reset_from_the_mailed_link()
    {
        var (_, email, _) = await app.NewMemberAsync(MemberPassword);
        var visitor = app.NewClient();
        (await visitor.PostAsJsonAsync("/assess/auth/forgot-password", new { Email = email, SchoolApp.TurnstileToken })).EnsureSuccessStatusCode();
        // The token is the run of word characters after reset-password?token= in the mailed text.
        var link = System.Text.RegularExpressions.Regex.Match(Outside.Text(await Outside.MailAsync(email, "Reset your")), @"reset-password\?token=(\w+)");
        var reset = await visitor.PostAsJsonAsync("/assess/auth/reset-password", new { Token = link.Groups[1].Value, NewPassword = "Reset!Pass789", ConfirmPassword = "Reset!Pass789", SchoolApp.TurnstileToken });
        Assert.Equal(HttpStatusCode.NoContent, reset.StatusCode);

        // The old password stops working and the new one signs in.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient().PostAsJsonAsync("/assess/auth/login", new { Email = email, Password = MemberPassword, SchoolApp.TurnstileToken })).StatusCode);
        var signedIn = await app.AssessSignInAsync(email, "Reset!Pass789");
        Assert.Equal(email, (await ReadAsync(await signedIn.GetAsync("/assess/auth/me"))).GetProperty("email").GetString());
    }

    /// <summary>
    /// The Nigeria owner changes email with a code mailed to the new address. The confirmation
    /// answers with the organisation's country, NG, and the old address gets a notice of the
    /// change.
    /// </summary>
    [Fact]
    public async Task Confirming_a_new_email_answers_the_organisations_country()
    {
        var (owner, email) = await app.NigeriaOrgAsync();
        var newEmail = $"lagos-{app.Tag}@assess.test";
        Assert.Equal(HttpStatusCode.NoContent, (await owner.PostAsJsonAsync("/assess/account/email/request", new { NewEmail = newEmail, CurrentPassword = AssessApp.OrgOwnerPassword })).StatusCode);
        // [^1] takes the latest mail to the new address, the one that carries the code.
        var code = Outside.SixDigitCode((await Outside.MailAsync(newEmail, 1))[^1]);

        var confirmed = await ReadAsync(await owner.PostAsJsonAsync("/assess/account/email/confirm", new { Code = code }));
        Assert.Equal(newEmail, confirmed.GetProperty("email").GetString());
        Assert.Equal("NG", confirmed.GetProperty("country").GetString());
        Assert.Equal("NG", (await ReadAsync(await owner.GetAsync("/assess/account"))).GetProperty("country").GetString());
        Assert.Contains(newEmail, Outside.Text(await Outside.MailAsync(email, "email was changed")));
    }

    /// <summary>
    /// The dashboard totals must match the sittings list: the number of sittings and the sum of
    /// their candidates. The published and response flags rely on sittings the fixture already
    /// holds.
    /// </summary>
    [Fact]
    public async Task Dashboard_counts_the_sittings_and_whats_new_remembers_what_was_seen()
    {
        var dashboard = await ReadAsync(await app.Owner.GetAsync("/assess/dashboard"));
        var sittings = (await ReadAsync(await app.Owner.GetAsync("/assess/sittings"))).GetProperty("sittings").EnumerateArray().ToList();
        Assert.Equal(sittings.Count, dashboard.GetProperty("sittings").GetInt32());
        Assert.Equal(sittings.Sum(s => s.GetProperty("candidates").GetInt32()), dashboard.GetProperty("candidates").GetInt32());
        Assert.True(dashboard.GetProperty("hasPublishedSitting").GetBoolean());
        Assert.True(dashboard.GetProperty("hasResponse").GetBoolean());

        var (member, _, _) = await app.NewMemberAsync(MemberPassword);
        Assert.False((await ReadAsync(await member.GetAsync("/assess/whats-new"))).GetProperty("hasSeenIntro").GetBoolean());
        // The keys are sent in mixed case. The intro key sets hasSeenIntro, and the feature comes
        // back as "ai-drafting", so keys are stored in lower case.
        Assert.Equal(HttpStatusCode.NoContent, (await member.PostAsJsonAsync("/assess/whats-new/seen", new { Keys = new[] { "intro", "AI-Drafting" } })).StatusCode);
        var seen = await ReadAsync(await member.GetAsync("/assess/whats-new"));
        Assert.True(seen.GetProperty("hasSeenIntro").GetBoolean());
        // Only ai-drafting is listed, because intro is reported through hasSeenIntro and not among
        // the features.
        Assert.Equal(["ai-drafting"], seen.GetProperty("features").EnumerateArray().Select(f => f.GetProperty("key").GetString()));
    }

    /// <summary>
    /// The demo is switched on through the platform, and the AI reply for this topic is left in
    /// advance, so the drafted question is known.
    /// </summary>
    [Fact]
    public async Task Public_demo_drafts_questions_from_a_topic()
    {
        (await app.Platform.PutAsJsonAsync("/platform/app-information", new { Key = "AssessDemoEnabled", Value = "true" })).EnsureSuccessStatusCode();
        var topic = "Volcanoes " + app.Tag;
        await Outside.LeaveAiReplyAsync("Topic: " + topic, JsonSerializer.Serialize(new
        {
            questions = new[] { new { type = "ShortAnswer", text = "What is molten rock called above ground?", marks = 1, acceptedAnswers = new[] { "Lava" } } },
        }));

        var demo = await ReadAsync(await app.NewClient().PostAsJsonAsync("/assess/demo", new { Topic = topic, Kind = "Quiz", SchoolApp.TurnstileToken }));
        // sample false shows the questions came from the AI reply left above.
        Assert.False(demo.GetProperty("sample").GetBoolean());
        var question = Assert.Single(demo.GetProperty("questions").EnumerateArray());
        Assert.Equal("What is molten rock called above ground?", question.GetProperty("text").GetString());
        Assert.Equal("Lava", question.GetProperty("acceptedAnswers")[0].GetString());
    }
}
