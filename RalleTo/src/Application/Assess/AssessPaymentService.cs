/*
 * Starts checkout for four kinds of paid entry: a code for a sitting before its form, a response
 * already submitted under an after-form sitting, an event ticket and a booking slot. Each path
 * first checks state, then builds a pending AssessPayment with a fee split, a random reference and
 * a hashed receipt token. It saves that row, then asks the platform payment gateway for a hosted
 * payment page. The raw receipt token goes back only to the caller and into the gateway callback
 * URL. If the gateway gives no page, the row is marked Failed, and an event place or booking slot
 * is released. Paid booking payments can also be refunded in bulk.
 */
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;
using EvvoRix.Payments;

namespace RalleTo.Application.Assess;

public partial class AssessPaymentService : IAssessPaymentService
{
    public const string TransferPrefix = "ASW";

    /// <summary>
    /// Kept as an expression tree rather than a delegate, so EF Core can translate it inside a
    /// query's Select. AmountMajor divides minor units by 100, so 12550 becomes 125.50.
    /// CanSendWithPaystack is true only for a Requested withdrawal that has a non-empty bank code.
    /// </summary>
    static readonly System.Linq.Expressions.Expression<Func<AssessWithdrawal, AssessWithdrawalDto>> ToWithdrawal = w => new AssessWithdrawalDto
    {
        Id = w.Id,
        OrganizationId = w.OrganizationId,
        AmountMajor = w.AmountMinor / 100m,
        Status = w.Status.ToString(),
        Kind = w.Kind.ToString(),
        BankName = w.BankName,
        AccountNumber = w.AccountNumber,
        AccountName = w.AccountName,
        RequestedByName = w.RequestedByName,
        CanSendWithPaystack = w.Status == AssessWithdrawalStatus.Requested && w.BankCode != "",
        TransferReference = w.TransferReference,
        ReviewedBy = w.ReviewedBy,
        ReviewedAt = w.ReviewedAt,
        Note = w.Note,
        CreatedAt = w.CreatedAt,
    };

    public static readonly TimeSpan HoldAfterPayoutChange = TimeSpan.FromHours(24);

    [GeneratedRegex("^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$")]
    private static partial Regex EmailShape();

    /// <summary>
    /// Written into the gateway metadata as "paymentType", so sitting payments can be told apart
    /// from event, booking and invoice ones by that value.
    /// </summary>
    public const string PaymentType = "assess-sitting";

    public const string EventPaymentType = "assess-event";
    public const string BookingPaymentType = "assess-booking";

    public const string InvoicePaymentType = "assess-invoice";

    const int MaxPendingPerInvoice = 3;

    /// <summary>
    /// StartUnlockAsync counts only unexpired Pending rows for the same sitting and the same
    /// normalised email. With three already waiting, a fourth request gets 429.
    /// </summary>
    const int MaxPendingPerEmail = 3;

    private readonly IApplicationDbContext _db;
    private readonly IAssessSitService _sit;
    private readonly IPlatformPaymentGatewayResolver _gateway;
    private readonly IPaystackTransferService _transfers;
    /// <summary>
    /// The nullable dependencies default to null in the constructor, so anything using them must
    /// allow for their absence.
    /// </summary>
    private readonly IEmailSender? _email;
    private readonly IAssessEventService? _events;
    private readonly IAssessBookingService? _bookings;
    private readonly IAssessInvoiceService? _invoices;
    private readonly ILogger<AssessPaymentService> _logger;
    private readonly IPlatformSmsService? _platformSms;
    private readonly string _baseUrl;
    private readonly string? _adminPhone;
    private readonly string? _adminEmail;

