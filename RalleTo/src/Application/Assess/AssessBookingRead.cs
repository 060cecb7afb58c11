/*
 * Holds the shapes the staff side reads and saves when setting up bookings: organisation settings,
 * the manual payment block, the dashboard overview, offers with images, weekly windows and blocked
 * periods, custom fields and answers, and booking rows with their priced lines. Requests pair with
 * read shapes, for example SaveBookingOfferRequest with BookingOfferDto and
 * SaveBookingHoursRequest with a list of BookingWindowDto. Settings carry defaults for almost
 * every value, so a new BookingSettingsDto is already usable. AssessBookingOverviewDto mixes init
 * and set properties: limits and Settings are fixed at construction, while counts, flags and
 * PublicUrl can be filled in afterwards.
 */
namespace RalleTo.Application.Assess;

public class BookingSettingsDto
{
    /// <summary>
    /// Defaults to false while most other flags here default to true. Settings built without it
    /// stay closed.
    /// </summary>
    public bool IsOpen { get; init; }
    public string ServiceLabel { get; init; } = "Services";
    public string TimeZone { get; init; } = "Africa/Accra";
    /// <summary>
    /// Defaults are 12 hours of notice, 60 days ahead and a 30-minute slot step.
    /// PublicBookingPageDto does not share these defaults.
    /// </summary>
    public int MinNoticeHours { get; init; } = 12;
    public int MaxAdvanceDays { get; init; } = 60;
    public int SlotStepMinutes { get; init; } = 30;
    public bool RequirePhone { get; init; } = false;
    /// <summary>
    /// Client cancel and reschedule are both allowed by default with a 24-hour cutoff each, and at
    /// most 1 reschedule.
    /// </summary>
    public bool AllowClientCancel { get; init; } = true;
    public int ClientCancelCutoffHours { get; init; } = 24;
    public bool AllowClientReschedule { get; init; } = true;
    public int ClientRescheduleCutoffHours { get; init; } = 24;
    public int MaxClientReschedules { get; init; } = 1;
    /// <summary>
    /// A free string defaulting to "Full". No other value is defined in this type.
    /// </summary>
    public string RefundPolicy { get; init; } = "Full";

    /// <summary>
    /// Reminders start on, sent 24 hours before by both SMS and email.
    /// </summary>
    public bool RemindersEnabled { get; init; } = true;
    public int ReminderHoursBefore { get; init; } = 24;
    public bool ReminderBySms { get; init; } = true;
    public bool ReminderByEmail { get; init; } = true;
    public bool ConfirmBySms { get; init; } = true;
    // Day-before nudge to pay a ManualPayTransfer booking.
    public bool PaymentReminderEnabled { get; init; } = true;
    public int PaymentReminderHours { get; init; } = 24;

    // Paystack = collected online. Renvovex = off-platform (momo + instructions).
    public string PaymentHandling { get; init; } = "Renvovex";

    // MobileMoney | BankTransfer
    public string ManualPayKind { get; init; } = "MobileMoney";
    /// <summary>
    /// Nullable here. ManualPayDto declares Provider, Number and AccountName non-nullable with
    /// empty defaults, so a mapping between them has to supply a value for each.
    /// </summary>
    public string? ManualPayProvider { get; init; }
    public string? ManualPayNumber { get; init; }
    public string? ManualPayAccountName { get; init; }
    public string? ManualPayNote { get; init; }

    public string? ConfirmationMessage { get; init; }
    // The organisation's own contact (not Renvovex's).
    public string? ContactEmail { get; init; }
    public string? ContactPhone { get; init; }
}

// One manual-pay block, shown on the booking page and on a single booking's receipt.
public class ManualPayDto
{
    // MobileMoney | BankTransfer
    public string Kind { get; init; } = "MobileMoney";
    /// <summary>
    /// Empty by default rather than null. Only Note may be null.
    /// </summary>
    public string Provider { get; init; } = string.Empty;
    public string Number { get; init; } = string.Empty;
    public string AccountName { get; init; } = string.Empty;
    public string? Note { get; init; }
}

