using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>A purchasable Assess subscription plan and its limits/feature flags.</summary>
public class AssessPlan : BaseEntity
{
    /// <summary>
    /// Stable identifier compared against PreferredPlanCode.
    /// </summary>
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    /// <summary>
    /// The kind of plan.
    /// </summary>
    public AssessPlanKind Kind { get; set; }

    // ── Pricing ──

    /// <summary>Monthly price. Null for quote-based plans.</summary>
    public decimal? AmountMajor { get; set; }

    /// <summary>Annual price.</summary>
    public decimal? AnnualAmountMajor { get; set; }

    // ── Seat terms (candidate sittings per month) ──

    /// <summary>Seats covered by the monthly price.</summary>
    public int IncludedSeatsPerMonth { get; set; }

    /// <summary>Price per seat beyond the included allowance. Null = no overage.</summary>
    public decimal? OveragePerSeatMajor { get; set; }

    // ── Limits (null = unlimited) ──

    public int? MaxCandidatesPerSitting { get; set; }
    public int? MaxStaffUsers { get; set; }
    public int? MaxPapers { get; set; }
    public int? MaxSittings { get; set; }

    // ── Feature flags ──

    public bool LogoEnabled { get; set; }
    public bool CustomColourEnabled { get; set; }
    public bool PrintedSlipsEnabled { get; set; }
    public bool ExcelExportEnabled { get; set; }
    public bool PaperScoreGridEnabled { get; set; }
    /// <summary>
    /// AiMonthlyCredits sets how many credits the AI feature gets.
    /// </summary>
    public bool AiEnabled { get; set; }

    /// <summary>Send candidates a confirmation email when a sitting registration is completed.</summary>
    public bool ConfirmationEmailsEnabled { get; set; }

    /// <summary>Candidates may attach files as an answer to a paper question.</summary>
    public bool FileUploadsEnabled { get; set; }

    /// <summary>Papers can use strict exam controls.</summary>
    public bool StrictExamEnabled { get; set; }

    /// <summary>Candidates may save in-progress answers and resume later.</summary>
    public bool ResumeLaterEnabled { get; set; }

    /// <summary>Pass results earn a downloadable certificate.</summary>
    public bool CertificatesEnabled { get; set; }

    /// <summary>Question pools — a bank of questions of which each candidate sees a subset.</summary>
    public bool QuestionPoolsEnabled { get; set; }

    /// <summary>Enables collecting payment on a paper's sittings.</summary>
    public bool PaymentsEnabled { get; set; }

    // ── Events ──

    /// <summary>Does this plan include the Events product at all. The count limits below cap
    /// volume independently.</summary>
    public bool EventsEnabled { get; set; } = true;

    /// <summary>Max events. Null = unlimited.</summary>
    public int? MaxEvents { get; set; }

    /// <summary>Max registrations per event. Null = unlimited.</summary>
    public int? MaxRegistrationsPerEvent { get; set; }

    // ── Bookings (hosted bookings — webinars, paid classes, 1:1s) ──

    /// <summary>Does this plan include hosted bookings at all. Mirrors <see cref="EventsEnabled"/>.</summary>
    public bool BookingsEnabled { get; set; } = true;

    /// <summary>How many booking offers the plan allows. Null = unlimited.</summary>
    public int? MaxBookingOffers { get; set; }

    /// <summary>How many bookings one workspace may take in a calendar month. Null = unlimited.</summary>
    public int? MaxBookingsPerMonth { get; set; }

    // ── Invoices ──

    /// <summary>Does this plan include the invoices product at all.</summary>
    public bool InvoicesEnabled { get; set; } = true;

    /// <summary>How many invoices a workspace may raise in a calendar month. Null = unlimited.</summary>
    public int? MaxInvoicesPerMonth { get; set; }

    /// <summary>
    /// AI feature credits granted per calendar month
    /// (<see cref="AssessOrganization.AiCreditBalance"/>).
    /// </summary>
    public int? AiMonthlyCredits { get; set; }

    /// <summary>The workspace sections this plan includes, as a JSON array.</summary>
    public string? AvailableFeaturesJson { get; set; }

    /// <summary>Extra prices for this plan, as JSON.</summary>
    public string? ExtraPricesJson { get; set; }

    /// <summary>The workspace sections this plan does not include, as a JSON array.</summary>
    public string? NotAvailableFeaturesJson { get; set; }

    // ── Display ──

    public int SortOrder { get; set; }

    /// <summary>Highlighted in plan comparison and recommendations.</summary>
    public bool IsHighlighted { get; set; }

    /// <summary>
    /// Short label shown on the plan card; null shows none.
    /// </summary>
    public string? BadgeText { get; set; }

    /// <summary>False for plans no longer sold.</summary>
    public bool IsActive { get; set; } = true;

    /// <summary>False for plans never listed publicly.</summary>
    public bool IsPublic { get; set; } = true;
}
