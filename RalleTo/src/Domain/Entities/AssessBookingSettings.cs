using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// One row per organization, created with defaults the first time an admin opens the Booking tab — every limit below is enforced server-side in `BookingService`, so these defaults are what actually gate the public form, not just what it displays.
/// </summary>
public class AssessBookingSettings : BaseEntity
{
    /// <summary>
    /// One settings row for each organization.
    /// </summary>
    public Guid OrganizationId { get; set; }
    public AssessOrganization Organization { get; set; } = default!;

    /// <summary>The booking page and booking API both refuse a guest (but never the signed-in team, who can always book so they can test the real flow) when this is false.</summary>
    public bool IsOpen { get; set; }
    /// <summary>
    /// Label the public page uses for the list of services.
    /// </summary>
    public string ServiceLabel { get; set; } = "Services";
    public AssessBookingRefundPolicy RefundPolicy { get; set; }

    /// <summary>
    /// An IANA zone id, used to show slots in the organization's local time.
    /// </summary>
    public string TimeZone { get; set; } = "Africa/Accra";

    /// <summary>
    /// Example: with 12 hours of notice, a guest at 09:00 sees 21:00 as the earliest slot; with 60
    /// days, nothing further out than that.
    /// </summary>
    public int MinNoticeHours { get; set; } = 12;
    public int MaxAdvanceDays { get; set; } = 60;

    /// <summary>First release uses one global step — Calendly also supports <c>service/person/resource duration</c> and <c>fixed times</c> options, clearly deferred.</summary>
    public int SlotStepMinutes { get; set; } = 30;

    public bool RequirePhone { get; set; }
    public bool AllowClientCancel { get; set; } = true;
    /// <summary>
    /// Cutoffs count hours before StartsAt; inside the cutoff the client can no longer cancel or
    /// reschedule.
    /// </summary>
    public int ClientCancelCutoffHours { get; set; } = 24;
    public bool AllowClientReschedule { get; set; } = true;
    public int ClientRescheduleCutoffHours { get; set; } = 24;
    /// <summary>
    /// Compared against a booking's RescheduleCount; 1 allows a single move.
    /// </summary>
    public int MaxClientReschedules { get; set; } = 1;
    public bool RemindersEnabled { get; set; } = true;
    /// <summary>
    /// How far before StartsAt the reminder goes out.
    /// </summary>
    public int ReminderHoursBefore { get; set; } = 24;
    public bool ReminderBySms { get; set; } = true;
    public bool ReminderByEmail { get; set; } = true;

    /// <summary>SMS confirming a booking the minute it is made — on by default, since a customer who got no ping at all and only an email is the exact gap this feature exists to close. Falls back to email the same way the reminder does when a site has no SMS credit.</summary>
    public bool ConfirmBySms { get; set; } = true;

    /// <summary>How payment is collected — bank, cash, or any other local payment available; the manual-collection path.</summary>
    public AssessBookingPaymentHandling PaymentHandling { get; set; }
    /// <summary>
    /// The manual-pay fields are shown to the guest as where to send money when collection is
    /// manual.
    /// </summary>
    public AssessBookingPayoutKind ManualPayKind { get; set; }
    public string? ManualPayProvider { get; set; }
    public string? ManualPayNumber { get; set; }
    public string? ManualPayAccountName { get; set; }
    public string? ManualPayNote { get; set; }

    public bool PaymentReminderEnabled { get; set; } = true;
    /// <summary>
    /// Hours after booking before the unpaid reminder is sent.
    /// </summary>
    public int PaymentReminderHours { get; set; } = 24;

    /// <summary>
    /// Null falls back to whatever text the page shows by default.
    /// </summary>
    public string? ConfirmationMessage { get; set; }
    public string? ContactEmail { get; set; }
    public string? ContactPhone { get; set; }

    /// <summary>Bumped every save that actually changed something (<c>AssessBookingDesignController.Save</c>) — the booking popup's draft notice compares it to the value it last saw to tell "a newer copy has been saved" apart from "still the same one".</summary>
    public int Revision { get; set; }
}