public class AssessBookingOverviewDto
{
    public bool Enabled { get; init; }
    /// <summary>
    /// Nullable, so "no value" stays distinct from a limit of 0.
    /// </summary>
    public int? MaxOffers { get; init; }
    public int? MaxBookingsPerMonth { get; init; }
    /// <summary>
    /// Public setters, unlike the init-only limits above, so these can be filled in after the
    /// object is built.
    /// </summary>
    public int OfferCount { get; set; }
    public int BookingsThisMonth { get; set; }
    public bool CanTakePayments { get; set; }
    public bool CanCollectPayments { get; set; }
    public int SmsBalance { get; set; }
    // To tell an empty page from a live one, and say what is missing.
    public bool HasHours { get; set; }
    public bool HasActiveOffer { get; set; }
    /// <summary>
    /// Starts as a fresh BookingSettingsDto, so the defaults declared there apply when nothing is
    /// assigned.
    /// </summary>
    public BookingSettingsDto Settings { get; init; } = new();
    public string PublicUrl { get; set; } = string.Empty;
}

public class BookingOfferImageDto
{
    public Guid Id { get; init; }
    public string Url { get; init; } = string.Empty;
}

public class BookingOfferDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public int DurationMinutes { get; init; }
    public int BufferMinutes { get; init; }
    public long PriceMinor { get; init; }
    public string PayMode { get; init; } = "None";
    /// <summary>
    /// DepositKind defaults to "Percent" with DepositValue as a long. DueNowMinor is stored beside
    /// them rather than computed in this type.
    /// </summary>
    public string DepositKind { get; init; } = "Percent";
    public long DepositValue { get; init; }
    public long DueNowMinor { get; init; }
    public bool IsActive { get; init; }
    public int SortOrder { get; init; }
    public IReadOnlyList<BookingOfferImageDto> Images { get; init; } = Array.Empty<BookingOfferImageDto>();
}

public class SaveBookingOfferRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    /// <summary>
    /// The request defaults to 60 minutes and active. BookingOfferDto has no such defaults, so it
    /// reads 0 and false when unset.
    /// </summary>
    public int DurationMinutes { get; init; } = 60;
    public int BufferMinutes { get; init; }
    public long PriceMinor { get; init; }
    public string PayMode { get; init; } = "None";
    public string DepositKind { get; init; } = "Percent";
    public long DepositValue { get; init; }
    public bool IsActive { get; init; } = true;
}

public class ReorderBookingOffersRequest
{
    public List<Guid> Ids { get; init; } = new();
}

public class BookingWindowDto
{
    /// <summary>
    /// Plain ints. The type neither bounds DayOfWeek, StartMinute or EndMinute nor requires the
    /// start to fall before the end.
    /// </summary>
    public int DayOfWeek { get; init; }
    public int StartMinute { get; init; }
    public int EndMinute { get; init; }
}

public class SaveBookingHoursRequest
{
    /// <summary>
    /// The whole set of windows travels in one list.
    /// </summary>
    public List<BookingWindowDto> Windows { get; init; } = new();
}

public class BookingBlockDto
{
    public Guid Id { get; init; }
    public DateTimeOffset StartsAt { get; init; }
    public DateTimeOffset EndsAt { get; init; }
    public string? Reason { get; init; }
}

public class AddBookingBlockRequest
{
    /// <summary>
    /// Both ends are DateTimeOffset values, so each keeps its own offset. Nothing here orders them.
    /// </summary>
    public DateTimeOffset StartsAt { get; init; }
    public DateTimeOffset EndsAt { get; init; }
    public string? Reason { get; init; }
}

public class BookingFieldDto
{
    /// <summary>
    /// Nullable, so the same shape can carry fields that already have an id and fields that do not
    /// yet.
    /// </summary>
    public Guid? Id { get; init; }
    public string Label { get; init; } = string.Empty;
    public string Type { get; init; } = "Text"; // Text|Paragraph|Multi|Choice|Number
    /// <summary>
    /// Empty by default. The listed Type values include Multi and Choice.
    /// </summary>
    public string[] Options { get; init; } = Array.Empty<string>();
    public bool IsRequired { get; init; }
    public string? HelpText { get; init; }
}

