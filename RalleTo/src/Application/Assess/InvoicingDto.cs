/*
 * Holds the tax-rate set-up shapes and the platform-wide invoice listing. TaxRateDto and
 * SaveTaxRateRequest carry a named rate in basis points with an active flag, and new rates default
 * to active. The platform page lists invoices from many organisations, with each row naming its
 * organisation, alongside paging figures and a set of totals.
 */
namespace RalleTo.Application.Assess;

/// <summary>A tax code the organisation sets up once and reuses on invoices.</summary>
public class TaxRateDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public int RateBasisPoints { get; init; }
    public bool IsActive { get; init; }
}

public class SaveTaxRateRequest
{
    public string Name { get; init; } = string.Empty;
    public int RateBasisPoints { get; init; }
    public bool IsActive { get; init; } = true;
}

public class PlatformInvoiceRowDto
{
    public Guid Id { get; init; }
    public Guid OrganizationId { get; init; }
    public string OrganisationName { get; init; } = string.Empty;
    public string Reference { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public bool Overdue { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public DateOnly DueDate { get; init; }
    public long TotalMinor { get; init; }
    public long PaidMinor { get; init; }
    public long BalanceMinor { get; init; }
    public string Currency { get; init; } = string.Empty;
    public DateTimeOffset CreatedAt { get; init; }
}

public class PlatformInvoiceTotalDto
{
    /// <summary>
    /// Each total carries its own Currency, so amounts in different currencies are reported apart
    /// rather than added together.
    /// </summary>
    public string Currency { get; init; } = string.Empty;
    public long OutstandingMinor { get; init; }
    public long OverdueMinor { get; init; }
    public int OpenCount { get; init; }
    public int OverdueCount { get; init; }
}

public class PlatformInvoicePageDto
{
    public IReadOnlyList<PlatformInvoiceRowDto> Items { get; init; } = Array.Empty<PlatformInvoiceRowDto>();
    /// <summary>
    /// Total is the full count across pages, while Items holds only the rows of the current Page at
    /// PageSize per page.
    /// </summary>
    public int Total { get; init; }
    public int Page { get; init; }
    public int PageSize { get; init; }
    public IReadOnlyList<PlatformInvoiceTotalDto> Totals { get; init; } = Array.Empty<PlatformInvoiceTotalDto>();
}
