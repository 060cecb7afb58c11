/*
 * Starts a school's subscription renewal payment through a payment gateway, lets a school switch
 * its own plan, and reports how many students it has against its plan's cap. A renewal resolves
 * its amount, saves a SubscriptionPayment row under a fresh reference, and only then asks the
 * gateway for a checkout URL whose callback carries that reference back to the admin desk. A plan
 * switch passes a chain of guards, then saves the new plan, bumps the school's auth epochs and
 * sends a platform notification, in that order. The usage report reads without tracking and
 * changes nothing.
 */
using System.Linq.Expressions;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Application.Identity;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Application.Students;
using RalleTo.Domain.Constants;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using EvvoRix.Payments;

namespace RalleTo.Application.Subscriptions;

public class SubscriptionPaymentService : ISubscriptionPaymentService
{
    /// <summary>
    /// Compared case-insensitively, both against the school's current plan and against the
    /// requested one, so Enterprise can be neither left nor chosen here.
    /// </summary>
    private const string EnterprisePlanCode = "Enterprise";

    private readonly IApplicationDbContext _db;
    private readonly IPlatformPaymentGatewayResolver _paymentResolver;
    private readonly IConfiguration _config;
    private readonly IAppInformationService _appInfo;
    private readonly IAuthEpochService _epochs;
    private readonly IPlatformNotifier _notifier;

    public SubscriptionPaymentService(IApplicationDbContext db,
        IPlatformPaymentGatewayResolver paymentResolver, IConfiguration config,
        IAppInformationService appInfo, IAuthEpochService epochs,
        IPlatformNotifier notifier)
    {
        _db = db;
        _paymentResolver = paymentResolver;
        _config = config;
        _appInfo = appInfo;
        _epochs = epochs;
        _notifier = notifier;
    }

    public async Task<Result<InitiateSubscriptionPaymentDto>> InitiatePaymentAsync(
        Guid schoolId, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school == null)
            return Result<InitiateSubscriptionPaymentDto>.Failure("School not found.");

        // Manually managed schools are turned away before any pricing or payment work starts.
        if (school.ManageSubscriptionManually)
            return Result<InitiateSubscriptionPaymentDto>.Failure(
                "This school's subscription is managed manually by Renvovex. Contact us to renew.");

        // Renewal amount = the per-school negotiated override if set, else the school's
        // current plan price.
        decimal? amountMajor = school.SubscriptionPriceOverrideMajor;
        // The plan is consulted only when there is no override, so an override wins even if the
        // plan price differs. If the plan row is missing, the amount stays null and the check
        // below fails.
        if (amountMajor is null && school.PlanId is not null)
        {
            var plan = await _db.Plans.AsNoTracking().FirstOrDefaultAsync(p => p.Id == school.PlanId.Value, cancellationToken);
            if (plan != null)
            {
                // A plan priced at zero is handled like a manually managed school rather than as a
                // free renewal.
                if (plan.AmountMajor == 0)
                    return Result<InitiateSubscriptionPaymentDto>.Failure(
                        "This school's subscription is managed manually by Renvovex. Contact us to renew.");
                amountMajor = plan.AmountMajor;
            }
        }
        if (amountMajor is null)
            return Result<InitiateSubscriptionPaymentDto>.Failure(
                "Pricing for this plan isn't set up yet. Contact Renvovex to renew.");

        var amountMinor = Money.ToMinor(amountMajor);
        // Amounts that convert to null or to zero or less minor units are rejected before anything
        // is written.
        if (amountMinor == null || amountMinor.Value <= 0)
            return Result<InitiateSubscriptionPaymentDto>.Failure(
                "Pricing for this plan isn't set up yet. Contact Renvovex to renew.");

        // The earliest-created active school admin's email is used first, then the school's own
        // email, then a fixed billing address. Each candidate passes through
        // TrimToValidEmailOrNull, so an invalid value falls through to the next.
        var user = await _db.SchoolUsers
            .Where(u => u.SchoolId == schoolId && u.Role == SchoolUserRole.SchoolAdmin && u.IsActive)
            .OrderBy(u => u.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
        var email = user?.Email?.TrimToValidEmailOrNull() ?? school.Email?.TrimToValidEmailOrNull() ?? "billing@renvovex.example";

        var reference = await GenerateUniqueReferenceAsync(cancellationToken);

        // The payment row is saved before the gateway is called, so the reference exists locally
        // when the callback arrives. If initialization fails, this row is not removed here.
        _db.SubscriptionPayments.Add(new SubscriptionPayment
        {
            SchoolId = schoolId,
            AmountMinor = amountMinor.Value,
            ReferenceNo = reference
        });
        await _db.SaveChangesAsync(cancellationToken);

        // Tags the transaction so gateway-side records can be matched to a subscription payment
        // and its school.
        var metadata = new Dictionary<string, string>
        {
            { "paymentType", "subscription" },
            { "schoolId", schoolId.ToString() }
        };

        var gateway = await _paymentResolver.GetAsync(cancellationToken);
        var request = new PaymentInitializeRequest
        {
            Email = email,
            Reference = reference,
            AmountMinor = amountMinor.Value,
            CallbackUrl = await BuildCallbackUrlAsync(school, reference, cancellationToken),
            Metadata = metadata
        };

        var initResult = await gateway.InitializeTransactionAsync(request, cancellationToken);
        // A success without a payment URL is treated as a failure, and the gateway's message is
        // passed through.
        if (!initResult.Success || string.IsNullOrWhiteSpace(initResult.PaymentUrl))
            return Result<InitiateSubscriptionPaymentDto>.Failure(initResult.Message);

        return Result<InitiateSubscriptionPaymentDto>.Success(new InitiateSubscriptionPaymentDto
        {
            PaymentUrl = initResult.PaymentUrl,
            Reference = initResult.Reference ?? reference
        });
    }

