/*
 * Serves the staff endpoints for bookings. Every action reads or changes data for
 * CurrentOrganizationId. Most actions make one call to one of four services and map the Result to
 * 200 with data or 400 with errors, mostly through Respond. Some deletes return 204, and a
 * single-booking lookup returns 404. Cancel chains three calls: it cancels, then refunds through
 * the payment service if the cancel result asks for it, then reloads the booking for the response.
 * The class needs assess.view, and actions that change data carry assess.author or assess.manage.
 * The class also has a filter named for invalidating the public booking page.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RennoRex.Filters;
using RennoRex.RateLimiting;
using RalleTo.Application.Assess;
using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.Assess;

/// <summary>
/// The staff side of bookings: settings, offers, hours, closures, form fields, the bookings
/// themselves, discounts and SMS credit. Everything here acts on the signed-in organisation.
/// </summary>
[Route("assess/bookings")]
[HasPermission("assess.view")]
[TypeFilter(typeof(InvalidatePublicBookingPageFilter))]
public class AssessBookingsController : AssessScopedControllerBase
{
    /// <summary>
    /// Of these services, _payments is used only by Cancel, to refund a booking after it is
    /// cancelled.
    /// </summary>
    private readonly IAssessBookingService _bookings;
    private readonly IAssessPaymentService _payments;
    private readonly IAssessSmsCreditsService _sms;
    private readonly IAssessBookingDiscountService _discounts;

    public AssessBookingsController(IAssessBookingService bookings, IAssessPaymentService payments, IAssessSmsCreditsService sms, IAssessBookingDiscountService discounts)
    {
        _bookings = bookings;
        _payments = payments;
        _sms = sms;
        _discounts = discounts;
    }

    /// <summary>
    /// Falls back to "Staff" when the Name claim is missing, so refund and discount calls always
    /// receive a non-null name.
    /// </summary>
    private string CurrentUserName => User.FindFirstValue(ClaimTypes.Name) ?? "Staff";

    [HttpGet("overview")]
    public async Task<IActionResult> Overview(CancellationToken cancellationToken)
    {
        var overview = await _bookings.OverviewAsync(CurrentOrganizationId, cancellationToken);
        return Ok(overview);
    }

    /// <summary>
    /// Settings changes are marked assess.manage, while most edits below are marked assess.author.
    /// </summary>
    [HttpPut("settings")]
    [HasPermission("assess.manage")]
    public async Task<IActionResult> SaveSettings(BookingSettingsDto request, CancellationToken cancellationToken)
    {
        var result = await _bookings.SaveSettingsAsync(CurrentOrganizationId, request, cancellationToken);
        return Respond(result);
    }

    // ── availability menu ───────────────────────────────────────────────

    [HttpGet("offers")]
    public async Task<IActionResult> Offers(CancellationToken cancellationToken)
    {
        var offers = await _bookings.OffersAsync(CurrentOrganizationId, cancellationToken);
        return Ok(offers);
    }

    [HttpPost("offers")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> CreateOffer(SaveBookingOfferRequest request, CancellationToken cancellationToken)
    {
        // Passing null as the id makes SaveOfferAsync create an offer. UpdateOffer calls the same
        // method with the route id.
        var result = await _bookings.SaveOfferAsync(CurrentOrganizationId, null, request, cancellationToken);
        return Respond(result);
    }

    [HttpPut("offers/{id:guid}")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> UpdateOffer(Guid id, SaveBookingOfferRequest request, CancellationToken cancellationToken)
    {
        var result = await _bookings.SaveOfferAsync(CurrentOrganizationId, id, request, cancellationToken);
        return Respond(result);
    }

    [HttpDelete("offers/{id:guid}")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> DeleteOffer(Guid id, CancellationToken cancellationToken)
    {
        var result = await _bookings.DeleteOfferAsync(CurrentOrganizationId, id, cancellationToken);
        // A successful delete returns 204 with no body, and a failure returns 400 with errors as
        // elsewhere.
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("offers/reorder")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Reorder(ReorderBookingOffersRequest request, CancellationToken cancellationToken)
    {
        // A null Ids list is replaced with an empty one, so ReorderOffersAsync never receives
        // null.
        var result = await _bookings.ReorderOffersAsync(CurrentOrganizationId, request.Ids ?? new(), cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// Adds a photo to an offer's image reel.
    /// </summary>
    [HttpPost("offers/{id:guid}/images")]
    [HasPermission("assess.author")]
    [RequestSizeLimit(4 * 1024 * 1024)]
    public async Task<IActionResult> AddImage(Guid id, IFormFile file, CancellationToken cancellationToken)
    {
        // file is null when no form part binds to it, and Length is 0 for an empty upload. Both
        // are rejected before any stream is opened.
        if (file is null || file.Length == 0)
        {
            return BadRequest(new { errors = new[] { "Choose an image." } });
        }

        // await using disposes the stream only after AddOfferImageAsync completes, so the service
        // has to finish reading before it returns.
        await using var stream = file.OpenReadStream();
        // The file name, content type and length are the values the client reported, so any check
        // on them happens in the service.
        var result = await _bookings.AddOfferImageAsync(
            CurrentOrganizationId,
            id,
            stream,
            file.FileName,
            file.ContentType,
            file.Length,
            cancellationToken);

        return Respond(result);
    }

    [HttpDelete("offers/{id:guid}/images/{imageId:guid}")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> RemoveImage(Guid id, Guid imageId, CancellationToken cancellationToken)
    {
        // Both the offer id and the image id are passed, so the image is looked up within that
        // offer and organisation.
        var result = await _bookings.RemoveOfferImageAsync(CurrentOrganizationId, id, imageId, cancellationToken);
        return Respond(result);
    }

    // ── opening hours and closures ──────────────────────────────────────

    [HttpGet("hours")]
    public async Task<IActionResult> Hours(CancellationToken cancellationToken)
    {
        var hours = await _bookings.HoursAsync(CurrentOrganizationId, cancellationToken);
        return Ok(hours);
    }

    [HttpPut("hours")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> SaveHours(SaveBookingHoursRequest request, CancellationToken cancellationToken)
    {
        var result = await _bookings.SaveHoursAsync(CurrentOrganizationId, request, cancellationToken);
        return Respond(result);
    }

    [HttpGet("blocks")]
    public async Task<IActionResult> Blocks(CancellationToken cancellationToken)
    {
        var blocks = await _bookings.BlocksAsync(CurrentOrganizationId, cancellationToken);
        return Ok(blocks);
    }

    [HttpPost("blocks")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> AddBlock(AddBookingBlockRequest request, CancellationToken cancellationToken)
    {
        var result = await _bookings.AddBlockAsync(CurrentOrganizationId, request, cancellationToken);
        return Respond(result);
    }

    [HttpDelete("blocks/{id:guid}")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> RemoveBlock(Guid id, CancellationToken cancellationToken)
    {
        var result = await _bookings.RemoveBlockAsync(CurrentOrganizationId, id, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    // ── booking-form fields ─────────────────────────────────────────────

    [HttpGet("fields")]
    public async Task<IActionResult> Fields(CancellationToken cancellationToken)
    {
        var fields = await _bookings.FieldsAsync(CurrentOrganizationId, cancellationToken);
        return Ok(fields);
    }

    [HttpPut("fields")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> SaveFields(SaveBookingFieldsRequest request, CancellationToken cancellationToken)
    {
        var result = await _bookings.SaveFieldsAsync(CurrentOrganizationId, request, cancellationToken);
        return Respond(result);
    }

    // ── bookings ───────────────────────────────────────────────────────

    [HttpGet]
    public async Task<IActionResult> List(
        [FromQuery] DateTimeOffset? from,
        [FromQuery] DateTimeOffset? to,
        [FromQuery] string? status,
        [FromQuery] string? q,
        [FromQuery] int take = 200,
        CancellationToken cancellationToken = default)
    {
        var list = await _bookings.BookingsAsync(CurrentOrganizationId, from, to, status, q, take, cancellationToken);
        return Ok(list);
    }

    [HttpGet("{id:guid}")]
    public async Task<IActionResult> Get(Guid id, CancellationToken cancellationToken)
    {
        var row = await _bookings.BookingAsync(CurrentOrganizationId, id, cancellationToken);
        // Any failure from BookingAsync becomes 404, not the 400 the other lookups return.
        return row.Succeeded ? Ok(row.Data) : NotFound();
    }

    /// <summary>Books a slot on a client's behalf.</summary>
    [HttpPost]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Create(StaffBookingRequest request, CancellationToken cancellationToken)
    {
        var result = await _bookings.CreateByStaffAsync(CurrentOrganizationId, request, cancellationToken);
        return Respond(result);
    }

    [HttpPost("{id:guid}/move")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Move(Guid id, MoveBookingRequest request, CancellationToken cancellationToken)
    {
        var result = await _bookings.MoveByStaffAsync(CurrentOrganizationId, id, request, cancellationToken);
        return Respond(result);
    }

    [HttpPost("{id:guid}/cancel")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Cancel(Guid id, CancelBookingRequest? request, CancellationToken cancellationToken)
    {
        // The body is optional, and a missing one becomes a default CancelBookingRequest.
        var cancelResult = await _bookings.CancelByStaffAsync(CurrentOrganizationId, id, request ?? new CancelBookingRequest(), cancellationToken);
        if (!cancelResult.Succeeded)
        {
            return BadRequest(new { errors = cancelResult.Errors });
        }

        // This assumes a successful cancel result carries Data. Its Refund flag decides whether
        // payments are refunded.
        if (cancelResult.Data!.Refund)
        {
            // This runs only after the cancel has succeeded, with CurrentUserName as the acting
            // name.
            await _payments.RefundBookingPaymentsAsync(CurrentOrganizationId, id, CurrentUserName, cancellationToken);
        }

        // The booking is read again so the response shows its state after the cancel and any
        // refund. If that read fails, Respond returns 400.
        var row = await _bookings.BookingAsync(CurrentOrganizationId, id, cancellationToken);
        return Respond(row);
    }

    [HttpPost("{id:guid}/status")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> SetStatus(Guid id, SetBookingStatusRequest request, CancellationToken cancellationToken)
    {
        // TryParse matches member names case-sensitively and also accepts numeric strings, so "3"
        // parses even if no member has that value. The empty default fails and returns 400.
        if (!Enum.TryParse<AssessBookingStatus>(request.Status, out var status))
        {
            return BadRequest(new { errors = new[] { "Choose a status." } });
        }

        var result = await _bookings.SetStatusAsync(CurrentOrganizationId, id, status, cancellationToken);
        return Respond(result);
    }

    /// <summary>
    /// Records a manual payment against a booking.
    /// </summary>
    [HttpPost("{id:guid}/payment")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> RecordPayment(Guid id, RecordBookingPaymentRequest request, CancellationToken cancellationToken)
    {
        // Only AmountMinor is taken from the request, and it is passed to the service without
        // change.
        var result = await _bookings.RecordPaymentAsync(CurrentOrganizationId, id, request.AmountMinor, cancellationToken);
        return Respond(result);
    }

    [HttpPost("{id:guid}/resend")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Resend(Guid id, CancellationToken cancellationToken)
    {
        var result = await _bookings.ResendAsync(CurrentOrganizationId, id, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    // ── discounts ──────────────────────────────────────────────────────

    [HttpGet("discounts")]
    public async Task<IActionResult> Discounts(CancellationToken cancellationToken)
    {
        var list = await _discounts.ListAsync(CurrentOrganizationId, cancellationToken);
        return Ok(list);
    }

    [HttpGet("discounts/new-code")]
    [HasPermission("assess.author")]
    public IActionResult NewCode() => Ok(new { code = _discounts.GenerateCode() });

    [HttpPost("discounts")]
    [HasPermission("assess.author")]
    [AssessBookingDiscountAdminRateLimit]
    public async Task<IActionResult> CreateDiscount(SaveBookingDiscountRequest request, CancellationToken cancellationToken)
    {
        // The user's name and id go with every discount write, so the service knows who made each
        // change.
        var result = await _discounts.SaveAsync(CurrentOrganizationId, null, request, CurrentUserName, CurrentUserId, cancellationToken);
        return Respond(result);
    }

    [HttpPut("discounts/{id:guid}")]
    [HasPermission("assess.author")]
    [AssessBookingDiscountAdminRateLimit]
    public async Task<IActionResult> UpdateDiscount(Guid id, SaveBookingDiscountRequest request, CancellationToken cancellationToken)
    {
        var result = await _discounts.SaveAsync(CurrentOrganizationId, id, request, CurrentUserName, CurrentUserId, cancellationToken);
        return Respond(result);
    }

    [HttpDelete("discounts/{id:guid}")]
    [HasPermission("assess.author")]
    [AssessBookingDiscountAdminRateLimit]
    public async Task<IActionResult> DeleteDiscount(Guid id, CancellationToken cancellationToken)
    {
        var result = await _discounts.DeleteAsync(CurrentOrganizationId, id, CurrentUserName, CurrentUserId, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// Redemptions need only the class-level assess.view.
    /// </summary>
    [HttpGet("discounts/{id:guid}/redemptions")]
    public async Task<IActionResult> DiscountUses(Guid id, CancellationToken cancellationToken)
    {
        var list = await _discounts.RedemptionsAsync(CurrentOrganizationId, id, cancellationToken);
        return Ok(list);
    }

    // ── SMS credit ─────────────────────────────────────────────────────

    [HttpGet("sms")]
    public async Task<IActionResult> Sms(CancellationToken cancellationToken)
    {
        var status = await _sms.StatusAsync(CurrentOrganizationId, cancellationToken);
        return Ok(status);
    }

    [HttpPost("sms/buy")]
    [HasPermission("assess.manage")]
    public async Task<IActionResult> BuySms(BuySmsRequest request, CancellationToken cancellationToken)
    {
        // Multiplier is passed through unchanged, and buying credit is marked assess.manage like
        // SaveSettings.
        var result = await _sms.BuyAsync(CurrentOrganizationId, request.Multiplier, cancellationToken);
        return Respond(result);
    }

    /// <summary>
    /// This is the shared mapping: success gives 200 with Data, and failure gives 400 with the
    /// errors under an "errors" key.
    /// </summary>
    private IActionResult Respond<T>(Result<T> result) =>
        result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
}

/// <summary>
/// Status defaults to an empty string, so a body without it fails the enum parse in SetStatus and
/// gets "Choose a status.".
/// </summary>
public class SetBookingStatusRequest
{
    public string Status { get; init; } = string.Empty;
}
