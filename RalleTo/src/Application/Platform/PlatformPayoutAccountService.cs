/*
 * Reads payout subaccounts from the payment provider and enriches each with the school linked to
 * it in the local database. Both read paths call the provider first and return its message as a
 * failure if the call fails. They then hand the returned subaccount codes to LookupSchoolsAsync,
 * which joins the link table with Schools. Accounts without a link keep null school fields. Paging
 * and totals come from the provider's response, so the local database never decides which accounts
 * are listed.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using EvvoRix.Payments;

namespace RalleTo.Application.Platform;

public class PlatformPayoutAccountService : IPlatformPayoutAccountService
{
    private readonly IApplicationDbContext _db;
    /// <summary>
    /// Provider client that supplies all subaccount data; the database contributes only the school
    /// link.
    /// </summary>
    private readonly IPaymentService _paystack;

    public PlatformPayoutAccountService(IApplicationDbContext db, IPaymentService paystack)
    {
        _db = db;
        _paystack = paystack;
    }

    public async Task<Result<PagedResult<PlatformPayoutAccountListItemDto>>> GetAllAsync(
        int page, int pageSize, CancellationToken cancellationToken = default)
    {
        // Paging is delegated entirely to the provider; page and pageSize are passed through
        // unchecked.
        var result = await _paystack.ListSubaccountsAsync(page, pageSize, cancellationToken);
        if (!result.Success)
            return Result<PagedResult<PlatformPayoutAccountListItemDto>>.Failure(result.Message);

        // Only codes on the current page are looked up, so the database query stays bounded by the
        // page size.
        var codes = result.Items.Select(i => i.SubaccountCode).ToList();

        var links = await LookupSchoolsAsync(codes, cancellationToken);

        var items = result.Items.Select(i =>
        {
            // When no link exists, TryGetValue leaves s as null, so SchoolId and SchoolName stay
            // null.
            links.TryGetValue(i.SubaccountCode, out var s);
            return new PlatformPayoutAccountListItemDto
            {
                PaystackId           = i.PaystackId,
                SubaccountCode       = i.SubaccountCode,
                BusinessName         = i.BusinessName,
                SettlementBankName   = i.SettlementBankName,
                AccountNumber        = i.AccountNumber,
                PercentageCharge     = i.PercentageCharge,
                IsActive             = i.IsActive,
                IsVerified           = i.IsVerified,
                SchoolId             = s?.Id,
                SchoolName           = s?.Name,
            };
        }).ToList();

        // TotalCount is the provider's total, which includes unlinked subaccounts; for example, 40
        // provider accounts with 3 linked still report 40.
        return Result<PagedResult<PlatformPayoutAccountListItemDto>>.Success(new PagedResult<PlatformPayoutAccountListItemDto>
        {
            Items      = items,
            Page       = result.Page,
            PageSize   = result.PerPage,
            TotalCount = result.Total
        });
    }

    public async Task<Result<PlatformPayoutAccountDetailDto>> GetByIdAsync(
        string subaccountIdOrCode, CancellationToken cancellationToken = default)
    {
        // The argument may be a numeric id or a code and is passed to the provider as-is.
        var result = await _paystack.GetSubaccountAsync(subaccountIdOrCode, cancellationToken);
        // A successful response with no data is also treated as a failure and carries the
        // provider's message.
        if (!result.Success || result.Data is null)
            return Result<PlatformPayoutAccountDetailDto>.Failure(result.Message);

        var dto = result.Data;

        // The lookup uses the code returned by the provider, not the argument, because the
        // argument may have been an id.
        var links = await LookupSchoolsAsync([dto.SubaccountCode], cancellationToken);
        links.TryGetValue(dto.SubaccountCode, out var school);

        return Result<PlatformPayoutAccountDetailDto>.Success(new PlatformPayoutAccountDetailDto
        {
            PaystackId             = dto.PaystackId,
            SubaccountCode         = dto.SubaccountCode,
            BusinessName           = dto.BusinessName,
            Description            = dto.Description,
            AccountNumber          = dto.AccountNumber,
            AccountName            = dto.AccountName,
            SettlementBankName     = dto.SettlementBankName,
            SettlementSchedule     = dto.SettlementSchedule,
            PercentageCharge       = dto.PercentageCharge,
            PrimaryContactName     = dto.PrimaryContactName,
            PrimaryContactEmail    = dto.PrimaryContactEmail,
            IsActive               = dto.IsActive,
            IsVerified             = dto.IsVerified,
            CreatedAt              = dto.CreatedAt,
            UpdatedAt              = dto.UpdatedAt,
            SchoolId               = school?.Id,
            SchoolName             = school?.Name,
        });
    }

    /// <summary>
    /// Joins the DB link table against the given Paystack subaccount codes. Returns
    /// a dictionary keyed by Paystack subaccount code whose value is the linked
    /// school — only codes that have a link appear in the dictionary.
    /// </summary>
    private async Task<Dictionary<string, (Guid Id, string Name)?>> LookupSchoolsAsync(
        IReadOnlyList<string> subaccountCodes, CancellationToken cancellationToken)
    {
        // Contains becomes an IN filter over the codes, so an empty list yields no rows. The inner
        // join drops links whose school row is missing.
        var linked = await _db.SchoolPaystackSubaccounts
            .Where(s => subaccountCodes.Contains(s.SubaccountCode))
            .Join(_db.Schools,
                s => s.SchoolId,
                sc => sc.Id,
                (s, sc) => new { s.SubaccountCode, sc.Id, sc.Name })
            .ToListAsync(cancellationToken);

        // If two link rows share a subaccount code, ToDictionary throws. The cast to a nullable
        // tuple makes a missed TryGetValue yield null instead of a tuple with an empty Guid.
        return linked.ToDictionary(
            l => l.SubaccountCode,
            l => (ValueTuple<Guid, string>?)(l.Id, l.Name));
    }
}

/// <summary>
/// Row shape for the paged list, carrying a subset of the provider's fields plus the optional
/// school link.
/// </summary>
public record PlatformPayoutAccountListItemDto
{
    public long PaystackId { get; init; }
    public string SubaccountCode { get; init; } = string.Empty;
    public string BusinessName { get; init; } = string.Empty;
    public string SettlementBankName { get; init; } = string.Empty;
    public string AccountNumber { get; init; } = string.Empty;
    public decimal PercentageCharge { get; init; }
    public bool IsActive { get; init; }
    public bool IsVerified { get; init; }
    // Linked School (null when soft link unresolved).
    public Guid? SchoolId { get; init; }
    public string? SchoolName { get; init; }
}

/// <summary>
/// Single-account view, adding description, contact, settlement schedule and timestamps to the list
/// fields.
/// </summary>
public record PlatformPayoutAccountDetailDto
{
    public long PaystackId { get; init; }
    public string SubaccountCode { get; init; } = string.Empty;
    public string BusinessName { get; init; } = string.Empty;
    public string? Description { get; init; }
    public string AccountNumber { get; init; } = string.Empty;
    public string AccountName { get; init; } = string.Empty;
    public string SettlementBankName { get; init; } = string.Empty;
    // Paystack settlement_schedule (MANUAL, AUTO, DAILY, WEEKLY, MONTHLY).
    public string SettlementSchedule { get; init; } = string.Empty;
    public decimal PercentageCharge { get; init; }
    public string? PrimaryContactName { get; init; }
    public string? PrimaryContactEmail { get; init; }
    public bool IsActive { get; init; }
    public bool IsVerified { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; init; }
    // Linked School (null when soft link unresolved).
    public Guid? SchoolId { get; init; }
    public string? SchoolName { get; init; }
}