    public async Task<Result> SwitchPlanAsync(Guid schoolId, Guid newPlanId, CancellationToken cancellationToken = default)
    {
        // PlanRef is included because the Enterprise check and the old plan code in the
        // notification both read it.
        var school = await _db.Schools.Include(s => s.PlanRef).FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school == null)
            return Result.Failure("School not found.");

        if (school.SubscriptionStatus == SubscriptionStatus.Trial)
            return Result.Failure("You can switch plans once your free trial ends and you're on a paid subscription. Contact us if you need a different plan sooner.");
        if (school.ManageSubscriptionManually || string.Equals(school.PlanRef?.Code, EnterprisePlanCode, StringComparison.OrdinalIgnoreCase))
            return Result.Failure("Your subscription is managed directly by Renvovex. Contact us to change your plan.");
        // Checked before loading the new plan, so re-selecting the current plan fails even if that
        // plan is now inactive.
        if (school.PlanId == newPlanId)
            return Result.Failure("You're already on this plan.");

        var newPlan = await _db.Plans.FirstOrDefaultAsync(p => p.Id == newPlanId, cancellationToken);
        if (newPlan == null || !newPlan.IsActive)
            return Result.Failure("Invalid or inactive plan selected.");
        // Enterprise can only be reached through Renvovex, even when that plan is active.
        if (string.Equals(newPlan.Code, EnterprisePlanCode, StringComparison.OrdinalIgnoreCase))
            return Result.Failure("Enterprise isn't self-serve - contact us to switch to Enterprise.");

        // Block a downgrade that would put the school straight over its new cap.
        var studentsOnRoll = await StudentLimits.CountOnRollAsync(_db, schoolId, cancellationToken);
        // Limits combine the school's own overrides with the new plan, so a per-school cap still
        // applies after the switch. With 130 students on roll and a resolved cap of 100, overBy is
        // 30 and the switch is refused.
        var newMax = RalleTo.Domain.Entities.School.ResolveLimits(
            PlanOverrides.From(school), PlanSnapshot.From(newPlan)).MaxActiveStudents;
        if (studentsOnRoll > newMax)
        {
            var overBy = studentsOnRoll - newMax;
            return Result.Failure(
                $"You have {studentsOnRoll} students on your roll (suspended students count), and the {newPlan.Name} plan allows {newMax}. " +
                $"To switch, first bring your roll down by {overBy} by withdrawing or graduating students, or contact Renvovex and we will help.");
        }

        // Read before PlanRef is overwritten, for the notification text.
        var oldPlanCode = school.PlanRef?.Code;
        // Both the key and the navigation are set so the tracked entity stays consistent with what
        // is saved.
        school.PlanId = newPlan.Id;
        school.PlanRef = newPlan;
        await _db.SaveChangesAsync(cancellationToken);
        // bump every user at this school
        await _epochs.BumpSchoolAsync(school.Id);

        await _notifier.NotifyAsync("school.updated", $"{school.Name}: plan switched",
            $"Self-service plan switch from {oldPlanCode ?? "(none)"} to {newPlan.Code}.", relatedEntityId: school.Id, cancellationToken: cancellationToken);

        return Result.Success();
    }

    /// <summary>
    /// Returns null for an unknown school instead of a failure result.
    /// </summary>
    public async Task<PlanUsageDto?> GetPlanUsageAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools
            .AsNoTracking()
            .Include(s => s.PlanRef)
            .FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school == null)
            return null;

        // OverBy never goes negative: 90 on roll with a cap of 100 gives 0, while 110 gives 10.
        var max = school.GetEffectiveLimits().MaxActiveStudents;
        var count = await StudentLimits.CountOnRollAsync(_db, schoolId, cancellationToken);
        return new PlanUsageDto
        {
            Plan = school.PlanRef?.Name ?? string.Empty,
            StudentsOnRoll = count,
            MaxActiveStudents = max,
            OverBy = Math.Max(0, count - max)
        };
    }

    private async Task<string> GenerateUniqueReferenceAsync(CancellationToken cancellationToken)
    {
        // Draws 12-character codes until one is not already used by any subscription payment;
        // there is no limit on attempts.
        while (true)
        {
            var candidate = SecureCodeGenerator.GenerateAlphanumericCode(12);
            var exists = await _db.SubscriptionPayments.AnyAsync(p => p.ReferenceNo == candidate, cancellationToken);
            if (!exists) return candidate;
        }
    }

    private async Task<string> BuildCallbackUrlAsync(School school, string reference, CancellationToken cancellationToken = default)
    {
        // The callback goes to the admin desk's subscription page on the payment tab, with the
        // reference passed as paymentRef.
        var baseOrigin = await SchoolUrlBuilder.BuildAdminDeskOriginAsync(school, _config, _appInfo, cancellationToken);
        return $"{baseOrigin}/app/subscription?tab=payment&paymentRef={reference}";
    }
}
