/*
 * Immutable-after-initialisation record that carries an assessment plan's pricing, seat and usage
 * limits, feature switches and display settings. Every property is init-only, and the defaults
 * below fill in any value a caller leaves out.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public record UpsertAssessPlanDto
{
    public string Code { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    /// <summary>
    /// When Kind is not set it is Paid.
    /// </summary>
    public AssessPlanKind Kind { get; init; } = AssessPlanKind.Paid;
    /// <summary>
    /// Amounts are nullable, so a missing amount stays null instead of becoming zero.
    /// </summary>
    public decimal? AmountMajor { get; init; }
    public decimal? AnnualAmountMajor { get; init; }
    /// <summary>
    /// Not nullable, so an omitted value becomes 0, unlike the nullable limits.
    /// </summary>
    public int IncludedSeatsPerMonth { get; init; }
    public decimal? OveragePerSeatMajor { get; init; }
    public int? MaxCandidatesPerSitting { get; init; }
    public int? MaxStaffUsers { get; init; }
    public int? MaxPapers { get; init; }
    public int? MaxSittings { get; init; }
    public bool LogoEnabled { get; init; }
    public bool CustomColourEnabled { get; init; }
    public bool PrintedSlipsEnabled { get; init; }
    public bool ExcelExportEnabled { get; init; }
    public bool PaperScoreGridEnabled { get; init; }
    public bool AiEnabled { get; init; }
    public int? AiMonthlyCredits { get; init; }
    public bool ConfirmationEmailsEnabled { get; init; }
    public bool FileUploadsEnabled { get; init; }
    public bool StrictExamEnabled { get; init; }
    public bool ResumeLaterEnabled { get; init; }
    public bool CertificatesEnabled { get; init; }
    public bool QuestionPoolsEnabled { get; init; }
    public bool PaymentsEnabled { get; init; }
    /// <summary>
    /// Events, bookings and invoices are on by default, while the other feature flags are off.
    /// </summary>
    public bool EventsEnabled { get; init; } = true;
    public int? MaxEvents { get; init; }
    public int? MaxRegistrationsPerEvent { get; init; }
    public bool BookingsEnabled { get; init; } = true;
    public int? MaxBookingOffers { get; init; }
    public int? MaxBookingsPerMonth { get; init; }
    public bool InvoicesEnabled { get; init; } = true;
    public int? MaxInvoicesPerMonth { get; init; }
    /// <summary>
    /// These default to empty arrays, so they are not null unless a caller sets null.
    /// </summary>
    public string[] AvailableFeatures { get; init; } = [];
    public string[] NotAvailableFeatures { get; init; } = [];
    public bool IsActive { get; init; } = true;
    public bool IsPublic { get; init; } = true;
    public int SortOrder { get; init; }
    public bool IsHighlighted { get; init; }
    public string? BadgeText { get; init; }
    /// <summary>
    /// Record equality compares this list by reference, not by its contents.
    /// </summary>
    public IReadOnlyList<AssessPlanPrice> ExtraPrices { get; init; } = [];
}
