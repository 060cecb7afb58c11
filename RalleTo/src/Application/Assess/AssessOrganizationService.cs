/*
 * Handles the platform owner's side of Assess organisation rows: listing and reading them, moving
 * them between statuses such as Pending, AwaitingPayment, Approved, Suspended and Rejected, and
 * editing details, plan, AI credits and feature overrides. Approving an application and onboarding
 * one by hand both lead into StartAsync. StartAsync either issues an invoice through the billing
 * service, or starts a free trial after the provisioner prepares the first admin. Each change
 * loads a tracked row from the shared database context and is written with SaveChangesAsync. The
 * slug service reserves a web address before the new row is saved, and frees or retires it after a
 * row is rejected or deleted. Reads return DTOs built by ProjectionFor, which works out each
 * effective feature from the organisation's override and falls back to its plan.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Slugs;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

/// <summary>
/// Platform-owner management of Assess organisations: review, onboarding, plans, features and
/// the rest of their lifecycle.
/// </summary>
public class AssessOrganizationService : IAssessOrganizationService
{
    private readonly IApplicationDbContext _db;
    private readonly ISlugService _slugs;
    private readonly IEmailSender _email;
    /// <summary>
    /// Prepares the first admin before a trial approval is saved, and notifies them only
    /// afterwards, so StartAsync keeps these two calls on either side of its save.
    /// </summary>
    private readonly AssessFirstAdminProvisioner _provisioner;
    /// <summary>
    /// Issues the invoice in invoice mode. StartAsync passes activatesOnPayment as true and leaves
    /// the row in AwaitingPayment in the meantime.
    /// </summary>
    private readonly IAssessBillingService _billing;

    public AssessOrganizationService(IApplicationDbContext db, ISlugService slugs, IEmailSender email, AssessFirstAdminProvisioner provisioner, IAssessBillingService billing)
    {
        _db = db;
        _slugs = slugs;
        _email = email;
        _provisioner = provisioner;
        _billing = billing;
    }

    /// <summary>
    /// The status filter applies only when the text parses as an AssessOrganizationStatus, ignoring
    /// case. Null, empty or unrecognised text leaves every status in. Results are newest first and
    /// capped at 500 rows, so matching rows older than the cap are not returned.
    /// </summary>
    public async Task<IReadOnlyList<AssessOrganizationDto>> ListAsync(string? status, string? search = null, CancellationToken cancellationToken = default)
    {
        var query = _db.AssessOrganizations.AsNoTracking().AsQueryable();

        if (Enum.TryParse<AssessOrganizationStatus>(status, ignoreCase: true, out var parsed))
        {
            query = query.Where(o => o.Status == parsed);
        }

        // The search matches the name, the web address, or any organisation the audit log ties
        // to the term.
        var term = search?.Trim();
        List<Guid>? known = null;
        if (!string.IsNullOrEmpty(term))
        {
            var lowered = term.ToLowerInvariant();
            // The audit lookup runs as its own query first. Its ids then enter the organisation
            // query through known.Contains, which EF turns into an IN list.
            known = await AssessAuditService.FindOrganizationIdsAsync(_db, term, cancellationToken);
            // The name is lowered on both sides for a case-insensitive match. The slug is compared
            // as stored, so it matches lowercase slugs such as those OnboardAsync writes. For
            // example, a search for "North" becomes "north" and can match either field.
            query = query.Where(o => o.Name.ToLower().Contains(lowered)
                || o.Slug.Contains(lowered)
                || known.Contains(o.Id));
        }

        // Projection is read at this point, so the month start behind AiUsedThisMonth is fixed
        // when this call runs.
        return await query.OrderByDescending(o => o.CreatedAt)
            .Take(500)
            .Select(Projection)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns null when no row has the id. The methods below call it right after a successful save
    /// and use the null-forgiving operator on the result.
    /// </summary>
    public async Task<AssessOrganizationDto?> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        return await _db.AssessOrganizations.AsNoTracking()
            .Where(o => o.Id == id)
            .Select(Projection)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>Approves an application: provisions the tenant database and the first admin.</summary>
    public async Task<Result> ApproveAsync(Guid id, ReviewAssessOrganizationRequest request, string? reviewer, CancellationToken cancellationToken = default)
    {
        // The row is loaded with tracking because StartAsync changes its fields and saves through
        // the same context.
        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == id, cancellationToken);
        if (org is null)
        {
            return Result.Failure("Organisation not found.");
        }

        // A school-linked row activates when the school admin confirms the code, so the
        // platform owner has nothing to approve there.
        if (org.SchoolId is not null)
        {
            return Result.Failure("A school-linked organisation activates when its school admin confirms the code. It is not approved here.");
        }

        // This comes after the school-link check, so a school-linked row gets the school message
        // whatever its status.
        if (org.Status != AssessOrganizationStatus.Pending)
        {
            return Result.Failure($"Only a pending application can be approved. This one is {org.Status}.");
        }

        // Feature validation, plan lookup and provisioning all happen in StartAsync, and its
        // result goes back to the caller unchanged.
        return await StartAsync(org, request, reviewer, cancellationToken);
    }

    public async Task<Result<AssessOrganizationDto>> OnboardAsync(OnboardAssessOrganizationRequest request, string? reviewer, CancellationToken cancellationToken = default)
    {
        var name = request.OrganisationName.Trim();
        // Slug and email are lowered so the availability check, the reservation and later searches
        // all see one spelling. The name keeps the case it was typed in.
        var slug = request.Slug.Trim().ToLowerInvariant();
        var email = request.Email.Trim().ToLowerInvariant();

        // The web address is checked before the name, so a request with both problems reports the
        // address first.
        var error = await _slugs.CheckAvailableAsync(slug, 3, cancellationToken);
        if (error is not null)
        {
            return Result<AssessOrganizationDto>.Failure(error);
        }

        // A name already held by an organisation that was not rejected is refused.
        var lowerName = name.ToLower();
        // Rejected rows do not hold their name, so an applicant who was turned down can be
        // onboarded again under the same name. Both sides are lowered, so "North High" clashes
        // with "NORTH HIGH".
        var nameTaken = await _db.AssessOrganizations
            .AnyAsync(o => o.Name.ToLower() == lowerName && o.Status != AssessOrganizationStatus.Rejected, cancellationToken);
        if (nameTaken)
        {
            return Result<AssessOrganizationDto>.Failure("An organisation with this name already exists on Renvovex Assess.");
        }

        // The owner is supplying the admin, so the contact and the admin are the same person.
        var org = new AssessOrganization
        {
            Name = name,
            Slug = slug,
            Status = AssessOrganizationStatus.Pending,
            ContactName = request.ContactName.Trim(),
            ContactEmail = email,
            ContactPhone = request.Phone.Trim()
        };
        // org.Id is read here before anything is saved, so the reservation uses the id the new
        // entity already carries. The save below is where a clash with an address taken since the
        // availability check shows up, which is how the DbUpdateException handler treats it.
        _slugs.Reserve(slug, TenantSlugKind.AssessOrganization, org.Id);
        _db.AssessOrganizations.Add(org);
        try
        {
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException)
        {
            return Result<AssessOrganizationDto>.Failure("That web address was just taken. Choose another.");
        }

        // The row is first saved as Pending, so StartAsync works on a stored entity, just as it
        // does for an application approved from the review drawer.
        var started = await StartAsync(org, request, reviewer, cancellationToken);
        if (!started.Succeeded)
        {
            // Nothing was sent, so the row is undone and its web address freed again.
            _db.AssessOrganizations.Remove(org);
            // The row is removed and saved before the address is released, so the address is freed
            // only once no row is left claiming it.
            await _db.SaveChangesAsync(cancellationToken);
            await _slugs.ReleaseAsync(TenantSlugKind.AssessOrganization, org.Id, cancellationToken);

            return Result<AssessOrganizationDto>.Failure(started.Errors);
        }

        var created = await GetAsync(org.Id, cancellationToken);
        return Result<AssessOrganizationDto>.Success(created!);
    }

    /// <summary>
    /// The part of approval shared by the review drawer and onboarding by hand: either an invoice
    /// for a paid or custom plan, or a free trial with the first admin prepared and notified.
    /// The features go through <see cref="AssessEntitlements.Validate"/> first, so no switch
    /// outside what the platform ships can be set.
    /// </summary>
    private async Task<Result> StartAsync(AssessOrganization org, ReviewAssessOrganizationRequest request, string? reviewer, CancellationToken cancellationToken)
    {
        // Captured once, so the trial end is measured from the start of this call.
        var now = DateTimeOffset.UtcNow;

        // Validation runs before either branch, so an invalid feature set fails with nothing
        // changed in either mode.
        var featureError = AssessEntitlements.Validate(request.Features);
        if (featureError is not null)
        {
            return Result.Failure(featureError);
        }

        // Invoice: nothing is set up until the invoice is paid.
        if (request.Mode == "Invoice")
        {
            // Mode is compared exactly, so only "Invoice" takes this path; any other value,
            // including null or "invoice", goes on to the trial. A blank plan code skips the
            // query. An unknown code, an inactive plan or a trial plan all end in the same
            // refusal.
            var planCode = request.PlanCode?.Trim().ToLowerInvariant();
            var plan = string.IsNullOrEmpty(planCode) ? null
                : await _db.AssessPlans.AsNoTracking().FirstOrDefaultAsync(p => p.Code == planCode && p.IsActive, cancellationToken);

            if (plan is null || plan.Kind == AssessPlanKind.Trial)
            {
                return Result.Failure("Choose a paid or custom plan to invoice.");
            }

            // A missing cycle becomes the text name of Monthly, and the billing service receives
            // it as text.
            var cycle = request.Cycle ?? AssessBillingCycle.Monthly.ToString();

            // Only a custom plan has to come with an amount. For a paid plan, CustomAmountMajor
            // may be null and is passed on as it is.
            if (plan.Kind == AssessPlanKind.Custom && request.CustomAmountMajor is null)
            {
                return Result.Failure("A custom plan has no price. Enter the amount to invoice.");
            }

            // The row is saved as AwaitingPayment, with its preferred plan code and features,
            // before the invoice is issued. The billing service therefore sees the organisation in
            // its saved state.
            org.Status = AssessOrganizationStatus.AwaitingPayment;
            org.PreferredPlanCode = plan.Code;
            AssessEntitlements.Apply(org, request.Features);
            Stamp(org, request.Note, reviewer);
            await _db.SaveChangesAsync(cancellationToken);

            var invoice = await _billing.IssueInvoiceAsync(org, plan, cycle, request.CustomAmountMajor, activatesOnPayment: true, cancellationToken: cancellationToken);
            if (!invoice.Succeeded)
            {
                // Back to pending rather than AwaitingPayment without an invoice.
                org.Status = AssessOrganizationStatus.Pending;
                // Only the status is set back and saved here; the caller gets the billing errors.
                await _db.SaveChangesAsync(cancellationToken);

                return Result.Failure(invoice.Errors);
            }

            return Result.Success();
        }

        // Any mode other than "Invoice" arrives here and needs an active starting plan to attach
        // the trial to.
        var trial = await AssessStartingPlan.FindAsync(_db, cancellationToken);
        if (trial is null)
        {
            return Result.Failure("There is no active Starter plan (code \"starter\") or free trial plan. Create one under Assess Pricing first.");
        }

        // Preparation runs before any field is changed, so a failure here returns with the row
        // exactly as it was loaded.
        var prepared = await _provisioner.PrepareAsync(org, cancellationToken);
        if (!prepared.Succeeded)
        {
            return Result.Failure(prepared.Errors);
        }

        AssessEntitlements.Apply(org, request.Features);
        org.Status = AssessOrganizationStatus.Approved;
        org.AssessPlanId = trial.Id;
        org.SubscriptionStatus = AssessSubscriptionStatus.Trial;
        // Fourteen days from the captured now. For example, an approval at 09:00 UTC gives a trial
        // that ends at 09:00 UTC fourteen days later.
        org.TrialEndsAt = now.AddDays(14);
        Stamp(org, request.Note, reviewer);
        // This save commits the approval. NotifyAsync below receives the admin data that
        // PrepareAsync returned earlier.
        await _db.SaveChangesAsync(cancellationToken);

        // Last, so the email is never sent for an approval that then fails, and so a slow mail
        // cannot hold the transaction open.
        await _provisioner.NotifyAsync(prepared.Data!, cancellationToken);

        return Result.Success();
    }

    public async Task<Result> RejectAsync(Guid id, string? note, string? reviewer, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == id, cancellationToken);
        // A missing row and a row in any status other than Pending get the same message.
        if (org is null || org.Status != AssessOrganizationStatus.Pending)
        {
            return Result.Failure("Only a pending application can be rejected.");
        }

        org.Status = AssessOrganizationStatus.Rejected;
        Stamp(org, note, reviewer);

        // Saved before the slug release, so if the save fails the address stays reserved for the
        // application.
        await _db.SaveChangesAsync(cancellationToken);

        // A school-linked row has no web address of its own, so only a standalone application
        // has one to free.
        if (org.SchoolId is null)
        {
            await _slugs.ReleaseAsync(TenantSlugKind.AssessOrganization, org.Id, cancellationToken);
        }

        return Result.Success();
    }

    /// <summary>Deletes an organisation together with its sign-ins, hand-off codes and unpaid invoices.</summary>
    public async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == id, cancellationToken);
        if (org is null)
        {
            return Result.Failure("Organisation not found.");
        }

        // Whether the organisation was ever live decides what happens to its web address below.
        var activated = org.Status is AssessOrganizationStatus.Approved or AssessOrganizationStatus.Suspended;

        // Sign out everyone in the organisation.
        var userIds = await _db.AssessOrgUsers.Where(u => u.OrganizationId == id).Select(u => u.Id).ToListAsync(cancellationToken);
        // Sessions are matched by this sign-in scheme and the member ids collected above. If the
        // organisation has no members, none are removed.
        _db.AuthSessions.RemoveRange(await _db.AuthSessions.Where(s => s.Scheme == "renvovex.assess" && userIds.Contains(s.UserId)).ToListAsync(cancellationToken));

        // The accounts behind the members, so any left without an organisation can go afterwards.
        var accountIds = await _db.AssessOrgUsers
            .Where(u => u.OrganizationId == id && u.AccountId != null)
            .Select(u => u.AccountId!.Value).Distinct().ToListAsync(cancellationToken);

        // Hand-off codes issued to the members would otherwise outlive the organisation.
        _db.AssessHandoffCodes.RemoveRange(await _db.AssessHandoffCodes.Where(c => userIds.Contains(c.AssessOrgUserId)).ToListAsync(cancellationToken));

        // Only unpaid invoices go; paid ones stay on record.
        _db.Invoices.RemoveRange(await _db.Invoices.Where(i => i.AssessOrganizationId == id && i.PaidAt == null).ToListAsync(cancellationToken));

        // All removals are staged first and written by one SaveChangesAsync. So either everything
        // here is deleted together or, when DbUpdateException is thrown, nothing is.
        _db.AssessOrganizations.Remove(org);

        try
        {
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException)
        {
            // Something still references the organisation. Answer the way every refusal here does,
            // rather than leaking the exception text to the page that called us.
            return Result.Failure("This organisation could not be deleted because something still depends on it.");
        }

        // Runs after the save, using the account ids collected before it. It works from that list
        // rather than querying the deleted organisation again.
        await AssessAccounts.RemoveOrphansAsync(_db, accountIds, cancellationToken);

        // A school-linked row has no web address of its own. One that was ever live keeps its
        // address retired for the grace window; one that never was frees it at once.
        if (org.SchoolId is null)
        {
            if (activated)
            {
                await _slugs.RetireAsync(TenantSlugKind.AssessOrganization, org.Id, cancellationToken);
            }
            else
            {
                await _slugs.ReleaseAsync(TenantSlugKind.AssessOrganization, org.Id, cancellationToken);
            }
        }

        return Result.Success();
    }

    /// <summary>
    /// Edits what the organisation is called, where it is and who runs its account.
    /// </summary>
    public async Task<Result<AssessOrganizationDto>> UpdateDetailsAsync(Guid id, UpdateAssessOrganizationRequest request, string? reviewer = null, CancellationToken cancellationToken = default)
    {
        // Loaded with tracking so the assignments below are written by the single save at the end.
        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == id, cancellationToken);
        if (org is null)
        {
            return Result<AssessOrganizationDto>.Failure("Organisation not found.");
        }

        var name = request.Name.Trim();
        var lowerName = name.ToLower();
        // The row itself is excluded, so saving without changing the name is allowed. Rejected
        // rows are ignored here, as in OnboardAsync.
        var clash = await _db.AssessOrganizations.AnyAsync(o =>
            o.Id != id
            && o.Name.ToLower() == lowerName
            && o.Status != AssessOrganizationStatus.Rejected, cancellationToken);
        if (clash)
        {
            return Result<AssessOrganizationDto>.Failure("Another organisation already uses this name.");
        }

        // Normalised before the phone check, which reads the number against the country.
        // An edit that does not name one leaves what they have.
        var country = string.IsNullOrWhiteSpace(request.Country)
            ? org.Country
            : AssessPhone.NormaliseCountry(request.Country);

        // A phone that cannot be read is refused; a blank one only where a phone is required.
        var (phone, error) = AssessPhone.Normalise(country, request.Phone);
        // A phone that Normalise reports as an error is refused when AssessPhone.IsGhana holds for
        // the country, or when a phone was actually entered. Example: a blank phone for a country
        // where IsGhana is false gets an error from Normalise, but the condition is false. The
        // edit then goes on and stores whatever phone Normalise returned.
        if (error is not null && (AssessPhone.IsGhana(country) || !string.IsNullOrWhiteSpace(request.Phone)))
        {
            return Result<AssessOrganizationDto>.Failure(error);
        }

        // This compares the normalised country, so a request whose text normalises to the current
        // country counts as unchanged.
        var countryChanged = country != org.Country;

        // A move that changes the currency is refused once money has been taken in the old one.
        var currencyChanged = countryChanged && AssessCurrency.CanCharge(org.Country)
            && (!AssessCurrency.CanCharge(country) || AssessCurrency.CodeFor(country) != AssessCurrency.CodeFor(org.Country));
        // currencyChanged is true only when the old country could charge, and the new one either
        // cannot charge or uses a different currency code. Example: moving between two countries
        // that charge in the same code is false and skips the check. A move away from a country
        // that could not charge is never checked.
        if (currencyChanged)
        {
            // Any wallet entry is enough, and it short-circuits the payments query. Payments that
            // failed or expired do not count as money taken.
            var hasLedger = await _db.AssessWalletEntries.AnyAsync(e => e.OrganizationId == id, cancellationToken);
            var hasPayments = hasLedger || await _db.AssessPayments.AnyAsync(
                p => p.OrganizationId == id && p.Status != AssessPaymentStatus.Failed && p.Status != AssessPaymentStatus.Expired, cancellationToken);

            if (hasLedger || hasPayments)
            {
                return Result<AssessOrganizationDto>.Failure($"This organisation has taken payments in {AssessCurrency.CodeFor(org.Country)}, so it cannot move to a country that {(AssessCurrency.CanCharge(country) ? "charges in " + AssessCurrency.CodeFor(country) : "cannot take payments")}. Pay out and settle everything first, or open a new organisation.");
            }
        }

        // Re-verification: a different phone, or a different dial plan reading the same digits,
        // must be checked again.
        if (countryChanged || phone != org.ContactPhone)
        {
            // The old verification time is cleared whenever the country or the normalised phone
            // differs from what is stored.
            org.ContactPhoneVerifiedAt = null;
        }

        if (countryChanged)
        {
            // Recorded before the assignments below, while org.Country still holds the old value
            // used for From.
            AssessAudit.Record(_db, "org.country_changed", $"Country changed from {org.Country} to {country}.", org.Id,
                reviewer, null, "Info", country, null, new { From = org.Country, To = country });
        }

        org.Name = name;
        org.ContactName = request.ContactName.Trim();
        // Lowered in the same way as in OnboardAsync, so searches and comparisons see one
        // spelling.
        org.ContactEmail = request.Email.Trim().ToLowerInvariant();
        org.ContactPhone = phone;
        org.Country = country;
        org.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);

        return Result<AssessOrganizationDto>.Success((await GetAsync(id, cancellationToken))!);
    }

    /// <summary>Changes what this organisation is on, and for how long.</summary>
    public async Task<Result<AssessOrganizationDto>> UpdatePlanAsync(Guid id, UpdateAssessOrganizationPlanRequest request, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == id, cancellationToken);
        if (org is null)
        {
            return Result<AssessOrganizationDto>.Failure("Organisation not found.");
        }

        // Rows in any other status, such as Pending, AwaitingPayment or Rejected, are refused.
        if (org.Status is not (AssessOrganizationStatus.Approved or AssessOrganizationStatus.Suspended))
        {
            return Result<AssessOrganizationDto>.Failure("Only an approved or suspended organisation has a plan to manage.");
        }

        if (org.BillingSource == AssessBillingSource.SchoolEnterprisePlan)
        {
            return Result<AssessOrganizationDto>.Failure("This organisation is billed through its school's plan, so change the school's plan instead.");
        }

        var code = request.PlanCode.Trim().ToLowerInvariant();
        // The lookup does not filter on IsActive, so the check below can let an organisation keep
        // a plan that has since been retired.
        var plan = await _db.AssessPlans.AsNoTracking().FirstOrDefaultAsync(p => p.Code == code, cancellationToken);

        // An inactive plan is accepted only when it is already this organisation's plan. For
        // example, re-saving a retired plan with a new end date works, but switching onto a
        // different retired plan is refused.
        if (plan is null || (!plan.IsActive && plan.Id != org.AssessPlanId))
        {
            return Result<AssessOrganizationDto>.Failure("Choose an active plan.");
        }

        org.AssessPlanId = plan.Id;
        // A plan set by hand replaces whatever was preferred before activation.
        org.PreferredPlanCode = null;
        org.AutoRenew = request.AutoRenew;
        // BillingNoticeSent is reset to null on every plan change, whichever branch runs below.
        org.BillingNoticeSent = null;
        org.UpdatedAt = DateTimeOffset.UtcNow;

        if (request.SubscriptionStatus == "Trial")
        {
            // A trial takes no price override: the field belongs to the paid cycle.
            org.SubscriptionStatus = AssessSubscriptionStatus.Trial;
            // EndsAt goes to TrialEndsAt in this branch and to PeriodEndsAt in the other; the date
            // the branch does not set keeps its old value.
            org.TrialEndsAt = request.EndsAt;
            org.PriceOverrideMajor = null;
        }
        else
        {
            org.SubscriptionStatus = AssessSubscriptionStatus.Active;
            org.PeriodEndsAt = request.EndsAt;
            // Parsed case-sensitively, so null, unknown or differently cased text falls back to
            // Monthly.
            org.BillingCycle = Enum.TryParse<AssessBillingCycle>(request.Cycle, out var cycle) ? cycle : AssessBillingCycle.Monthly;
            org.PriceOverrideMajor = request.PriceOverrideMajor;
        }

        await _db.SaveChangesAsync(cancellationToken);

        return Result<AssessOrganizationDto>.Success((await GetAsync(id, cancellationToken))!);
    }

    public async Task<Result> SuspendAsync(Guid id, string? note, string? reviewer, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == id, cancellationToken);
        if (org is null || org.Status != AssessOrganizationStatus.Approved)
        {
            return Result.Failure("Only an approved organisation can be suspended.");
        }

        // The status is saved before the sessions are cleared, so the organisation stays suspended
        // even if clearing the sessions fails.
        org.Status = AssessOrganizationStatus.Suspended;
        Stamp(org, note, reviewer);
        await _db.SaveChangesAsync(cancellationToken);

        // Sign out everyone in the organisation.
        var userIds = await _db.AssessOrgUsers.Where(u => u.OrganizationId == id).Select(u => u.Id).ToListAsync(cancellationToken);
        // Same session clean-up as in DeleteAsync, written by a second save of its own.
        _db.AuthSessions.RemoveRange(await _db.AuthSessions.Where(s => s.Scheme == "renvovex.assess" && userIds.Contains(s.UserId)).ToListAsync(cancellationToken));
        await _db.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }

    public async Task<Result<AssessOrganizationDto>> UpdateAiAsync(Guid id, UpdateAssessOrganizationAiRequest request, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == id, cancellationToken);
        if (org is null) return Result<AssessOrganizationDto>.Failure("Organisation not found.");

        // A null value passes both range checks. A null MonthlyCredits clears the override, and a
        // null GrantCredits grants nothing.
        if (request.MonthlyCredits is < 0 or > 1_000_000)
            return Result<AssessOrganizationDto>.Failure("Monthly credits must be between 0 and 1,000,000.");
        if (request.GrantCredits is < 0 or > 1_000_000)
            return Result<AssessOrganizationDto>.Failure("A grant must be between 0 and 1,000,000 credits.");

        // Both overrides are replaced by what was sent rather than merged. For the balance, a
        // grant of 50 on a balance of 200 gives 250, and a grant of 0 leaves it at 200.
        org.AiEnabledOverride = request.Enabled;
        org.AiMonthlyCreditsOverride = request.MonthlyCredits;

        // A one-off grant tops up the credit balance.
        if (request.GrantCredits is > 0)
            org.AiCreditBalance += request.GrantCredits.Value;

        org.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessOrganizationDto>.Success((await GetAsync(id, cancellationToken))!);
    }

    public async Task<Result<AssessOrganizationDto>> UpdateFeaturesAsync(Guid id, AssessFeatureOverridesDto request, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == id, cancellationToken);
        if (org is null)
        {
            return Result<AssessOrganizationDto>.Failure("Organisation not found.");
        }

        // The same validation StartAsync uses, so this path can set only the switches that
        // approval could set.
        var error = AssessEntitlements.Validate(request);
        if (error is not null)
        {
            return Result<AssessOrganizationDto>.Failure(error);
        }

        // Applied to the tracked row and written by the save below, together with UpdatedAt.
        AssessEntitlements.Apply(org, request);
        org.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessOrganizationDto>.Success((await GetAsync(id, cancellationToken))!);
    }

    /// <summary>
    /// Reinstates a suspended organisation.
    /// </summary>
    public async Task<Result> ReactivateAsync(Guid id, string? note, string? reviewer, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == id, cancellationToken);
        if (org is null || org.Status != AssessOrganizationStatus.Suspended)
        {
            return Result.Failure("Only a suspended organisation can be reactivated.");
        }

        // Only the status and the review stamp change; plan and subscription fields stay as they
        // were.
        org.Status = AssessOrganizationStatus.Approved;
        Stamp(org, note, reviewer);
        await _db.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }

    /// <summary>
    /// Overwrites the previous note, time and reviewer, so only the latest review action is kept. A
    /// blank or whitespace note is stored as null.
    /// </summary>
    private static void Stamp(AssessOrganization org, string? note, string? reviewer)
    {
        org.ReviewNote = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
        org.ReviewedAt = DateTimeOffset.UtcNow;
        org.ReviewedBy = reviewer;
        org.UpdatedAt = DateTimeOffset.UtcNow;
    }

    /// <summary>
    /// Built per call, so the AI usage count always starts at the current month.
    /// </summary>
    private Expression<Func<AssessOrganization, AssessOrganizationDto>> Projection => ProjectionFor(MonthStart());

    /// <summary>
    /// Midnight UTC on the first day of the current UTC month. For example, any moment on the tenth
    /// day gives the first day at 00:00 with a zero offset.
    /// </summary>
    private static DateTimeOffset MonthStart()
    {
        var now = DateTimeOffset.UtcNow;
        return new DateTimeOffset(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero);
    }

    /// <summary>
    /// An expression tree, so EF translates it into SQL; the invoice and AI-usage lookups become
    /// per-row subqueries, with monthStart captured as a parameter. Invoice fields come from the
    /// newest unpaid invoice that is not for an AI pack, SMS credits or a seat pack. Each effective
    /// value uses the override when set and otherwise the plan's value. With no plan, most switches
    /// default on, but Ai, ConfirmationEmails, FileUploads and Payments default off, and limits
    /// default to 0. Payments also needs a non-trial plan and an Active subscription.
    /// AiUsedThisMonth counts unrefunded plan-sourced usage rows.
    /// </summary>
    private Expression<Func<AssessOrganization, AssessOrganizationDto>> ProjectionFor(DateTimeOffset monthStart) => o => new AssessOrganizationDto
    {
        Id = o.Id,
        Name = o.Name,
        Slug = o.Slug,
        Status = o.Status.ToString(),
        SchoolLinked = o.SchoolId != null,
        SchoolName = o.School != null ? o.School.Name : null,
        BillingSource = o.BillingSource.ToString(),
        PlanName = o.AssessPlan != null ? o.AssessPlan.Name : null,
        PlanCode = o.AssessPlan != null ? o.AssessPlan.Code : null,
        BillingCycle = o.BillingCycle != null ? o.BillingCycle.ToString() : null,
        AutoRenew = o.AutoRenew,
        PriceOverrideMajor = o.PriceOverrideMajor,
        PreferredPlanCode = o.PreferredPlanCode,
        ContactName = o.ContactName,
        ContactEmail = o.ContactEmail,
        ContactPhone = o.ContactPhone,
        Country = o.Country,
        ContactPhoneVerifiedAt = o.ContactPhoneVerifiedAt,
        Usage = o.Usage,
        Details = o.Details,
        ReviewNote = o.ReviewNote,
        ReviewedBy = o.ReviewedBy,
        ReviewedAt = o.ReviewedAt,
        CreatedAt = o.CreatedAt,
        UserCount = o.Users.Count,
        SubscriptionStatus = o.SubscriptionStatus.ToString(),
        TrialEndsAt = o.TrialEndsAt,
        PeriodEndsAt = o.PeriodEndsAt,
        InvoiceUrl = _db.Invoices
            .Where(i => i.AssessOrganizationId == o.Id
                && i.PaidAt == null
                && i.AssessAiPackId == null && i.AssessSmsCredits == null && i.AssessSeatPackId == null)
            .OrderByDescending(i => i.CreatedAt)
            .Select(i => i.PaymentUrl)
            .FirstOrDefault(),
        InvoiceDueAt = _db.Invoices
            .Where(i => i.AssessOrganizationId == o.Id
                && i.PaidAt == null
                && i.AssessAiPackId == null && i.AssessSmsCredits == null && i.AssessSeatPackId == null)
            .OrderByDescending(i => i.CreatedAt)
            .Select(i => i.DueAt)
            .FirstOrDefault(),
        AiEnabledOverride = o.AiEnabledOverride,
        AiEnabled = o.AiEnabledOverride ?? (o.AssessPlan != null && o.AssessPlan.AiEnabled),
        Overrides = new AssessFeatureOverridesDto
        {
            Logo = o.LogoEnabledOverride,
            CustomColour = o.CustomColourEnabledOverride,
            PrintedSlips = o.PrintedSlipsEnabledOverride,
            ExcelExport = o.ExcelExportEnabledOverride,
            PaperScoreGrid = o.PaperScoreGridEnabledOverride,
            Ai = o.AiEnabledOverride,
            ConfirmationEmails = o.ConfirmationEmailsEnabledOverride,
            FileUploads = o.FileUploadsEnabledOverride,
            StrictExam = o.StrictExamEnabledOverride,
            ResumeLater = o.ResumeLaterEnabledOverride,
            Certificates = o.CertificatesEnabledOverride,
            QuestionPools = o.QuestionPoolsEnabledOverride,
            Payments = o.PaymentsEnabledOverride,
            Events = o.EventsEnabledOverride,
            Bookings = o.BookingsEnabledOverride,
            MaxCandidatesPerSitting = o.MaxCandidatesPerSittingOverride,
            MaxStaffUsers = o.MaxStaffUsersOverride,
            MaxPapers = o.MaxPapersOverride,
            MaxSittings = o.MaxSittingsOverride,
            MaxEvents = o.MaxEventsOverride,
            MaxRegistrationsPerEvent = o.MaxRegistrationsPerEventOverride,
            MaxBookingOffers = o.MaxBookingOffersOverride,
            MaxBookingsPerMonth = o.MaxBookingsPerMonthOverride,
            Invoices = o.InvoicesEnabledOverride,
            MaxInvoicesPerMonth = o.MaxInvoicesPerMonthOverride,
            IncludedSeatsPerMonth = o.IncludedSeatsPerMonthOverride
        },
        Effective = new AssessFeatureOverridesDto
        {
            Logo = o.LogoEnabledOverride ?? (o.AssessPlan == null || o.AssessPlan.LogoEnabled),
            CustomColour = o.CustomColourEnabledOverride ?? (o.AssessPlan == null || o.AssessPlan.CustomColourEnabled),
            PrintedSlips = o.PrintedSlipsEnabledOverride ?? (o.AssessPlan == null || o.AssessPlan.PrintedSlipsEnabled),
            ExcelExport = o.ExcelExportEnabledOverride ?? (o.AssessPlan == null || o.AssessPlan.ExcelExportEnabled),
            PaperScoreGrid = o.PaperScoreGridEnabledOverride ?? (o.AssessPlan == null || o.AssessPlan.PaperScoreGridEnabled),
            Ai = o.AiEnabledOverride ?? (o.AssessPlan != null && o.AssessPlan.AiEnabled),
            ConfirmationEmails = o.ConfirmationEmailsEnabledOverride ?? (o.AssessPlan != null && o.AssessPlan.ConfirmationEmailsEnabled),
            FileUploads = o.FileUploadsEnabledOverride ?? (o.AssessPlan != null && o.AssessPlan.FileUploadsEnabled),
            StrictExam = o.StrictExamEnabledOverride ?? (o.AssessPlan == null || o.AssessPlan.StrictExamEnabled),
            ResumeLater = o.ResumeLaterEnabledOverride ?? (o.AssessPlan == null || o.AssessPlan.ResumeLaterEnabled),
            Certificates = o.CertificatesEnabledOverride ?? (o.AssessPlan == null || o.AssessPlan.CertificatesEnabled),
            QuestionPools = o.QuestionPoolsEnabledOverride ?? (o.AssessPlan == null || o.AssessPlan.QuestionPoolsEnabled),
            Payments = o.PaymentsEnabledOverride ?? (o.AssessPlan != null && o.AssessPlan.PaymentsEnabled && o.AssessPlan.Kind != AssessPlanKind.Trial && o.SubscriptionStatus == AssessSubscriptionStatus.Active),
            Events = o.EventsEnabledOverride ?? (o.AssessPlan == null || o.AssessPlan.EventsEnabled),
            Bookings = o.BookingsEnabledOverride ?? (o.AssessPlan == null || o.AssessPlan.BookingsEnabled),
            MaxCandidatesPerSitting = o.MaxCandidatesPerSittingOverride ?? (o.AssessPlan != null ? o.AssessPlan.MaxCandidatesPerSitting ?? 0 : 0),
            MaxStaffUsers = o.MaxStaffUsersOverride ?? (o.AssessPlan != null ? o.AssessPlan.MaxStaffUsers ?? 0 : 0),
            MaxPapers = o.MaxPapersOverride ?? (o.AssessPlan != null ? o.AssessPlan.MaxPapers ?? 0 : 0),
            MaxSittings = o.MaxSittingsOverride ?? (o.AssessPlan != null ? o.AssessPlan.MaxSittings ?? 0 : 0),
            MaxEvents = o.MaxEventsOverride ?? (o.AssessPlan != null ? o.AssessPlan.MaxEvents ?? 0 : 0),
            MaxRegistrationsPerEvent = o.MaxRegistrationsPerEventOverride ?? (o.AssessPlan != null ? o.AssessPlan.MaxRegistrationsPerEvent ?? 0 : 0),
            MaxBookingOffers = o.MaxBookingOffersOverride ?? (o.AssessPlan != null ? o.AssessPlan.MaxBookingOffers ?? 0 : 0),
            MaxBookingsPerMonth = o.MaxBookingsPerMonthOverride ?? (o.AssessPlan != null ? o.AssessPlan.MaxBookingsPerMonth ?? 0 : 0),
            Invoices = o.InvoicesEnabledOverride ?? (o.AssessPlan == null || o.AssessPlan.InvoicesEnabled),
            MaxInvoicesPerMonth = o.MaxInvoicesPerMonthOverride ?? (o.AssessPlan != null ? o.AssessPlan.MaxInvoicesPerMonth ?? 0 : 0),
            IncludedSeatsPerMonth = o.IncludedSeatsPerMonthOverride ?? (o.AssessPlan != null ? o.AssessPlan.IncludedSeatsPerMonth : 0)
        },
        AiMonthlyCreditsOverride = o.AiMonthlyCreditsOverride,
        AiMonthlyCredits = o.AiMonthlyCreditsOverride ?? (o.AssessPlan != null ? o.AssessPlan.AiMonthlyCredits ?? 0 : 0),
        AiUsedThisMonth = _db.AssessAiUsages.Count(u =>
            u.OrganizationId == o.Id
            && u.Source == AssessAiCreditSource.Plan
            && u.RefundedAt == null
            && u.CreatedAt >= monthStart),
        AiCreditBalance = o.AiCreditBalance
    };
}