    public AssessPaymentService(
        IApplicationDbContext db,
        IAssessSitService sit,
        IPlatformPaymentGatewayResolver gateway,
        IPaystackTransferService transfers,
        IConfiguration config,
        IEmailSender? email = null,
        IAssessEventService? events = null,
        ILogger<AssessPaymentService>? logger = null,
        IPlatformSmsService? platformSms = null,
        IAssessBookingService? bookings = null,
        IAssessInvoiceService? invoices = null)
    {
        _invoices = invoices;
        _platformSms = platformSms;
        // Either admin setting may be missing from configuration, so both fields may stay null.
        _adminPhone = config["RenvovexDev:PlatformAdminPhone"];
        _adminEmail = config["RenvovexDev:PlatformAdminEmail"];
        _db = db;
        _sit = sit;
        _gateway = gateway;
        _transfers = transfers;
        _email = email;
        _events = events;
        _bookings = bookings;
        _logger = logger!;
        _baseUrl = (config["App:AssessAppBaseUrl"] ?? "https://assess.example").TrimEnd('/');
    }

    /// <summary>Before the form: pay, receive a code, then fill the form. No attempt is
    /// created until the payment confirms, so an abandoned form is never held open.</summary>
    public async Task<SitOutcome<AssessPayStartedDto>> StartUnlockAsync(
        SitRef reference, AssessPayRequest request, CancellationToken cancellationToken = default)
    {
        var sitting = await _sit.FindSittingAsync(reference, cancellationToken);
        // A Draft sitting gets the same 404 as a missing one.
        if (sitting == null || sitting.Status == AssessSittingStatus.Draft)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(404,
                "This sitting is not available. Check the address, or ask the person who shared it.");
        }
        // "is not > 0" also rejects a null price. Only before-form sittings with a positive price
        // that admit by seat code can sell a code here.
        if (sitting.PaymentMode != AssessPaymentMode.BeforeForm
            || sitting.PriceMinor is not > 0
            || sitting.AccessMode != AssessAccessMode.SeatCodes)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(409, "This sitting does not take payment for a code.");
        }

        // A non-null result is the message to show: either the organisation is not taking payments
        // or the sitting is closed.
        var whenClosed = await CheckOpenForPaymentAsync(sitting, cancellationToken);
        if (whenClosed != null)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(409, whenClosed);
        }

        // Name, email and phone come back normalised. These values, not the raw request, are used
        // for the pending count and stored on the payment.
        var who = Validate(request);
        if (who.Error != null)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(400, who.Error);
        }

        var now = DateTimeOffset.UtcNow;
        var waiting = await _db.AssessPayments.CountAsync(
            p => p.SittingId == sitting.Id && p.Email == who.Email && p.Status == AssessPaymentStatus.Pending && p.ExpiresAt > now,
            cancellationToken);
        if (waiting >= MaxPendingPerEmail)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(429,
                "You have several payments waiting already. Finish one, or wait a little before trying again.");
        }

        // Any reason returned by RoomAsync stops the payment with 409 before a row is created.
        var whyNot = await RoomAsync(sitting, cancellationToken);
        if (whyNot != null)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(409, whyNot);
        }

        // The row is saved before the gateway is contacted. A stored payment then exists under the
        // reference sent to the gateway, and a gateway failure can be recorded on it.
        var payment = NewPayment(sitting, who, AssessPaymentMode.BeforeForm, out var token);
        payment.Currency = await CurrencyForAsync(sitting.OrganizationId, cancellationToken);
        _db.AssessPayments.Add(payment);
        await _db.SaveChangesAsync(cancellationToken);

        return await InitializeAsync(payment, sitting, token, cancellationToken);
    }

    /// <summary>After the form: the work is already kept safe under a link they were
    /// given, so nothing is at risk while they pay. If the link has expired, the person
    /// starts again rather than paying for a form that can no longer be submitted.</summary>
    public async Task<SitOutcome<AssessPayStartedDto>> StartSubmitAsync(
        string attemptToken, AssessPayRequest request, CancellationToken cancellationToken = default)
    {
        var attempt = await _sit.FindAttemptAsync(attemptToken, cancellationToken);
        // A voided attempt is treated exactly like a missing one.
        if (attempt == null || attempt.IsVoided)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(404, "We could not find your response.");
        }
        var sitting = attempt.Sitting;
        if (!attempt.AwaitingPayment
            || sitting.PaymentMode != AssessPaymentMode.AfterForm
            || sitting.PriceMinor is not > 0)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(409, "This response is not waiting for a payment.");
        }
        // Only the payments entitlement is checked on this path. Organisation approval status and
        // the sitting's closing time are not consulted, unlike in StartUnlockAsync.
        var taking = await AssessEntitlements.ForAsync(_db, sitting.OrganizationId, cancellationToken);
        if (!taking.Payments)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(409, "This organisation is not taking entries right now.");
        }

        var who = Validate(request);
        if (who.Error != null)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(400, who.Error);
        }

        var now = DateTimeOffset.UtcNow;
        // There can only ever be one live payment for a given piece of work, however many
        // times the link is used, so an earlier one still waiting is expired here.
        var already = await _db.AssessPayments.FirstOrDefaultAsync(
            p => p.AttemptId == attempt.Id && p.Status == AssessPaymentStatus.Pending && p.ExpiresAt > now,
            cancellationToken);
        // The earlier pending row is marked Expired only if it already has a payment URL. That
        // change is saved together with the new row below.
        if (already != null && !string.IsNullOrEmpty(already.PaymentUrl))
        {
            already.Status = AssessPaymentStatus.Expired;
        }

        var payment = NewPayment(sitting, who, AssessPaymentMode.AfterForm, out var token);
        payment.AttemptId = attempt.Id;
        payment.Currency = await CurrencyForAsync(sitting.OrganizationId, cancellationToken);
        _db.AssessPayments.Add(payment);
        await _db.SaveChangesAsync(cancellationToken);

        return await InitializeAsync(payment, sitting, token, cancellationToken);
    }

    /// <summary>
    /// Country may come back null when no organisation row matches. It is passed to
    /// AssessCurrency.CodeFor unchanged.
    /// </summary>
    private async Task<string> CurrencyForAsync(Guid organizationId, CancellationToken cancellationToken)
    {
        var country = await _db.AssessOrganizations.AsNoTracking()
            .Where(o => o.Id == organizationId)
            .Select(o => o.Country)
            .FirstOrDefaultAsync(cancellationToken);
        return AssessCurrency.CodeFor(country);
    }

    /// <summary>
    /// Builds the payment without saving it. The ! on PriceMinor relies on each caller having
    /// already rejected a null or non-positive price.
    /// </summary>
    private AssessPayment NewPayment(
        AssessSitting sitting, (string Name, string Email, string Phone, string? Error) who,
        AssessPaymentMode mode, out string token)
    {
        var amount = sitting.PriceMinor!.Value;
        // Split returns the amount charged, the platform fee and what the organisation is
        // credited. The sitting's OrganisationPaysFee flag decides who bears the fee.
        var (total, fee, credit) = AssessMoney.Split(amount, sitting.OrganisationPaysFee);
        // 24 random bytes give a 48-character lowercase hex token. Only its hash is stored, so the
        // raw value cannot be recovered from the database later.
        token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        var now = DateTimeOffset.UtcNow;
        return new AssessPayment
        {
            OrganizationId = sitting.OrganizationId,
            SittingId = sitting.Id,
            Mode = mode,
            Name = who.Name,
            Email = who.Email,
            Phone = who.Phone,
            AmountMinor = amount,
            FeeMinor = fee,
            TotalMinor = total,
            CreditMinor = credit,
            OrganisationPaidFee = sitting.OrganisationPaysFee,
            Reference = "ASP" + Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator
                .GetBytes(12)).ToLowerInvariant(),
            ReceiptTokenHash = SecureCodeGenerator.Hash(token),
            ExpiresAt = now.Add(AssessMoney.LinkLife),
        };
    }

    private async Task<SitOutcome<AssessPayStartedDto>> InitializeAsync(
        AssessPayment payment, AssessSitting sitting, string token, CancellationToken cancellationToken)
    {
        // Uses the organisation already loaded on the sitting when present. Otherwise it queries
        // the slug, and FirstAsync throws if no organisation matches.
        var orgSlug = sitting.Organization?.Slug ??
            await _db.AssessOrganizations.AsNoTracking()
                .Where(o => o.Id == sitting.OrganizationId).Select(o => o.Slug).FirstAsync(cancellationToken);

        // The gateway is resolved on every call. The customer is charged TotalMinor, not
        // AmountMinor, so any fee passed on is included.
        var result = await (await _gateway.GetAsync(cancellationToken)).InitializeTransactionAsync(
            new PaymentInitializeRequest
            {
                Email = payment.Email,
                Reference = payment.Reference,
                AmountMinor = payment.TotalMinor,
                Metadata = new Dictionary<string, string>
                {
                    ["paymentType"] = PaymentType,
                    ["organizationId"] = payment.OrganizationId.ToString(),
                    ["paymentId"] = payment.Id.ToString(),
                },
                CallbackUrl = $"{_baseUrl}/{orgSlug}/{sitting.Slug}/paid/{token}",
                Currency = payment.Currency,
            },
            cancellationToken);

        // A failed result or a blank URL both count as failure. The row is kept as Failed rather
        // than deleted.
        if (!result.Success || string.IsNullOrWhiteSpace(result.PaymentUrl))
        {
            payment.Status = AssessPaymentStatus.Failed;
            await _db.SaveChangesAsync(cancellationToken);
            return SitOutcome<AssessPayStartedDto>.Fail(502,
                "We could not reach the payment provider. Please try again in a moment.");
        }

        payment.PaymentUrl = result.PaymentUrl;
        await _db.SaveChangesAsync(cancellationToken);
        return SitOutcome<AssessPayStartedDto>.Success(new AssessPayStartedDto
        {
            PaymentUrl = result.PaymentUrl,
            ReceiptToken = token,
        });
    }

    /// <summary>
    /// Lets someone who registered for a paid event take their place once the ticket
    /// has been paid. Creates one payment each time.
    /// </summary>
    public async Task<SitOutcome<AssessPayStartedDto>> StartEventTicketAsync(
        Guid registrationId, CancellationToken cancellationToken = default)
    {
        var reg = await _db.AssessEventRegistrations
            .Include(r => r.TicketType)
            .Include(r => r.Event).ThenInclude(e => e.Organization)
            .FirstOrDefaultAsync(r => r.Id == registrationId, cancellationToken);
        // A registration for a soft-deleted event is treated as not found, even if it is still
        // pending payment.
        if (reg == null || reg.Status != AssessRegistrationStatus.PendingPayment
            || reg.Event.DeletedAt != null)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(404, "We could not find a place waiting to be paid for.");
        }
        // Ticket price times places: 5000 minor units for 3 places gives 15000. A free ticket type
        // yields 0 and is refused with 409.
        var amount = reg.TicketType.PriceMinor * reg.Places;
        if (amount <= 0)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(409, "This ticket does not take payment.");
        }

        // The registrant always pays.
        var (total, fee, credit) = AssessMoney.Split(amount, false);
        var token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        var now = DateTimeOffset.UtcNow;
        var payment = new AssessPayment
        {
            OrganizationId = reg.Event.OrganizationId,
            EventId = reg.EventId,
            EventRegistrationId = reg.Id,
            Mode = AssessPaymentMode.EventTicket,
            Name = reg.Name,
            Email = reg.Email ?? string.Empty,
            Phone = reg.Phone ?? string.Empty,
            AmountMinor = amount,
            FeeMinor = fee,
            TotalMinor = total,
            CreditMinor = credit,
            OrganisationPaidFee = false,
            Currency = AssessCurrency.CodeFor(reg.Event.Organization!.Country),
            Reference = "ASP" + Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator
                .GetBytes(12)).ToLowerInvariant(),
            ReceiptTokenHash = SecureCodeGenerator.Hash(token),
            ExpiresAt = now.Add(AssessMoney.LinkLife),
        };
        _db.AssessPayments.Add(payment);
        await _db.SaveChangesAsync(cancellationToken);

        var orgSlug = reg.Event.Organization.Slug;
        var result = await (await _gateway.GetAsync(cancellationToken)).InitializeTransactionAsync(
            new PaymentInitializeRequest
            {
                Email = payment.Email,
                Reference = payment.Reference,
                AmountMinor = payment.TotalMinor,
                Metadata = new Dictionary<string, string>
                {
                    ["paymentType"] = EventPaymentType,
                    ["organizationId"] = payment.OrganizationId.ToString(),
                    ["paymentId"] = payment.Id.ToString(),
                },
                CallbackUrl = $"{_baseUrl}/events/{orgSlug}/{reg.Event.Slug}/paid/{token}",
                Currency = payment.Currency,
            },
            cancellationToken);

        if (!result.Success || string.IsNullOrWhiteSpace(result.PaymentUrl))
        {
            payment.Status = AssessPaymentStatus.Failed;
            // The place is no longer wanted — release it rather than holding it.
            reg.Status = AssessRegistrationStatus.Cancelled;
            // The same timestamp used for the payment's expiry is recorded as the cancellation
            // time.
            reg.CancelledAt = now;
            await _db.SaveChangesAsync(cancellationToken);
            return SitOutcome<AssessPayStartedDto>.Fail(502, "We could not reach the payment provider. Please try again in a moment.");
        }

        payment.PaymentUrl = result.PaymentUrl;
        await _db.SaveChangesAsync(cancellationToken);
        return SitOutcome<AssessPayStartedDto>.Success(new AssessPayStartedDto
        {
            PaymentUrl = result.PaymentUrl,
            ReceiptToken = token,
        });
    }

    /// <summary>
    /// Lets someone confirm a slot at its booking page once the booking asked for
    /// payment up front. Charges only what the booking has due now.
    /// </summary>
    public async Task<SitOutcome<AssessPayStartedDto>> StartBookingAsync(
        Guid bookingId, CancellationToken cancellationToken = default)
    {
        var booking = await _db.AssessBookings
            .Include(b => b.Organization)
            .FirstOrDefaultAsync(b => b.Id == bookingId, cancellationToken);
        if (booking == null || booking.Status != AssessBookingStatus.PendingPayment)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(404, "We could not find a booking waiting to be paid for.");
        }
        // Only DueNowMinor is charged, so a booking with nothing due now is refused with 409.
        var amount = booking.DueNowMinor;
        if (amount <= 0)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(409, "This booking does not take payment.");
        }

        // The booker always pays.
        var (total, fee, credit) = AssessMoney.Split(amount, false);
        var token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        var now = DateTimeOffset.UtcNow;
        var payment = new AssessPayment
        {
            OrganizationId = booking.OrganizationId,
            BookingId = booking.Id,
            Mode = AssessPaymentMode.BookingPayment,
            Name = booking.Name,
            Email = booking.Email,
            Phone = booking.Phone ?? string.Empty,
            AmountMinor = amount,
            FeeMinor = fee,
            TotalMinor = total,
            CreditMinor = credit,
            OrganisationPaidFee = false,
            Currency = AssessCurrency.CodeFor(booking.Organization!.Country),
            Reference = "ASP" + Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator
                .GetBytes(12)).ToLowerInvariant(),
            ReceiptTokenHash = SecureCodeGenerator.Hash(token),
            ExpiresAt = now.Add(AssessMoney.LinkLife),
        };
        _db.AssessPayments.Add(payment);
        await _db.SaveChangesAsync(cancellationToken);

        var result = await (await _gateway.GetAsync(cancellationToken)).InitializeTransactionAsync(
            new PaymentInitializeRequest
            {
                Email = payment.Email,
                Reference = payment.Reference,
                AmountMinor = payment.TotalMinor,
                Metadata = new Dictionary<string, string>
                {
                    ["paymentType"] = BookingPaymentType,
                    ["organizationId"] = payment.OrganizationId.ToString(),
                    ["paymentId"] = payment.Id.ToString(),
                },
                CallbackUrl = $"{_baseUrl}/book/{booking.Organization.Slug}/paid/{token}",
                Currency = payment.Currency,
            },
            cancellationToken);

        if (!result.Success || string.IsNullOrWhiteSpace(result.PaymentUrl))
        {
            payment.Status = AssessPaymentStatus.Failed;
            // The slot is no longer wanted — release it rather than holding it.
            booking.Status = AssessBookingStatus.Expired;
            booking.HoldExpiresAt = null;
            await AssessBookingDiscountService.ReleaseAsync(_db, booking.Id, cancellationToken);
            await _db.SaveChangesAsync(cancellationToken);
            return SitOutcome<AssessPayStartedDto>.Fail(502, "We could not reach the payment provider. Please try again in a moment.");
        }

        payment.PaymentUrl = result.PaymentUrl;
        await _db.SaveChangesAsync(cancellationToken);
        return SitOutcome<AssessPayStartedDto>.Success(new AssessPayStartedDto
        {
            PaymentUrl = result.PaymentUrl,
            ReceiptToken = token,
        });
    }

    /// <summary>
    /// Refunds every paid payment tied to a booking, one at a time.
    /// Returns how many of the refunds succeeded.
    /// </summary>
    public async Task<int> RefundBookingPaymentsAsync(
        Guid organizationId, Guid bookingId, string by, CancellationToken cancellationToken = default)
    {
        // Only ids are read, without tracking, and the query is scoped to the organisation. Each
        // refund therefore loads its own payment through RefundAsync.
        var paymentIds = await _db.AssessPayments.AsNoTracking()
            .Where(p => p.OrganizationId == organizationId
                && p.BookingId == bookingId
                && p.Status == AssessPaymentStatus.Paid)
            .Select(p => p.Id)
            .ToListAsync(cancellationToken);

        var refunded = 0;
        // Refunds run one after another. A failed refund is not counted but does not stop the
        // rest, so with three paid payments and one failure the result is 2. With no paid payments
        // the result is 0.
        foreach (var paymentId in paymentIds)
        {
            var outcome = await RefundAsync(organizationId, paymentId, by, cancellationToken);
            if (outcome.Succeeded)
            {
                refunded++;
            }
        }
        return refunded;
    }

    /// <summary>
    /// Returns the normalised values alongside the first error found, or a null error when all
    /// three checks pass.
    /// </summary>
    private (string Name, string Email, string Phone, string? Error) Validate(AssessPayRequest request)
    {
        var name = (request.Name ?? string.Empty).Trim();
        var email = (request.Email ?? string.Empty).Trim().ToLowerInvariant();
        // Keeps only the digits, so "+233 24-400-0000" becomes "233244000000".
        var phone = new string((request.Phone ?? string.Empty).Where(char.IsDigit).ToArray());
        // A 12-digit number with country code 233 is rewritten to its local form: "233244000000"
        // becomes "0244000000".
        if (phone.StartsWith("233") && phone.Length == 12)
        {
            phone = "0" + phone[3..];
        }

        if (name.Length < 2 || name.Length > 200)
        {
            return (name, email, phone, "Enter your name.");
        }
        if (email.Length > 256 || !EmailShape().IsMatch(email))
        {
            return (name, email, phone, "Enter a valid email address.");
        }
        // After normalisation, the phone must be exactly ten digits starting with 0. Any other
        // length or international form is rejected.
        if (!Regex.IsMatch(phone, @"^0\d{9}$"))
        {
            return (name, email, phone, "Enter a phone number staff can reach you on, like 0244000000.");
        }
        return (name, email, phone, null);
    }

    private async Task<string?> CheckOpenForPaymentAsync(AssessSitting sitting, CancellationToken cancellationToken)
    {
        // FirstAsync throws if the sitting's organisation row is missing. The plan is included
        // because the entitlement check reads it.
        var org = await _db.AssessOrganizations.AsNoTracking()
            .Include(o => o.AssessPlan)
            .FirstAsync(o => o.Id == sitting.OrganizationId, cancellationToken);
        if (org.Status != AssessOrganizationStatus.Approved
            || !AssessEntitlements.From(org, org.AssessPlan, false).Payments)
        {
            return "This organisation is not taking entries right now.";
        }
        // The status is worked out from the stored status and the opening and closing times at
        // this moment. Only "Closed" blocks payment; any other result lets it continue.
        var effective = AssessSittingService.EffectiveStatus(sitting.Status, sitting.OpensAt, sitting.ClosesAt,
            DateTimeOffset.UtcNow);
        return effective == "Closed" ? "This sitting is closed." : null;
    }
}
