/*
 * Creates, updates and reads a staff member's payroll profile within one school, and validates the
 * upsert request and its line items with FluentValidation. UpsertAsync checks that the staff
 * member belongs to the school and that the chosen payout channel has its details, then fills a
 * new or tracked profile, saves it, and only after that sends a setup notification and logs
 * activity. Allowances and deductions are stored as JSON text on the profile row:
 * SerializeLineItems writes that text and DeserializeLineItems reads it back. Map turns a stored
 * profile into the returned DTO and needs the Staff navigation loaded.
 */
using System.Text.Json;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payroll;

/// <summary>
/// Implementation of <see cref="IStaffPayrollProfileService"/>.
/// </summary>
public class StaffPayrollProfileService : IStaffPayrollProfileService
{
    /// <summary>
    /// The database context is the only store used; notifications and activity logging run only
    /// after a successful save in UpsertAsync.
    /// </summary>
    private readonly IApplicationDbContext _db;
    private readonly IPayrollNotificationService _notifications;
    private readonly IActivityLogger _activity;

    public StaffPayrollProfileService(
        IApplicationDbContext db,
        IPayrollNotificationService notifications,
        IActivityLogger activity)
    {
        _db = db;
        _notifications = notifications;
        _activity = activity;
    }

    public async Task<StaffPayrollProfileDto?> GetByStaffIdAsync(
        Guid schoolId,
        Guid staffId,
        CancellationToken cancellationToken = default)
    {
        // Filtering on both school and staff ids means a profile is returned only for a staff
        // member within the given school; otherwise the result is null.
        var profile = await _db.StaffPayrollProfiles
            .AsNoTracking()
            .Include(p => p.Staff)
            .FirstOrDefaultAsync(
                p => p.SchoolId == schoolId && p.StaffId == staffId,
                cancellationToken);

        return profile is null ? null : Map(profile);
    }

