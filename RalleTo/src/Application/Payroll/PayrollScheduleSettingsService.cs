using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payroll;

public class PayrollScheduleSettingsService : IPayrollScheduleSettingsService
{
    private readonly IApplicationDbContext _db;
    private readonly IActivityLogger _activity;

    public PayrollScheduleSettingsService(IApplicationDbContext db, IActivityLogger activity)
    {
        _db = db;
        _activity = activity;
    }

    public async Task<PayrollScheduleSettingsDto> GetAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        // Read-only, so no tracking; saving uses GetOrCreateAsync instead.
        var row = await _db.PayrollScheduleSettings.AsNoTracking()
            .FirstOrDefaultAsync(s => s.SchoolId == schoolId, cancellationToken);

        // No row yet -> return the defaults rather than a 404.
        return row is null
            ? new PayrollScheduleSettingsDto()
            : Map(row);
    }

    public async Task<Result<PayrollScheduleSettingsDto>> UpsertAsync(Guid schoolId, UpsertPayrollScheduleRequest request, CancellationToken cancellationToken = default)
    {
        // 1-28 not 1-31 -- Feb/Apr/Jun/etc. don't have a 31st/30th, and a pay date that
        // silently never fires in half the months is a worse failure than a hard cap.
        if (request.PayDayOfMonth is < 1 or > 28)
            return Result<PayrollScheduleSettingsDto>.Failure("Pay day must be between 1 and 28.");

        // Zero means the reminder window is the pay date itself.
        if (request.ReminderLeadDays is < 0 or > 14)
            return Result<PayrollScheduleSettingsDto>.Failure("Reminder lead days must be between 0 and 14.");

        // Null passes and leaves the alert without a threshold; only negatives fail.
        if (request.LowBalanceAlertThresholdMajor is < 0)
            return Result<PayrollScheduleSettingsDto>.Failure("Low balance alert threshold must be zero or more.");

        // All checks run before the row is loaded, so a failed request neither creates nor changes
        // a row.
        var row = await GetOrCreateAsync(schoolId, cancellationToken);

        row.PayDayOfMonth = request.PayDayOfMonth;
        row.ReminderLeadDays = request.ReminderLeadDays;

        // Re-arm the low-balance alert whenever the threshold genuinely changes.
        if (row.LowBalanceAlertThresholdMajor != request.LowBalanceAlertThresholdMajor)
            row.LowBalanceAlertSent = false;

        row.LowBalanceAlertThresholdMajor = request.LowBalanceAlertThresholdMajor;
        row.UpdatedAt = DateTimeOffset.UtcNow;

        // Inserts the row if GetOrCreateAsync just added it, otherwise updates it.
        await _db.SaveChangesAsync(cancellationToken);
        return Result<PayrollScheduleSettingsDto>.Success(Map(row));
    }

    public async Task<Result<PayrollScheduleSettingsDto>> SetAutoDisburseAsync(Guid schoolId, SetAutoDisburseRequest request, string actor, CancellationToken cancellationToken = default)
    {
        // Can't turn automatic payment on for a school without a verified Hubtel account
        // with a Disbursement Account Number. Turning it off needs no check.
        if (request.Enabled)
        {
            // Only the school's own account counts, and it must be verified and have a
            // disbursement number, in addition to existing.
            var account = await _db.SchoolHubtelAccounts.AsNoTracking()
                .FirstOrDefaultAsync(a => a.SchoolId == schoolId, cancellationToken);

            if (account is null || account.Status != HubtelAccountStatus.Verified || account.DisbursementAccountNumber is null)
                return Result<PayrollScheduleSettingsDto>.Failure("Set up this school's Hubtel Disbursement Account Number first - contact Renvovex if it isn't set yet.");
        }

        // Reached only after the account check passes when enabling; disabling skips it.
        var row = await GetOrCreateAsync(schoolId, cancellationToken);

        row.AutoDisburseEnabled = request.Enabled;
        row.UpdatedAt = DateTimeOffset.UtcNow;

        if (request.Enabled)
        {
            // Each enable overwrites the earlier consent actor and time, so they always describe
            // the latest time it was turned on.
            row.ConsentGivenByActor = actor;
            row.ConsentGivenAt = DateTimeOffset.UtcNow;
        }
        // Turning it off doesn't clear the previous consent audit trail -- "who consented,
        // when, and whether it's currently on" are three separate questions worth keeping
        // distinct rather than overwriting the first two just because the third changed.

        await _db.SaveChangesAsync(cancellationToken);

        // Logged only after the save succeeds, so a failed save leaves no toggle entry.
        await _activity.LogAsync(schoolId, actor, "payroll_auto_disburse.toggled",
            request.Enabled ? "turned automatic payroll payment on" : "turned automatic payroll payment off", null, cancellationToken);

        return Result<PayrollScheduleSettingsDto>.Success(Map(row));
    }

    /// <summary>
    /// The row is tracked, so changes made by the caller are saved by the caller's
    /// SaveChangesAsync; a new row exists only once that save runs.
    /// </summary>
    private async Task<PayrollScheduleSettings> GetOrCreateAsync(Guid schoolId, CancellationToken cancellationToken)
    {
        var row = await _db.PayrollScheduleSettings.FirstOrDefaultAsync(s => s.SchoolId == schoolId, cancellationToken);
        if (row is null)
        {
            row = new PayrollScheduleSettings { SchoolId = schoolId };
            _db.PayrollScheduleSettings.Add(row);
        }
        return row;
    }

    private static PayrollScheduleSettingsDto Map(PayrollScheduleSettings s) => new()
    {
        PayDayOfMonth = s.PayDayOfMonth,
        ReminderLeadDays = s.ReminderLeadDays,
        AutoDisburseEnabled = s.AutoDisburseEnabled,
        ConsentGivenByActor = s.ConsentGivenByActor,
        ConsentGivenAt = s.ConsentGivenAt,
        LowBalanceAlertThresholdMajor = s.LowBalanceAlertThresholdMajor,
    };
}
