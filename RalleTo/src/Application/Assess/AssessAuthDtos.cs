namespace RalleTo.Application.Assess;

/// <summary>
/// What sign-in returns when the password checks out but the account spans several organisations — the
/// user picks one of <see cref="Organisations"/> and the sign-in is completed with SelectionToken.
/// </summary>
public record AssessOrganisationSelectionDto
{
    /// <summary>
    /// Defaults to true so a freshly built instance already signals that the client must choose an
    /// organisation before sign-in can finish.
    /// </summary>
    public bool RequiresSelection { get; init; } = true;
    /// <summary>
    /// Empty by default. Only a token set by the sign-in flow lets the later call finish, so an
    /// unset value here leaves the user with no way to complete sign-in.
    /// </summary>
    public string SelectionToken { get; init; } = string.Empty;
    /// <summary>
    /// Never null. An empty list is the default, so callers can enumerate without a null check.
    /// </summary>
    public IReadOnlyList<AssessOrganisationChoiceDto> Organisations { get; init; } = Array.Empty<AssessOrganisationChoiceDto>();
}

/// <summary>Exchanges the one-time code the app hands back on its redirect for the real (cookie) sign-in.</summary>
public class AssessHandoffExchangeRequest
{
    public string Code { get; init; } = string.Empty;
}

/// <summary>
/// What sign-in returns when the password checks out and the account has authenticator-app two-factor
/// enabled — no cookie yet. The client then calls verify-2fa with <see cref="ChallengeToken"/> plus the
/// six-digit code (or one of the recovery codes).
/// </summary>
public record AssessTwoFactorChallengeDto
{
    /// <summary>
    /// Defaults to true so the client sees a challenge rather than a finished sign-in when this
    /// type is returned. No cookie has been issued at this point.
    /// </summary>
    public bool RequiresTwoFactor { get; init; } = true;
    public string ChallengeToken { get; init; } = string.Empty;
}

public class AssessVerifyTwoFactorRequest
{
    /// <summary>
    /// Must echo the ChallengeToken from AssessTwoFactorChallengeDto, because it ties this code to
    /// the sign-in that already passed the password check.
    /// </summary>
    public string ChallengeToken { get; init; } = string.Empty;
    /// <summary>
    /// Carries either the six-digit authenticator code or a recovery code, so it cannot be assumed
    /// to be exactly six digits.
    /// </summary>
    public string Code { get; init; } = string.Empty;
}

/// <summary>Logged-in identity (who, role, organisation, country, country-aware rate card).</summary>
public record AssessSessionDto
{
    public Guid UserId { get; init; }
    public string UserName { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string Role { get; init; } = string.Empty;
    public string[] Permissions { get; init; } = Array.Empty<string>();
    public Guid OrganisationId { get; init; }
    public string OrganisationName { get; init; } = string.Empty;
    public string OrganisationSlug { get; init; } = string.Empty;
    public string PlanName { get; init; } = string.Empty;
    public string BillingSource { get; init; } = string.Empty;
    public bool SchoolLinked { get; init; }
    /// <summary>
    /// Country and Currency default to the GH/GHS pair. Whatever sets one should set the other, or
    /// prices end up shown in the wrong currency.
    /// </summary>
    public string Country { get; init; } = "GH";
    public string Currency { get; init; } = "GHS";
    /// <summary>
    /// These limits are in major units of Currency, so 1m means one whole GHS under the defaults,
    /// not one minor unit. Prices are expected to stay between MinPriceMajor and MaxPriceMajor,
    /// which is 1 to 5000 by default.
    /// </summary>
    public decimal MinPriceMajor { get; init; } = 1m;
    public decimal MaxPriceMajor { get; init; } = 5000m;
    /// <summary>
    /// Same major-unit scale as the price limits, so the default allows withdrawals of 20 GHS and
    /// above.
    /// </summary>
    public decimal MinWithdrawalMajor { get; init; } = 20m;

    /// <summary>False → a recognised country we don't serve: the client must freeze paid actions.</summary>
    public bool CanCharge { get; init; } = true;

    /// <summary>How many organisations this account belongs to — over 1 shows the switch control.</summary>
    public int OrganisationCount { get; init; } = 1;

    /// <summary>Yes while this sign-in is the very first one and the forced password change is still owed.</summary>
    public bool FirstSignIn { get; init; }

    /// <summary>
    /// This is a separate flag from FirstSignIn, so a password change can be demanded on a sign-in
    /// that is not the first one.
    /// </summary>
    public bool PasswordChangeRequired { get; init; }

    /// <summary>A paid member whose login (granted by an org admin) carries no phone yet — prompt them for it.</summary>
    public bool NeedsPhone { get; init; }

    /// <summary>Full workspace vs view-only grace for past-due orgs.</summary>
    public string Access { get; init; } = "Full";

    /// <summary>The org's <see cref="OrganisationSubscriptionStatus" /> (Trial, Active, PastDue, …).</summary>
    public string SubscriptionStatus { get; init; } = "Trial";

    /// <summary>
    /// Each of these dates is null when it does not apply. Read them together with
    /// SubscriptionStatus, for example TrialEndsAt under Trial and GraceEndsAt under past-due
    /// access.
    /// </summary>
    public DateTimeOffset? TrialEndsAt { get; init; }
    public DateTimeOffset? PeriodEndsAt { get; init; }
    public DateTimeOffset? GraceEndsAt { get; init; }

    /// <summary>Authenticator-app two-factor (TOTP) is switched on for this account.</summary>
    public bool TwoFactorEnabled { get; init; }

    /// <summary>This organisation requires two-factor — a member without it set up is pushed to /settings?setup=2fa before the workspace.</summary>
    public bool TwoFactorRequired { get; init; }
}

/// <summary>
/// The landing-page payload: the at-a-glance workspace numbers plus the things wanting attention now (live
/// sittings, the marking queue, the latest graded results) and a Mon–Sun submissions trend. Every block is
/// one of the org's own papers and sittings — there's no cross-tenant query here.
/// </summary>
public class AssessDashboardDto
{
    /// <summary>Live sittings with their candidate/progress counts — the "in the room right now" strip.</summary>
    public IReadOnlyList<AssessDashboardSittingDto> LiveSittings { get; init; } = Array.Empty<AssessDashboardSittingDto>();