    public async Task<Result<StaffPayrollProfileDto>> UpsertAsync(
        Guid schoolId,
        Guid staffId,
        UpsertStaffPayrollProfileRequest request,
        string actor,
        CancellationToken cancellationToken = default)
    {
        // Matching on SchoolId as well as Id makes a staff id from another school fail as "not
        // found".
        var staff = await _db.Staff
            .FirstOrDefaultAsync(
                s => s.Id == staffId && s.SchoolId == schoolId,
                cancellationToken);

        if (staff is null)
        {
            return Result<StaffPayrollProfileDto>.Failure("Staff member not found.");
        }

        // These channel checks repeat the validator's rules, so the service still rejects missing
        // payout details when it is called without that validator.
        if (request.PayoutChannel == PayoutChannel.MobileMoney)
        {
            if (string.IsNullOrWhiteSpace(request.MomoNetwork) || string.IsNullOrWhiteSpace(request.MomoNumber))
            {
                return Result<StaffPayrollProfileDto>.Failure("Mobile money network and number are required.");
            }
        }

        if (request.PayoutChannel == PayoutChannel.BankAccount)
        {
            if (string.IsNullOrWhiteSpace(request.BankCode) || string.IsNullOrWhiteSpace(request.BankAccountNumber))
            {
                return Result<StaffPayrollProfileDto>.Failure("Bank and account number are required.");
            }
        }

        // Loaded with tracking, so the property assignments below are written by SaveChangesAsync;
        // Staff is included so Map and staffName can read names.
        var profile = await _db.StaffPayrollProfiles
            .Include(p => p.Staff)
            .FirstOrDefaultAsync(
                p => p.SchoolId == schoolId && p.StaffId == staffId,
                cancellationToken);

        var isNew = profile is null;
        if (profile is null)
        {
            profile = new StaffPayrollProfile
            {
                SchoolId = schoolId,
                StaffId = staffId,
                Staff = staff,
            };
            // The profile is added before its fields are set; the tracker picks up every later
            // assignment when saving.
            _db.StaffPayrollProfiles.Add(profile);
        }

        profile.BasicSalaryMinor = Money.ToMinor(request.BasicSalaryMajor);
        profile.SsnitNumber = request.SsnitNumber?.Trim();
        profile.TinNumber = request.TinNumber?.Trim();
        profile.AllowancesJson = SerializeLineItems(request.Allowances);
        profile.DeductionsJson = SerializeLineItems(request.Deductions);
        profile.PayoutChannel = request.PayoutChannel;

        // Only one channel's details survive: switching from mobile money to bank, for example,
        // nulls the stored network and number.
        if (request.PayoutChannel == PayoutChannel.MobileMoney)
        {
            profile.MomoNetwork = request.MomoNetwork!.Trim();
            profile.MomoNumber = request.MomoNumber!.Trim();
            profile.BankCode = null;
            profile.BankAccountNumber = null;
        }
        else
        {
            profile.BankCode = request.BankCode!.Trim();
            profile.BankAccountNumber = request.BankAccountNumber!.Trim();
            profile.MomoNetwork = null;
            profile.MomoNumber = null;
        }

        profile.ResolvedAccountName = string.IsNullOrWhiteSpace(request.ResolvedAccountName)
            ? null
            : request.ResolvedAccountName.Trim();

        // UpdatedAt is touched only on edits, so a newly created profile keeps it unset.
        if (!isNew)
        {
            profile.UpdatedAt = DateTimeOffset.UtcNow;
        }

        // Saving first means a failed save throws before any notification or activity entry is
        // produced.
        await _db.SaveChangesAsync(cancellationToken);

        // Trim removes the joining space when a name part is empty, e.g. "Ama " + "" becomes
        // "Ama".
        var staffName = $"{profile.Staff.FirstName} {profile.Staff.LastName}".Trim();

        // The setup notification fires once, on creation, and only for a positive salary; later
        // edits never notify.
        if (isNew && request.BasicSalaryMajor > 0)
        {
            await _notifications.NotifyStaffPayrollSetupAsync(
                schoolId,
                staffName,
                request.BasicSalaryMajor,
                cancellationToken);
        }

        // The same action key is logged for both creation and update; only the message text tells
        // them apart.
        await _activity.LogAsync(
            schoolId,
            actor,
            "payroll_staff_profile.set_up",
            isNew
                ? $"set up a payroll profile for {staffName}"
                : $"updated {staffName}'s payroll profile",
            cancellationToken: cancellationToken);

        return Result<StaffPayrollProfileDto>.Success(Map(profile));
    }

    /// <summary>
    /// Allowance/deduction line items are stored as a JSON array of
    /// <c>{ name, amountMinor }</c> objects on the profile row.
    /// </summary>
    private static string SerializeLineItems(List<PayrollLineItemDto> items) =>
        JsonSerializer.Serialize(
            items
                .Where(i => !string.IsNullOrWhiteSpace(i.Name))
                .Select(i => new StoredLineItem(i.Name.Trim(), Money.ToMinor(i.AmountMajor)))
                .ToList());

    /// <summary>
    /// Blank or malformed stored JSON yields an empty list instead of throwing, so reading a
    /// profile never fails on bad line-item data.
    /// </summary>
    private static List<PayrollLineItemDto> DeserializeLineItems(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return [];
        }

