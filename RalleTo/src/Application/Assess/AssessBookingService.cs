/*
 * Stores and checks a business's booking settings, signs public booking links, and works out what
 * a client owes up front for each offer and each booking line. The price helpers are static and
 * build on each other: Discountable and DueNow sit beside DueNowFor, and LineDues applies
 * DueNowFor to every line before raising a too-small total to the charge floor. Settings are read
 * through SettingsAsync, which creates a default row the first time, and SaveSettingsAsync checks
 * every field before writing that tracked row. Cached public pages are keyed by lower-cased slug
 * and dropped by InvalidatePublicAsync.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

public partial class AssessBookingService : IAssessBookingService
{
    public const int MaxImages = 5;
    public const int MaxLines = 10;
    public const int MaxFields = 10;
    public const int MaxBlocks = 200;
    /// <summary>
    /// Prices are in minor units, so this cap is 5,000,000 minor units of the business's currency.
    /// </summary>
    public const long MaxPriceMinor = 5_000_000L;
    /// <summary>
    /// 3 × 1024 × 1024 = 3,145,728 bytes per image.
    /// </summary>
    public const long MaxImageBytes = 3L * 1024 * 1024;
    private const int CodeLength = 8;

    private readonly IApplicationDbContext _db;
    private readonly IAssessSmsCreditsService _sms;
    private readonly IAssessBookingDiscountService _discounts;
    /// <summary>
    /// The email sender, file proxy and cache are optional, so any code that uses them must check
    /// for null first, as InvalidatePublicAsync does with the cache.
    /// </summary>
    private readonly IEmailSender? _email;
    private readonly IFileProxyService? _files;
    private readonly IAppCache? _cache;
    private readonly string _baseUrl;
    private readonly string _secret;
    /// <summary>
    /// Filled on the first read of Key and reused after that, so the secret is checked and derived
    /// only once per service instance.
    /// </summary>
    private byte[]? _key;


    private static string PageKey(string slug) => "assess:book:page:" + slug;

    /// <summary>
    /// Distinct and OrderBy make the key independent of duplicates and order, so the offer ids {b,
    /// a, a} and {a, b} share one cache entry for the same date range.
    /// </summary>
    private static string SlotsKey(string slug, IEnumerable<Guid> offerIds, DateOnly from, DateOnly to)
        => $"assess:book:slots:{slug}:{string.Join(',', offerIds.Distinct().OrderBy(i => i))}:{from:yyyyMMdd}:{to:yyyyMMdd}";

    /// Drops a business's cached booking page, so a setting, a new service or a
    /// re-ordering shows to clients at once.
    public async Task InvalidatePublicAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        // Without a cache nothing was stored, so there is nothing to drop and no need to query the
        // database.
        if (_cache is null) return;

        var slug = await _db.AssessOrganizations.AsNoTracking()
            .Where(o => o.Id == organizationId)
            .Select(o => o.Slug)
            .FirstOrDefaultAsync(cancellationToken);

        // The key is built from the lower-cased slug, so only an entry stored under that
        // lower-case form is removed. An organization id with no row gives a null slug and does
        // nothing.
        if (slug is not null) await _cache.RemoveAsync(PageKey(slug.ToLowerInvariant()), cancellationToken);
    }

    public AssessBookingService(IApplicationDbContext db, IConfiguration config,
        IAssessSmsCreditsService sms, IAssessBookingDiscountService discounts,
        IEmailSender? email = null, IFileProxyService? files = null, IAppCache? cache = null)
    {
        _db = db;
        _sms = sms;
        _discounts = discounts;
        _email = email;
        _files = files;
        _cache = cache;
        // The trailing slash is trimmed so that BuildBookingUrl's "/book/b/" join always gives a
        // single slash.
        _baseUrl = (config["App:AssessAppBaseUrl"] ?? "https://assess.renvovex.example").TrimEnd('/');
        var secret = config["Assess:TicketSecret"];
        // The `!` only silences the compiler. If both settings are missing, _secret is null and
        // the failure shows up later, as the InvalidOperationException from Key when the first
        // link is built, not here in the constructor.
        _secret = string.IsNullOrEmpty(secret) ? config["JwtSettings:SigningKey"]! : secret;
    }

    /// HMAC key for the public booking links. So links stay valid if the signing key
    /// rotates, `Assess:TicketSecret` can be set independently of the JWT signing
    /// key. Without it the HMAC key falls back to `JwtSettings:SigningKey`.
    private byte[] Key
    {
        get
        {
            if (_key is not null) return _key;
            // Rejects a null, blank, placeholder or short secret. This check runs on every read
            // until a key has been derived, because a failed read leaves _key null.
            if (string.IsNullOrWhiteSpace(_secret) || _secret == "###" || _secret.Length < 16)
                throw new InvalidOperationException(
                    "Set Assess:TicketSecret (or JwtSettings:SigningKey) to a secret of at least 16 characters to sign booking links.");
            return _key = AssessBookingToken.DeriveKey(_secret);
        }
    }

    public string BuildBookingUrl(Guid bookingId)
        => _baseUrl + "/book/b/" + AssessBookingToken.Make(bookingId, Key);

    /// The part of an offer's price that a voucher, a partner or a deal can discount. The booking
    /// fee is a service charge, not part of what is being paid for, so none of it is discountable.
    public static long Discountable(AssessBookingOffer offer) =>
        offer.PayMode == AssessBookingPayMode.BookingFee ? 0 : offer.PriceMinor;

    /// <summary>
    /// Uses the list price with no discount. The offer DTO shows this value as DueNowMinor.
    /// </summary>
    public static long DueNow(AssessBookingOffer offer) => DueNowFor(offer, offer.PriceMinor);

    /// How much a client pays up front for an offer whose effective price is `effective` rather
    /// than its list price — `effective` already net of any discount. A deposit is worked out from
    /// the amount the client is actually paying; capping it at the list-price deposit would collect
    /// a deposit larger than the discounted price.
    public static long DueNowFor(AssessBookingOffer offer, long effectivePriceMinor)
    {
        // A line that is fully discounted, or discounted below zero, owes nothing, whatever its
        // pay mode.
        if (effectivePriceMinor <= 0) return 0;
        return offer.PayMode switch
        {
            AssessBookingPayMode.Deposit => Math.Min(effectivePriceMinor, offer.DepositKind == AssessBookingDepositKind.Fixed
                ? Math.Max(0, offer.DepositValue)
                : (effectivePriceMinor * Math.Clamp(offer.DepositValue, 0, 100) + 99) / 100),
            AssessBookingPayMode.Full or AssessBookingPayMode.BookingFee => effectivePriceMinor,
            _ => 0,
        };
    }

    /// What each line owes up front, in the order given. A line that discounts to free owes nothing.
    public static long[] LineDues(IReadOnlyList<AssessBookingOffer> ordered, IReadOnlyList<long> discountPerLine,
        bool organiserCollects, long minChargeMinor = 100)
    {
        // discountPerLine is indexed in step with ordered, so it must hold one entry per offer in
        // the same order.
        var dues = new long[ordered.Count];
        for (var i = 0; i < ordered.Count; i++)
            dues[i] = DueNowFor(ordered[i], ordered[i].PriceMinor - discountPerLine[i]);

        var total = dues.Sum();

        // A charge under the platform floor cannot be collected at all, not online and not by MoMo.
        if (organiserCollects || total <= 0 || total >= minChargeMinor) return dues;

        // The client owes nothing at all, so the booking simply stands.
        if (ordered.Select((o, i) => o.PriceMinor - discountPerLine[i]).Sum() < minChargeMinor)
            return new long[ordered.Count];

        // They owe something, only less than we can take through the provider, so the fee is sized
        // up to the floor rather than sent through as a charge we would only refuse.
        var first = Array.FindIndex(dues, d => d > 0);
        // Example with a floor of 100: two 10% deposits on 300 and 200 give dues of 30 and 20, a
        // total of 50. The prices add up to 500, so the first line is raised by 50 to 80 and the
        // dues become 80 and 20. Since total > 0 here, some line owes more than zero and first is
        // a valid index.
        dues[first] += minChargeMinor - total;
        return dues;
    }

    private async Task<AssessBookingSettings> SettingsAsync(Guid organizationId, bool track, CancellationToken ct)
    {
        // track decides whether the caller gets an entity that SaveChangesAsync will persist
        // (SaveSettingsAsync passes true) or a read-only copy.
        var q = _db.AssessBookingSettings.AsQueryable();
        if (!track) q = q.AsNoTracking();
        var settings = await q.FirstOrDefaultAsync(s => s.OrganizationId == organizationId, ct);
        if (settings is not null) return settings;

        // The first read for an organization creates its settings with the entity's defaults, so
        // callers never see a missing row.
        var row = new AssessBookingSettings { OrganizationId = organizationId };
        _db.AssessBookingSettings.Add(row);
        try { await _db.SaveChangesAsync(ct); }
        // A parallel request created it first; the unsaved row stops being tracked, so later saves are not affected.
        catch (DbUpdateException) { _db.AssessBookingSettings.Remove(row); }

        q = _db.AssessBookingSettings.AsQueryable();
        if (!track) q = q.AsNoTracking();
        // The query runs again, not returning row, so that after a lost race the caller gets the
        // row the other request stored. FirstAsync throws if neither insert stuck.
        return await q.FirstAsync(s => s.OrganizationId == organizationId, ct);
    }

    private static BookingSettingsDto ToDto(AssessBookingSettings s) => new()
    {
        ServiceLabel = s.ServiceLabel,
        IsOpen = s.IsOpen,
        TimeZone = s.TimeZone,
        MinNoticeHours = s.MinNoticeHours,
        MaxAdvanceDays = s.MaxAdvanceDays,
        SlotStepMinutes = s.SlotStepMinutes,
        AllowClientCancel = s.AllowClientCancel,
        ClientCancelCutoffHours = s.ClientCancelCutoffHours,
        AllowClientReschedule = s.AllowClientReschedule,
        ClientRescheduleCutoffHours = s.ClientRescheduleCutoffHours,
        MaxClientReschedules = s.MaxClientReschedules,
        RefundPolicy = s.RefundPolicy.ToString(),
        RemindersEnabled = s.RemindersEnabled,
        ReminderHoursBefore = s.ReminderHoursBefore,
        ReminderBySms = s.ReminderBySms,
        ReminderByEmail = s.ReminderByEmail,
        ConfirmBySms = s.ConfirmBySms,
        RequirePhone = s.RequirePhone,
        ConfirmationMessage = s.ConfirmationMessage,
        ContactEmail = s.ContactEmail,
        ContactPhone = s.ContactPhone,
        PaymentReminderEnabled = s.PaymentReminderEnabled,
        PaymentReminderHours = s.PaymentReminderHours,
        PaymentHandling = s.PaymentHandling.ToString(),
        ManualPayKind = s.ManualPayKind.ToString(),
        ManualPayProvider = s.ManualPayProvider,
        ManualPayNumber = s.ManualPayNumber,
        ManualPayAccountName = s.ManualPayAccountName,
        ManualPayNote = s.ManualPayNote,
    };

    /// Only when the organiser takes the payment, and only when every part of the destination is
    /// filled in, a client is never told to pay an account that cannot take it.
    private static bool ManualReady(AssessBookingSettings s) =>
        s.PaymentHandling == AssessBookingPaymentHandling.Organiser &&
        !string.IsNullOrWhiteSpace(s.ManualPayProvider) &&
        !string.IsNullOrWhiteSpace(s.ManualPayNumber) &&
        !string.IsNullOrWhiteSpace(s.ManualPayAccountName);

    /// <summary>
    /// Returns null unless ManualReady holds, so the client gets no half-filled payment
    /// destination.
    /// </summary>
    private static ManualPayDto? ManualPayOf(AssessBookingSettings s) =>
        ManualReady(s)
            ? new ManualPayDto
            {
                Kind = s.ManualPayKind.ToString(),
                Provider = s.ManualPayProvider,
                Number = s.ManualPayNumber,
                AccountName = s.ManualPayAccountName,
                Note = s.ManualPayNote,
            }
            : null;

    /// What the client is told to do about the balance on a booking.
    private static string PayInstructions(AssessBookingSettings s, AssessBooking b, string country)
    {
        // Clamped at zero, so an overpaid booking reads as owing nothing and never as a negative
        // amount.
        var owing = Math.Max(0, b.DueNowMinor - b.PaidMinor);
        var kind = s.ManualPayKind == AssessBookingPayoutKind.Bank ? "bank account" : "mobile money number";
        var text = $"Please pay {Money(owing, country)} to {s.ManualPayProvider} {kind} {s.ManualPayNumber} (name on the account: {s.ManualPayAccountName}). " +
                   $"Use your booking code {b.Code} or your name as the payment reference.";
        // The organiser's own note goes on a new line only when it holds text.
        return string.IsNullOrWhiteSpace(s.ManualPayNote) ? text : text + "\n" + s.ManualPayNote;
    }

    public async Task<Result<BookingSettingsDto>> SaveSettingsAsync(Guid organizationId, BookingSettingsDto r,
        CancellationToken cancellationToken = default)
    {
        var label = (r.ServiceLabel ?? string.Empty).Trim();
        // The label is trimmed first, so a label of only spaces counts as empty and is rejected
        // just like one over 30 characters.
        if (label.Length is > 30 or 0)
            return Result<BookingSettingsDto>.Failure("Give what you sell a name of 30 characters or fewer, like Services or Packages.");
        if (!AssessBookingSlots.IsKnownZone(r.TimeZone))
            return Result<BookingSettingsDto>.Failure("That time zone is not recognised. Use a name like Africa/Accra.");
        if (r.MinNoticeHours is < 0 or > 24 * 30)
            return Result<BookingSettingsDto>.Failure("The minimum notice must be between 0 and 720 hours.");
        if (r.MaxAdvanceDays is < 1 or > 365)
            return Result<BookingSettingsDto>.Failure("Clients can book between 1 and 365 days ahead.");
        // Only these steps are accepted. Any other value, 25 for example, fails.
        if (r.SlotStepMinutes is not (5 or 10 or 15 or 20 or 30 or 45 or 60 or 90 or 120))
            return Result<BookingSettingsDto>.Failure("Choose a step of 5, 10, 15, 20, 30, 45, 60, 90 or 120 minutes.");
        if (r.ClientCancelCutoffHours is < 0 or > 24 * 30 || r.ClientRescheduleCutoffHours is < 0 or > 24 * 30)
            return Result<BookingSettingsDto>.Failure("A cutoff must be between 0 and 720 hours.");
        if (r.MaxClientReschedules is < 0 or > 10)
            return Result<BookingSettingsDto>.Failure("A client can move a booking between 0 and 10 times.");
        if (r.ReminderHoursBefore is < 1 or > 72)
            return Result<BookingSettingsDto>.Failure("Send the reminder between 1 and 72 hours before.");
        // Enum.TryParse is case-sensitive here, so the string must match a member name exactly,
        // and it also accepts numeric strings.
        if (!Enum.TryParse<AssessBookingRefundPolicy>(r.RefundPolicy, out var policy))
            return Result<BookingSettingsDto>.Failure("Choose a refund policy.");

        var email = Clean(r.ContactEmail);
        // A null from Clean counts as "not given" and skips the check. The same pattern holds for
        // the phone, the message and the payment fields below.
        if (email is not null && (email.Length > 256 || !EmailPattern.IsMatch(email)))
            return Result<BookingSettingsDto>.Failure("The contact email is not valid.");
        var phone = Clean(r.ContactPhone);
        if (phone is not null && phone.Length > 30)
            return Result<BookingSettingsDto>.Failure("The contact phone is too long.");
        var message = Clean(r.ConfirmationMessage);
        if (message is not null && message.Length > 1000)
            return Result<BookingSettingsDto>.Failure("Keep the confirmation message under 1000 characters.");

        if (r.PaymentReminderHours is < 1 or > 24 * 7)
            return Result<BookingSettingsDto>.Failure("Remind clients to pay between 1 and 168 hours after they book.");
        if (!Enum.TryParse<AssessBookingPaymentHandling>(r.PaymentHandling, out var handling))
            return Result<BookingSettingsDto>.Failure("Choose who collects the payments.");
        if (!Enum.TryParse<AssessBookingPayoutKind>(r.ManualPayKind, out var payoutKind))
            return Result<BookingSettingsDto>.Failure("Choose mobile money or bank.");

        var payProvider = Clean(r.ManualPayProvider);
        var payNumber = Clean(r.ManualPayNumber);
        var payName = Clean(r.ManualPayAccountName);
        var payNote = Clean(r.ManualPayNote);
        // These length caps apply whatever the payment handling, so a platform-collected setup may
        // still keep saved manual details.
        if ((payProvider?.Length ?? 0) > 60 || (payNumber?.Length ?? 0) > 40 || (payName?.Length ?? 0) > 120 || (payNote?.Length ?? 0) > 300)
            return Result<BookingSettingsDto>.Failure("The payment details are too long.");

        // The manual payment details are required only when the organiser collects, which matches
        // what ManualReady later asks for before showing them.
        if (handling == AssessBookingPaymentHandling.Organiser)
        {
            if (payProvider is null)
                return Result<BookingSettingsDto>.Failure(payoutKind == AssessBookingPayoutKind.Bank
                    ? "Enter the bank name."
                    : "Enter the mobile money network, like MTN MOMO.");
            // The number needs at least six digits and may hold only digits, spaces, hyphens, plus
            // signs and parentheses: "12 34-56" passes, while "12345" and "12a456" fail.
            if (payNumber is null || payNumber.Count(char.IsDigit) < 6 || !Regex.IsMatch(payNumber, @"^[0-9 \-+()]+$"))
                return Result<BookingSettingsDto>.Failure(payoutKind == AssessBookingPayoutKind.Bank
                    ? "Enter the account number, digits only."
                    : "Enter the mobile money number, digits only.");
            if (payName is null)
                return Result<BookingSettingsDto>.Failure("Enter the name on that account.");
        }

        // These checks run only when opening the page. Closing it, or saving while it is closed,
        // needs no plan, hours or offers.
        if (r.IsOpen)
        {
            var gate = await AssessEntitlements.ForAsync(_db, organizationId, cancellationToken);
            if (!gate.Bookings)
                return Result<BookingSettingsDto>.Failure(gate.Say(
                    "Your plan does not include Bookings.", "Bookings are"));

            if (!await _db.AssessBookingHours.AnyAsync(h => h.OrganizationId == organizationId, cancellationToken))
                return Result<BookingSettingsDto>.Failure("Set the hours you take bookings in before opening the page.");
            // Only offers that are not soft-deleted and are active count toward opening.
            if (!await _db.AssessBookingOffers.AnyAsync(o => o.OrganizationId == organizationId && o.DeletedAt == null && o.IsActive, cancellationToken))
                return Result<BookingSettingsDto>.Failure("Add at least one active service before opening the page.");
        }

        // Every check has passed before this point, so a failed request never creates or changes
        // the settings row.
        var settings = await SettingsAsync(organizationId, true, cancellationToken);
        settings.ServiceLabel = label;
        settings.IsOpen = r.IsOpen;
        settings.TimeZone = r.TimeZone;
        settings.MinNoticeHours = r.MinNoticeHours;
        settings.MaxAdvanceDays = r.MaxAdvanceDays;
        settings.SlotStepMinutes = r.SlotStepMinutes;
        settings.AllowClientCancel = r.AllowClientCancel;
        settings.ClientCancelCutoffHours = r.ClientCancelCutoffHours;
        settings.AllowClientReschedule = r.AllowClientReschedule;
        settings.ClientRescheduleCutoffHours = r.ClientRescheduleCutoffHours;
        settings.MaxClientReschedules = r.MaxClientReschedules;
        settings.RefundPolicy = policy;
        settings.RemindersEnabled = r.RemindersEnabled;
        settings.ReminderHoursBefore = r.ReminderHoursBefore;
        settings.ReminderBySms = r.ReminderBySms;
        settings.ReminderByEmail = r.ReminderByEmail;
        settings.ConfirmBySms = r.ConfirmBySms;
        settings.RequirePhone = r.RequirePhone;
        settings.ConfirmationMessage = message;
        settings.ContactEmail = email;
        settings.ContactPhone = phone;
        settings.PaymentReminderEnabled = r.PaymentReminderEnabled;
        settings.PaymentReminderHours = r.PaymentReminderHours;
        settings.PaymentHandling = handling;
        settings.ManualPayKind = payoutKind;
        settings.ManualPayProvider = payProvider;
        settings.ManualPayNumber = payNumber;
        settings.ManualPayAccountName = payName;
        settings.ManualPayNote = payNote;
        settings.UpdatedAt = DateTimeOffset.UtcNow;
        // Writes the tracked row loaded above. A default row created by SettingsAsync was already
        // inserted there, so this is an update.
        await _db.SaveChangesAsync(cancellationToken);
        // The DTO is built from the saved entity, so it shows the trimmed and cleaned values, not
        // the raw request.
        return Result<BookingSettingsDto>.Success(ToDto(settings));
    }

    private static BookingOfferDto ToDto(AssessBookingOffer o) => new()
    {
        Id = o.Id,
        Name = o.Name,
        Description = o.Description,
        DurationMinutes = o.DurationMinutes,
        BufferMinutes = o.BufferMinutes,
        PriceMinor = o.PriceMinor,
        PayMode = o.PayMode.ToString(),
        DepositKind = o.DepositKind.ToString(),
        DepositValue = o.DepositValue,
        DueNowMinor = DueNow(o),
        IsActive = o.IsActive,
        SortOrder = o.SortOrder,
        Images = o.Images
            .DistinctBy(i => i.Id)
            .OrderBy(i => i.SortOrder)
            .Select(i => new BookingOfferImageDto { Id = i.Id, Url = i.Url })
            .ToList(),
    };
}
