/*
 * Carries one plan's amounts, usage limits, feature switches, listing settings and timestamps as a
 * single positional record, along with any extra prices attached to the plan.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>
/// Record equality compares members by value, but the two string arrays and the price list compare
/// by reference, so two instances holding equal contents in separate arrays are unequal; the array
/// elements also stay writable after construction.
/// </summary>
public record AssessPlanDto(
    Guid Id,
    string Code,
    string Name,
    string Description,
    AssessPlanKind Kind,
    decimal? AmountMajor,
    decimal? AnnualAmountMajor,
    int IncludedSeatsPerMonth,
    decimal? OveragePerSeatMajor,
    int? MaxCandidatesPerSitting,
    int? MaxStaffUsers,
    int? MaxPapers,
    int? MaxSittings,
    bool LogoEnabled,
    bool CustomColourEnabled,
    bool PrintedSlipsEnabled,
    bool ExcelExportEnabled,
    bool PaperScoreGridEnabled,
    bool AiEnabled,
    int? AiMonthlyCredits,
    bool ConfirmationEmailsEnabled,
    bool FileUploadsEnabled,
    bool StrictExamEnabled,
    bool ResumeLaterEnabled,
    bool CertificatesEnabled,
    bool QuestionPoolsEnabled,
    bool PaymentsEnabled,
    bool EventsEnabled,
    int? MaxEvents,
    int? MaxRegistrationsPerEvent,
    bool BookingsEnabled,
    int? MaxBookingOffers,
    int? MaxBookingsPerMonth,
    bool InvoicesEnabled,
    int? MaxInvoicesPerMonth,
    string[] AvailableFeatures,
    string[] NotAvailableFeatures,
    bool IsActive,
    bool IsPublic,
    int SortOrder,
    bool IsHighlighted,
    string BadgeText,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt,
    IReadOnlyList<AssessPlanPrice> ExtraPrices);