    /// <summary>Scheduled but not yet started, soonest first — what's coming up next.</summary>
    public IReadOnlyList<AssessDashboardSittingDto> NextSittings { get; init; } = Array.Empty<AssessDashboardSittingDto>();

    /// <summary>Papers you can grade — submitted work plus the count still waiting for you.</summary>
    public IReadOnlyList<AssessDashboardMarkingDto> MarkingQueue { get; init; } = Array.Empty<AssessDashboardMarkingDto>();

    /// <summary>The most recent graded results — score %, outcome and pass/fail grade.</summary>
    public IReadOnlyList<AssessDashboardResultDto> RecentResults { get; init; } = Array.Empty<AssessDashboardResultDto>();

    /// <summary>Submissions per day, Monday through Sunday, for the bar chart.</summary>
    public IReadOnlyList<AssessDashboardDayDto> Activity { get; init; } = Array.Empty<AssessDashboardDayDto>();

    public int Papers { get; init; }
    public int Sittings { get; init; }
    public int UpcomingSittings { get; init; }
    public int Candidates { get; init; }
    public int InProgress { get; init; }
    public int SubmissionsThisMonth { get; init; }
    /// <summary>
    /// Null rather than 0 when there are no graded results yet, so a real score of 0% stays
    /// distinguishable from "no data".
    /// </summary>
    public double? AverageScorePercent { get; init; }
    public int SeatsUsed { get; init; }
    /// <summary>
    /// SeatsUsed can be compared against SeatsIncluded plus PackSeatsLeft. PackSeatsLeft is a
    /// remaining count, not a total.
    /// </summary>
    public int SeatsIncluded { get; init; }
    public int PackSeatsLeft { get; init; }

    /// <summary>The plan's paper allowance — <c>Free</c>, or a fixed count on the other plans. Null = unlimited.</summary>
    public int? MaxPapers { get; init; }

    /// <summary>The plan's sitting allowance — <c>Free</c>, or a fixed count. Null = unlimited.</summary>
    public int? MaxSittings { get; init; }

    /// <summary>Submitted answers still waiting for manual/AI grading across the org.</summary>
    public int NeedsMarking { get; init; }

    /// <summary>Whether the org has at least one paper yet — drives the first-run "create your first paper" nudge.</summary>
    public bool HasPaper { get; init; }

    /// <summary>Whether the org has scheduled at least one sitting — drives that checklist step.</summary>
    public bool HasSitting { get; init; }

    /// <summary>Whether any sitting has been published — drives that checklist step.</summary>
    public bool HasPublishedSitting { get; init; }

    /// <summary>Whether anyone has actually sat (responded to) one of the org's exams — the final checklist step.</summary>
    public bool HasResponse { get; init; }

    /// <summary>The org's currently-open events (Published, ending now or later), soonest end first — the
    /// "running now" strip on the landing page, carrying the same check-in counts as the rows below.</summary>
    public IReadOnlyList<AssessDashboardEventDto> LiveEvents { get; init; } = Array.Empty<AssessDashboardEventDto>();

    /// <summary>The org's upcoming Published events (sale may already be closed), soonest first — what's coming up next.</summary>
    public IReadOnlyList<AssessDashboardEventDto> NextEvents { get; init; } = Array.Empty<AssessDashboardEventDto>();

    /// <summary>Events the org has created, any status.</summary>
    public int Events { get; init; }

    /// <summary>Published events ending now or later.</summary>
    public int UpcomingEvents { get; init; }