public class SaveBookingFieldsRequest
{
    public List<BookingFieldDto> Fields { get; init; } = new();
}

// A priced line as booked: name and the minor value applied.
public class BookingLineDto
{
    public string Name { get; init; } = string.Empty;
    public int DurationMinutes { get; init; }
    public long PriceMinor { get; init; }
    /// <summary>
    /// Per-line discount. BookingRowDto and PublicBookingDto also carry booking-wide totals.
    /// </summary>
    public long DiscountMinor { get; init; }
    // What this line owes now.
    public long DueNowMinor { get; init; }
    public bool IsBookingFee { get; init; }
}

public class BookingAnswerDto
{
    /// <summary>
    /// Stored answers are keyed by label text, whereas BookingAnswerInput points to a field by
    /// FieldId.
    /// </summary>
    public string Label { get; init; } = string.Empty;
    public string Value { get; init; } = string.Empty;
}

public class BookingRowDto
{
    public Guid Id { get; init; }
    public string Code { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public string Source { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string? Phone { get; init; }
    public string? Note { get; init; }
    public DateTimeOffset StartsAt { get; init; }
    public DateTimeOffset EndsAt { get; init; }
    public long SubtotalMinor { get; init; }
    public long DiscountMinor { get; init; }
    public string? DiscountLabel { get; init; }
    public long TotalMinor { get; init; }
    public long DueNowMinor { get; init; }
    public long PaidMinor { get; init; }
    public int RescheduleCount { get; init; }
    public string? CancelReason { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public IReadOnlyList<BookingLineDto> Lines { get; init; } = Array.Empty<BookingLineDto>();
    public IReadOnlyList<BookingAnswerDto> Answers { get; init; } = Array.Empty<BookingAnswerDto>();
    // Open /b/{token} on our own domain. Empty for legacy rows.
    public string ClientUrl { get; init; } = string.Empty;
}

public class BookingListDto
{
    /// <summary>
    /// Held separately from Items, so the count need not equal Items.Count.
    /// </summary>
    public int Total { get; init; }
    public IReadOnlyList<BookingRowDto> Items { get; init; } = Array.Empty<BookingRowDto>();
    public string TimeZone { get; init; } = "Africa/Accra";
}

public class StaffBookingRequest
{
    // One or more: several become one appointment in order.
    public List<Guid> OfferIds { get; init; } = new();
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// Nullable here, while CreateBookingRequest.Email is a non-null string.
    /// </summary>
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public DateTimeOffset StartsAt { get; init; }
    public string? Note { get; init; }
    public List<BookingAnswerInput> Answers { get; init; } = new();
    // Bypass capacity, never min notice / max advance.
    public bool Override { get; init; }
    // Optional discount code, same rules as online.
    public string? DiscountCode { get; init; }
    /// <summary>
    /// Defaults to true, so a staff booking sends messages unless this is turned off.
    /// </summary>
    public bool SendMessages { get; init; } = true;
}

public class BookingAnswerInput
{
    public Guid FieldId { get; init; }
    /// <summary>
    /// Nullable, so an answer can arrive without a value.
    /// </summary>
    public string? Value { get; init; }
}

public class MoveBookingRequest
{
    public DateTimeOffset StartsAt { get; init; }
    /// <summary>
    /// Defaults to false.
    /// </summary>
    public bool Override { get; init; }
}

public class CancelBookingRequest
{
    public string? Reason { get; init; }
    /// <summary>
    /// Defaults to true, so a cancel request that omits Refund asks for a refund.
    /// </summary>
    public bool Refund { get; init; } = true;
}

public class RecordBookingPaymentRequest
{
    /// <summary>
    /// A long with no sign or range limit in this type.
    /// </summary>
    public long AmountMinor { get; init; }
}
