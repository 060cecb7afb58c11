/*
 * Carries the data that passes through the public booking flow: the booking page with its offers,
 * fields and automatic discounts, the open times grouped by day, what a client submits to book,
 * the reply once a booking is made, and the single-booking view reached by token. Every property
 * uses an init setter, so instances are filled once by an object initializer and then left
 * unchanged. Strings and lists start with empty values, so an instance built without them holds
 * empty values rather than null. The nullable properties are the ones a page or booking may lack.
 */
namespace RalleTo.Application.Assess;

// The public page.
public class PublicBookingOfferDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public int DurationMinutes { get; init; }
    /// <summary>
    /// Whole-number amounts held as long. DueNowMinor is carried beside PriceMinor rather than
    /// derived here, so the page shows whatever up-front part it was given.
    /// </summary>
    public long PriceMinor { get; init; }
    /// <summary>
    /// A free string defaulting to "None", the same default BookingOfferDto and
    /// SaveBookingOfferRequest use.
    /// </summary>
    public string PayMode { get; init; } = "None";
    public long DueNowMinor { get; init; }
    public IReadOnlyList<string> Images { get; init; } = Array.Empty<string>();
}

public class PublicBookingPageDto
{
    public string OrganisationName { get; init; } = string.Empty;
    public string OrganisationSlug { get; init; } = string.Empty;
    public string? LogoUrl { get; init; }
    // Wide header image.
    public string? BannerUrl { get; init; }
    // Tints the page's small accents.
    public string? BrandColor { get; init; }
    /// <summary>
    /// These defaults match BookingSettingsDto's ServiceLabel and TimeZone defaults. TimeZone is an
    /// IANA zone id.
    /// </summary>
    public string Currency { get; init; } = "GHS";
    public string ServiceLabel { get; init; } = "Services";
    public string TimeZone { get; init; } = "Africa/Accra";
    /// <summary>
    /// Defaults to false, so a page built without setting it does not allow booking. ClosedReason
    /// stays null unless given.
    /// </summary>
    public bool CanBook { get; init; }
    public string? ClosedReason { get; init; }
    public bool RequirePhone { get; init; }
    /// <summary>
    /// Both default to 0 here, unlike the 12 and 60 in BookingSettingsDto, so a page that never
    /// copies them reports no notice and no advance limit.
    /// </summary>
    public int MinNoticeHours { get; init; }
    public int MaxAdvanceDays { get; init; }
    // Off-platform: payment details captioned here.
    public string PaymentHandling { get; init; } = "Renvovex";
    /// <summary>
    /// Uses the same ManualPayDto block that PublicBookingDto shows on a single booking.
    /// </summary>
    public ManualPayDto? ManualPay { get; init; }
    // Contact card for a booking that can't happen.
    public string? ContactEmail { get; init; }
    public string? ContactPhone { get; init; }
    public IReadOnlyList<PublicAutoDiscountDto> Discounts { get; init; }
        = Array.Empty<PublicAutoDiscountDto>();
    // Every active offer.
    public IReadOnlyList<PublicBookingOfferDto> Offers { get; init; }
        = Array.Empty<PublicBookingOfferDto>();
    /// <summary>
    /// An answer in CreateBookingRequest.Answers names its field by FieldId, which can match one of
    /// these fields' Id values.
    /// </summary>
    public IReadOnlyList<BookingFieldDto> Fields { get; init; } = Array.Empty<BookingFieldDto>();
}

// One day, its open times.
public class PublicSlotDayDto
{
    /// <summary>
    /// The day is a plain string, while each time is a DateTimeOffset that carries its own offset.
    /// </summary>
    public string Date { get; init; } = string.Empty;
    public IReadOnlyList<DateTimeOffset> Times { get; init; } = Array.Empty<DateTimeOffset>();
}

public class PublicSlotsDto
{
    public string TimeZone { get; init; } = "Africa/Accra";
    public int TotalMinutes { get; init; }
    public IReadOnlyList<PublicSlotDayDto> Days { get; init; } = Array.Empty<PublicSlotDayDto>();
}

public class CreateBookingRequest
{
    // One or more account offers.
    public List<Guid> OfferIds { get; init; } = new();
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string? Phone { get; init; }
    /// <summary>
    /// Left unset, this holds DateTimeOffset.MinValue, the default for the struct.
    /// </summary>
    public DateTimeOffset StartsAt { get; init; }
    public string? Note { get; init; }
    /// <summary>
    /// Optional. When it is null, no code was entered.
    /// </summary>
    public string? DiscountCode { get; init; }
    public List<BookingAnswerInput> Answers { get; init; } = new();
    public string? TurnstileToken { get; init; }
}

public class CreatedBookingDto
{
    public Guid BookingId { get; init; }
    /// <summary>
    /// Token, PaymentUrl and ReceiptToken are nullable and may be absent. NeedsPayment defaults to
    /// false.
    /// </summary>
    public string? Token { get; init; }
    public string Status { get; init; } = string.Empty;
    public bool NeedsPayment { get; init; }
    public string? PaymentUrl { get; init; }
    public string? ReceiptToken { get; init; }
}

// The /b/{token} page.
public class PublicBookingDto
{
    public string OrganisationName { get; init; } = string.Empty;
    public string OrganisationSlug { get; init; } = string.Empty;
    public string? LogoUrl { get; init; }
    public string? BannerUrl { get; init; }
    public string? BrandColor { get; init; }
    public string Currency { get; init; } = "GHS";
    public string Code { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    // Line-item breakdown (per-line minor value after discount).
    public IReadOnlyList<BookingLineDto> Lines { get; init; } = Array.Empty<BookingLineDto>();
    public DateTimeOffset StartsAt { get; init; }
    public DateTimeOffset EndsAt { get; init; }
    public string TimeZone { get; init; } = "Africa/Accra";
    /// <summary>
    /// Each amount is held exactly as given. The type checks no relation between subtotal,
    /// discount, total and paid.
    /// </summary>
    public long SubtotalMinor { get; init; }
    public long DiscountMinor { get; init; }
    public string? DiscountLabel { get; init; }
    public long TotalMinor { get; init; }
    public long PaidMinor { get; init; }
    /// <summary>
    /// All three default to false, so an unset view offers no cancel or move.
    /// </summary>
    public bool Upcoming { get; init; }
    public bool CanCancel { get; init; }
    public bool CanReschedule { get; init; }
    // Unpaid ManualPayTransfer bookings: the amount to send.
    public long PaymentDueMinor { get; init; }
    public ManualPayDto? ManualPay { get; init; }
    // Shown as written on cancel/move/book pages. Not an error.
    public string? Notice { get; init; }
    // The organisation's own contact card. Not Renvovex's.
    public string? ContactEmail { get; init; }
    public string? ContactPhone { get; init; }
    // Appended under the booking-received text.
    public string? ConfirmationMessage { get; init; }
}
