/*
 * Per-organization settings where each switch is a bool? and each limit an int?, so any member
 * left null is simply unset on this object. The init-only setters fix every value once the object
 * is built.
 */
namespace RalleTo.Application.Assess;

/// <summary>Optional per-organization overrides of feature switches and
/// limits.</summary>
public class AssessFeatureOverridesDto
{
    public bool? Logo { get; init; }
    public bool? CustomColour { get; init; }
    public bool? PrintedSlips { get; init; }
    public bool? ExcelExport { get; init; }
    public bool? PaperScoreGrid { get; init; }
    public bool? Ai { get; init; }
    public bool? ConfirmationEmails { get; init; }
    public bool? FileUploads { get; init; }
    public bool? StrictExam { get; init; }
    public bool? ResumeLater { get; init; }
    public bool? Certificates { get; init; }
    public bool? QuestionPools { get; init; }
    public bool? Payments { get; init; }
    public bool? Events { get; init; }
    /// <summary>
    /// The type itself puts no range on these limits; zero or negative values are accepted as
    /// given.
    /// </summary>
    public int? MaxCandidatesPerSitting { get; init; }
    public int? MaxStaffUsers { get; init; }
    public int? MaxPapers { get; init; }
    public int? MaxSittings { get; init; }
    public int? MaxEvents { get; init; }
    public int? MaxRegistrationsPerEvent { get; init; }
    public bool? Bookings { get; init; }
    public int? MaxBookingOffers { get; init; }
    public int? MaxBookingsPerMonth { get; init; }
    public int? IncludedSeatsPerMonth { get; init; }
    public bool? Invoices { get; init; }
    public int? MaxInvoicesPerMonth { get; init; }
}