    /// <summary>Event registrations created this calendar month.</summary>
    public int RegistrationsThisMonth { get; init; }

    /// <summary>The plan's event allowance — 0 on Free, a fixed count on Standard, null on Professional.</summary>
    public int? MaxEvents { get; init; }

    /// <summary>Whether the plan unlocks event publishing at all (Standard and above).</summary>
    public bool EventsEnabled { get; init; }

    /// <summary>Whether the org has created at least one event — drives the first-run "create your first event" nudge.</summary>
    public bool HasEvent { get; init; }

    /// <summary>
    /// An explicit parameterless constructor keeps the type constructible with object initialisers.
    /// That is how every init-only property here gets set.
    /// </summary>
    public AssessDashboardDto()
    {
    }
}

/// <summary>One event on the dashboard's event strips — the landing page's check-in feed (running now or coming up
/// next), carrying the same arrived/registered check-in counts as the list and overview.</summary>
public class AssessDashboardEventDto
{
    public Guid Id { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public DateTimeOffset StartsAt { get; init; }
    /// <summary>
    /// Null means the event has no set end time. Code that orders or filters by end time has to
    /// handle the missing value.
    /// </summary>
    public DateTimeOffset? EndsAt { get; init; }
    public bool IsOnline { get; init; }
    public string? VenueName { get; init; }
    public int Registered { get; init; }
    /// <summary>
    /// Null capacity means the event has no seat cap, so a "Registered of Capacity" display must
    /// not divide by it.
    /// </summary>
    public int? Capacity { get; init; }
    /// <summary>
    /// Arrived counts check-ins and is a subset of Registered, so it is expected to stay at or
    /// below Registered.
    /// </summary>
    public int Arrived { get; init; }
}

/// <summary>One published sitting on the dashboard's sittings strip.</summary>
public class AssessDashboardSittingDto
{
    public Guid Id { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public DateTimeOffset StartsAt { get; init; }
    /// <summary>
    /// Null means the sitting has no closing time.
    /// </summary>
    public DateTimeOffset? ClosesAt { get; init; }
    /// <summary>
    /// Candidates is the total, while InProgress and Submitted split it by progress, so their sum
    /// should not exceed Candidates.
    /// </summary>
    public int Candidates { get; init; }
    public int InProgress { get; init; }
    public int Submitted { get; init; }
}

/// <summary>One entry in the marking queue — enough to show, and to link into that sitting's results.</summary>
public class AssessDashboardMarkingDto
{
    public Guid SittingId { get; init; }
    public string Title { get; init; } = string.Empty;
    /// <summary>
    /// This counts submitted papers in this sitting that still await grading. Papers on
    /// AssessDashboardDto is a different number, the org's total paper count.
    /// </summary>
    public int Papers { get; init; }
}

/// <summary>One organisation the signed-in person belongs to, for the chooser and the switcher.</summary>
public class AssessOrganisationChoiceDto
{
    public Guid OrganisationId { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;
    public string Role { get; init; } = string.Empty;
    /// <summary>True for the organisation the person is signed in to now.</summary>
    public bool Current { get; init; }
}

public class AssessLoginRequest
{
    public string Email { get; init; } = string.Empty;
    public string Password { get; init; } = string.Empty;
    public bool RememberMe { get; init; }
    public string? TurnstileToken { get; init; }
}

/// <summary>Asks for a sign-in code by email.</summary>
public class AssessCodeRequest
{
    public string Email { get; init; } = string.Empty;
    public string? TurnstileToken { get; init; }
}

/// <summary>Signs in with the emailed code.</summary>
public class AssessCodeLoginRequest
{
    public string Email { get; init; } = string.Empty;
    public string Code { get; init; } = string.Empty;
    public bool RememberMe { get; init; }
}

/// <summary>Turns sign-in by emailed code on or off; the current password confirms it.</summary>
public class SetAssessCodeLoginRequest
{
    public bool Enabled { get; init; }
    public string CurrentPassword { get; init; } = string.Empty;
}

/// <summary>Finishes a sign-in that spans several organisations with the one chosen.</summary>
public class AssessSelectOrganisationRequest
{
    public string SelectionToken { get; init; } = string.Empty;
    public Guid OrganisationId { get; init; }
}

public class AssessSwitchOrganisationRequest
{
    public Guid OrganisationId { get; init; }
}

public class AssessChangePasswordRequest
{
    public string CurrentPassword { get; init; } = string.Empty;
    public string NewPassword { get; init; } = string.Empty;
}

public class AssessForgotPasswordRequest
{
    public string Email { get; init; } = string.Empty;
    public string? TurnstileToken { get; init; }
}

public class AssessResetPasswordRequest
{
    public string Token { get; init; } = string.Empty;
    public string NewPassword { get; init; } = string.Empty;
    public string ConfirmPassword { get; init; } = string.Empty;
    public string? TurnstileToken { get; init; }
}