        try
        {
            var items = JsonSerializer.Deserialize<List<StoredLineItem>>(json) ?? [];
            return items
                .Select(i => new PayrollLineItemDto
                {
                    Name = i.Name,
                    AmountMajor = Money.ToMajor(i.AmountMinor),
                })
                .ToList();
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>
    /// Both callers supply a profile whose Staff is loaded (via Include or the assigned entity),
    /// which the name and employee number lines require.
    /// </summary>
    private static StaffPayrollProfileDto Map(StaffPayrollProfile profile)
    {
        var allowances = DeserializeLineItems(profile.AllowancesJson);
        var deductions = DeserializeLineItems(profile.DeductionsJson);
        // Gross pay adds allowances to basic salary and leaves deductions out: basic 1500 with
        // allowances 200 and 50 gives 1750.
        var basicSalaryMajor = Money.ToMajor(profile.BasicSalaryMinor);

        return new StaffPayrollProfileDto
        {
            Id = profile.Id,
            StaffId = profile.StaffId,
            StaffName = $"{profile.Staff.FirstName} {profile.Staff.LastName}".Trim(),
            EmployeeNumber = profile.Staff.EmployeeNumber,
            BasicSalaryMajor = basicSalaryMajor,
            SsnitNumber = profile.SsnitNumber,
            TinNumber = profile.TinNumber,
            Allowances = allowances,
            Deductions = deductions,
            PayoutChannel = profile.PayoutChannel.ToString(),
            MomoNetwork = profile.MomoNetwork,
            MomoNumber = profile.MomoNumber,
            BankCode = profile.BankCode,
            BankAccountNumber = profile.BankAccountNumber,
            ResolvedAccountName = profile.ResolvedAccountName,
            GrossPayMajor = basicSalaryMajor + allowances.Sum(a => a.AmountMajor),
            CreatedAt = profile.CreatedAt,
            UpdatedAt = profile.UpdatedAt,
        };
    }

    /// <summary>Shape used to store/restore a line item inside the profile's allowance and deduction JSON.</summary>
    private record StoredLineItem(string Name, long AmountMinor);
}

/// <summary>
/// Validates <see cref="PayrollLineItemDto"/>, used both for the allowance and deduction
/// lists on <see cref="UpsertStaffPayrollProfileRequest"/>.
/// </summary>
public class PayrollLineItemValidator : AbstractValidator<PayrollLineItemDto>
{
    public PayrollLineItemValidator()
    {
        // Blank names fail here, while SerializeLineItems separately drops blank-named items if
        // validation is skipped.
        RuleFor(x => x.Name).NotEmpty().MaximumLength(100);
        RuleFor(x => x.AmountMajor).GreaterThan(0);
    }
}

/// <summary>
/// Validates <see cref="UpsertStaffPayrollProfileRequest"/>.
/// </summary>
public class UpsertStaffPayrollProfileRequestValidator : AbstractValidator<UpsertStaffPayrollProfileRequest>
{
    public UpsertStaffPayrollProfileRequestValidator()
    {
        // Zero salary is rejected here, so through this validator a new profile always meets the
        // notification condition in UpsertAsync.
        RuleFor(x => x.BasicSalaryMajor).GreaterThan(0);

        RuleFor(x => x.SsnitNumber).MaximumLength(50);
        RuleFor(x => x.TinNumber).MaximumLength(50);

        // One item validator is applied to every entry of both lists, so allowances and deductions
        // follow the same name and amount rules.
        RuleForEach(x => x.Allowances).SetValidator(new PayrollLineItemValidator());
        RuleForEach(x => x.Deductions).SetValidator(new PayrollLineItemValidator());

        RuleFor(x => x.PayoutChannel).IsInEnum();

        // Each payout field is required only for its own channel; the other channel's fields may
        // be empty because UpsertAsync clears them anyway.
        RuleFor(x => x.MomoNetwork)
            .NotEmpty()
            .When(x => x.PayoutChannel == PayoutChannel.MobileMoney)
            .WithMessage("Mobile money network is required.");

        RuleFor(x => x.MomoNumber)
            .NotEmpty()
            .When(x => x.PayoutChannel == PayoutChannel.MobileMoney)
            .WithMessage("Mobile money number is required.");

        RuleFor(x => x.BankCode)
            .NotEmpty()
            .When(x => x.PayoutChannel == PayoutChannel.BankAccount)
            .WithMessage("Bank is required.");

        RuleFor(x => x.BankAccountNumber)
            .NotEmpty()
            .When(x => x.PayoutChannel == PayoutChannel.BankAccount)
            .WithMessage("Account number is required.");
    }
}
