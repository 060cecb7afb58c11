using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// A scheduled slot. A cart becomes one row with several <see cref="AssessBookingLine"/> — the footprint is the union of all lines, computed once at commit so a busy/free recalculation is a single arithmetic pass.
/// </summary>
public class AssessBooking : BaseEntity
{
    /// <summary>
    /// Public bookings carry an organization id and source like any other row.
    /// </summary>
    public Guid OrganizationId { get; set; }
    public AssessBookingSource Source { get; set; }

    /// <summary>The public code — what the confirmation shows and what a "find my booking" lookup reads back.</summary>
    public string Code { get; set; } = string.Empty;
    /// <summary>
    /// New rows start confirmed unless the creating flow sets otherwise.
    /// </summary>
    public AssessBookingStatus Status { get; set; } = AssessBookingStatus.Confirmed;
    public AssessOrganization Organization { get; set; } = default!;
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public string? Note { get; set; }
    public DateTimeOffset StartsAt { get; set; }
    /// <summary>
    /// EndsAt is when the last service finishes; buffers lie beyond it.
    /// </summary>
    public DateTimeOffset EndsAt { get; set; }

    /// <summary>`StartsAt` + every duration and buffer in the cart — the real point the organization is busy until (def. 6.14–6.17), which is longer than `EndsAt` whenever a buffer follows.</summary>
    public DateTimeOffset BlockedUntil { get; set; }
    /// <summary>
    /// Money is kept as whole minor units. Example: SubtotalMinor 20000 less DiscountMinor 2000
    /// gives TotalMinor 18000.
    /// </summary>
    public long SubtotalMinor { get; set; }
    public long DiscountMinor { get; set; }
    public Guid? DiscountId { get; set; }
    public string? DiscountLabel { get; set; }

    /// <summary>Same optional marker the event registration flow uses to stop a double-submit landing two rows.</summary>
    public string? ClientKey { get; set; }
    public long TotalMinor { get; set; }
    /// <summary>
    /// The part of the total taken at booking time, such as a deposit; the rest is due later.
    /// </summary>
    public long DueNowMinor { get; set; }
    /// <summary>
    /// Raised as payments arrive; a booking is settled once it reaches TotalMinor.
    /// </summary>
    public long PaidMinor { get; set; }
    /// <summary>
    /// For an unpaid hold, the moment the reserved slot lapses if payment has not come in.
    /// </summary>
    public DateTimeOffset? HoldExpiresAt { get; set; }
    /// <summary>
    /// Compared against the settings' MaxClientReschedules before a client moves a booking again.
    /// </summary>
    public int RescheduleCount { get; set; }
    /// <summary>
    /// Set once the pre-booking reminder goes out, so a rerun of the job skips it.
    /// </summary>
    public DateTimeOffset? ReminderSentAt { get; set; }

    /// <summary>Set once a pay-later booking's payment-due reminder goes out, so the
    /// daily nudge can't double-send on a retried job. Null until then.</summary>
    public DateTimeOffset? PaymentReminderSentAt { get; set; }

    public DateTimeOffset? CancelledAt { get; set; }
    /// <summary>
    /// CancelledAt and CancelReason stay null for a live booking.
    /// </summary>
    public string? CancelReason { get; set; }
    public ICollection<AssessBookingLine> Lines { get; set; } = new List<AssessBookingLine>();
    public ICollection<AssessBookingAnswer> Answers { get; set; } = new List<AssessBookingAnswer>();
}
