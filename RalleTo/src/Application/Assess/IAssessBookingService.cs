using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>
/// The public booking flow — settings, the bookable catalogue (offers), recurring hours,
/// blocked ranges and the booking records. The methods taking an organisation name or a token
/// serve the public page; everything else is the organisation's own.
/// </summary>
public interface IAssessBookingService
{
    /// <summary>
    /// The booking settings and setup as the organisation sees them.
    /// </summary>
    Task<AssessBookingOverviewDto> OverviewAsync(
        Guid organizationId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a failed result instead of saving when the settings are refused.
    /// </summary>
    Task<Result<BookingSettingsDto>> SaveSettingsAsync(
        Guid organizationId,
        BookingSettingsDto request,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<BookingOfferDto>> OffersAsync(
        Guid organizationId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A null id adds a new offer; a set id edits the existing one.
    /// </summary>
    Task<Result<BookingOfferDto>> SaveOfferAsync(
        Guid organizationId,
        Guid? id,
        SaveBookingOfferRequest request,
        CancellationToken cancellationToken = default);

    Task<Result> DeleteOfferAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>Rewrites the presented order from the given order.</summary>
    Task<Result> ReorderOffersAsync(
        Guid organizationId,
        IReadOnlyList<Guid> ids,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The image arrives as a stream with its declared length and type, and the updated offer comes
    /// back on success.
    /// </summary>
    Task<Result<BookingOfferDto>> AddOfferImageAsync(
        Guid organizationId,
        Guid id,
        Stream content,
        string fileName,
        string? contentType,
        long length,
        CancellationToken cancellationToken = default);

    Task<Result<BookingOfferDto>> RemoveOfferImageAsync(
        Guid organizationId,
        Guid id,
        Guid imageId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The recurring weekly hours that slots are built from.
    /// </summary>
    Task<IReadOnlyList<BookingWindowDto>> HoursAsync(
        Guid organizationId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the whole set of hours and returns what was stored.
    /// </summary>
    Task<Result<IReadOnlyList<BookingWindowDto>>> SaveHoursAsync(
        Guid organizationId,
        SaveBookingHoursRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Date ranges closed to booking on top of the weekly hours.
    /// </summary>
    Task<IReadOnlyList<BookingBlockDto>> BlocksAsync(
        Guid organizationId,
        CancellationToken cancellationToken = default);

    Task<Result<BookingBlockDto>> AddBlockAsync(
        Guid organizationId,
        AddBookingBlockRequest request,
        CancellationToken cancellationToken = default);

    Task<Result> RemoveBlockAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The extra questions the public form asks a client.
    /// </summary>
    Task<IReadOnlyList<BookingFieldDto>> FieldsAsync(
        Guid organizationId,
        CancellationToken cancellationToken = default);

    Task<Result<IReadOnlyList<BookingFieldDto>>> SaveFieldsAsync(
        Guid organizationId,
        SaveBookingFieldsRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Filters are optional; null bounds, status or query leave that filter off, and take caps the
    /// row count.
    /// </summary>
    Task<BookingListDto> BookingsAsync(
        Guid organizationId,
        DateTimeOffset? from,
        DateTimeOffset? to,
        string? status,
        string? query,
        int take,
        CancellationToken cancellationToken = default);

    Task<Result<BookingRowDto>> BookingAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a booking on behalf of a client who got in touch another way.
    /// </summary>
    Task<Result<BookingRowDto>> CreateByStaffAsync(
        Guid organizationId,
        StaffBookingRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>Moves a booking to a new date and time.</summary>
    Task<Result<BookingRowDto>> MoveByStaffAsync(
        Guid organizationId,
        Guid id,
        MoveBookingRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>Cancels a booking on the organisation's say-so.</summary>
    Task<Result<BookingCancelOutcome>> CancelByStaffAsync(
        Guid organizationId,
        Guid id,
        CancelBookingRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the status directly, unlike the move and cancel calls that go through their own rules.
    /// </summary>
    Task<Result<BookingRowDto>> SetStatusAsync(
        Guid organizationId,
        Guid id,
        AssessBookingStatus status,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The amount is in minor units, so 1250 stands for 12.50 in a two-decimal currency.
    /// </summary>
    Task<Result<BookingRowDto>> RecordPaymentAsync(
        Guid organizationId,
        Guid id,
        long amountMinor,
        CancellationToken cancellationToken = default);

    /// <summary>Sends a fresh confirmation email.</summary>
    Task<Result> ResendAsync(
        Guid organizationId,
        Guid id,
        CancellationToken cancellationToken = default);

    // ── public booking flow (no auth) — organisation is the platform subdomain or a custom domain ──

    Task<SitOutcome<PublicBookingPageDto>> PageAsync(
        string organisation,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The bookable days and start times for one or more selected offers.
    /// </summary>
    Task<SitOutcome<PublicSlotsDto>> SlotsAsync(
        string organisation,
        IReadOnlyList<Guid> offerIds,
        DateOnly from,
        DateOnly to,
        CancellationToken cancellationToken = default);

    /// <summary>Drops the cached public page — called after an edit that changes what visitors see.</summary>
    Task InvalidatePublicAsync(
        Guid organizationId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Identifies the organisation by name instead of by id because the caller is an anonymous
    /// visitor.
    /// </summary>
    Task<SitOutcome<CreatedBookingDto>> CreateAsync(
        string organisation,
        CreateBookingRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>What the chosen offers come to with the visitor's discount — for the summary before the booking is taken.</summary>
    Task<SitOutcome<DiscountPreviewDto>> PreviewDiscountAsync(
        string organisation,
        DiscountCheckRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The token in the client's link stands in for sign-in on these calls.
    /// </summary>
    Task<SitOutcome<PublicBookingDto>> ByTokenAsync(
        string token,
        CancellationToken cancellationToken = default);

    /// <summary>The slots still open for one of the client's own bookings.</summary>
    Task<SitOutcome<PublicSlotsDto>> SlotsForBookingAsync(
        string token,
        DateOnly from,
        DateOnly to,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Moves the booking of the token holder to a new start time.
    /// </summary>
    Task<SitOutcome<PublicBookingDto>> RescheduleAsync(
        string token,
        DateTimeOffset startsAt,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Cancels the booking of the token holder; the outcome says what happened.
    /// </summary>
    Task<SitOutcome<BookingCancelOutcome>> CancelByClientAsync(
        string token,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The link a client uses to reach their own booking.
    /// </summary>
    string BuildBookingUrl(Guid bookingId);

    /// <summary>Sends the confirmation once payment clears.</summary>
    Task SendPaidConfirmationAsync(
        Guid bookingId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns how many reminders went out, so a scheduled job can report its work.
    /// </summary>
    Task<int> SendDueRemindersAsync(
        CancellationToken cancellationToken = default);

    /// <summary>Nudges the bookings still waiting on payment.</summary>
    Task<int> SendPaymentRemindersAsync(
        CancellationToken cancellationToken = default);

    /// <summary>Frees the holds of unpaid bookings.</summary>
    Task<int> ExpireHoldsAsync(
        CancellationToken cancellationToken = default);
}
