/*
 * Manages a salon's booking discounts: the admin side lists, saves, soft-deletes and shows the
 * redemptions of discounts, and the booking side lists automatic discounts and picks the one
 * discount that applies to a basket. Every method works through the shared database context, and
 * amounts are whole minor units formatted in the organisation's currency. Usage is always counted
 * from redemption rows whose ReversedAt is null, so ReleaseAsync frees a use by stamping that
 * field. ReleaseAsync does not save, so its caller must call SaveChangesAsync afterwards.
 * SaveAsync enforces the limits that ResolveAsync then relies on when it checks caps and
 * per-client counts.
 */
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public class AssessBookingDiscountService : IAssessBookingDiscountService
{
    /// <summary>
    /// Context used for both the read-only queries and the tracked edits; SaveAsync and DeleteAsync
    /// write through it.
    /// </summary>
    private readonly IApplicationDbContext _db;

    public AssessBookingDiscountService(IApplicationDbContext db) => _db = db;

    // ----- Code generation -------------------------------------------------

    private static string Money(long minor, string currency) => AssessCurrency.Format(minor, currency);

    /// <summary>
    /// Looks up the organisation's currency code, which each method that formats money needs before
    /// it builds text.
    /// </summary>
    private async Task<string> CurrencyAsync(Guid organizationId, CancellationToken cancellationToken)
        => (await AssessCurrency.ForOrganizationAsync(_db, organizationId, cancellationToken)).Code;

    /// <summary>
    /// Builds an 8-character code from a 31-symbol alphabet, giving 31^8, about 8.5 × 10^11,
    /// possible codes. It does not check for clashes; SaveAsync rejects a code already used by a
    /// live discount of the same organisation.
    /// </summary>
    public string GenerateCode()
    {
        // No 0/1/I/L/O so a code read out on the phone still works.
        const string alphabet = "ABCDEFGHJKMNPQRSTUVWXYZ23456789";
        var chars = new char[8];
        for (var i = 0; i < chars.Length; i++)
            chars[i] = alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)];
        return new string(chars);
    }

    // ----- Salon admin -----------------------------------------------------

    public async Task<IReadOnlyList<BookingDiscountDto>> ListAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        // Fetched once here so every row's summary uses the same currency.
        var currency = await CurrencyAsync(organizationId, cancellationToken);

        // Soft-deleted discounts are left out, and Offers is loaded so each row can list its
        // service ids.
        var discounts = await _db.AssessBookingDiscounts.AsNoTracking()
            .Include(d => d.Offers)
            .Where(d => d.OrganizationId == organizationId && d.DeletedAt == null)
            .OrderByDescending(d => d.CreatedAt)
            .ToListAsync(cancellationToken);

        // One grouped query gives the use count and total discounted amount for every discount in
        // the organisation. Reversed redemptions are left out, so released bookings do not count.
        var uses = await _db.AssessBookingDiscountRedemptions.AsNoTracking()
            .Where(r => r.OrganizationId == organizationId && r.ReversedAt == null)
            .GroupBy(r => r.DiscountId)
            .Select(g => new { Id = g.Key, Count = g.Count(), Total = g.Sum(r => r.AmountMinor) })
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        return discounts.Select(d =>
        {
            // A discount that was never redeemed has no entry, so u stays null and both figures
            // fall back to 0.
            uses.TryGetValue(d.Id, out var u);
            return ToDto(d, u?.Count ?? 0, u?.Total ?? 0, currency);
        }).ToList();
    }

    /// <summary>
    /// The state checks run in a fixed order, and the first match wins. For example, a switched-off
    /// discount whose end date has passed shows "Off". An active one with 5 uses out of a maximum
    /// of 5 and a future start shows "Used up". The state is worked out from the clock at call time
    /// and is not stored.
    /// </summary>
    private static BookingDiscountDto ToDto(AssessBookingDiscount d, int used, long total, string currency)
    {
        var now = DateTimeOffset.UtcNow;
        var state = !d.IsActive ? "Off"
            : d.EndsAt is { } end && end <= now ? "Expired"
            : d.MaxRedemptions is { } max && used >= max ? "Used up"
            : d.StartsAt is { } start && start > now ? "Scheduled"
            : "Active";

        return new BookingDiscountDto
        {
            Id = d.Id,
            Name = d.Name,
            Code = d.Code,
            Scope = d.Scope.ToString(),
            OfferIds = d.Offers.Select(o => o.OfferId).ToList(),
            Kind = d.Kind.ToString(),
            Value = d.Value,
            MaxDiscountMinor = d.MaxDiscountMinor,
            MinSubtotalMinor = d.MinSubtotalMinor,
            StartsAt = d.StartsAt,
            EndsAt = d.EndsAt,
            MaxRedemptions = d.MaxRedemptions,
            MaxPerClient = d.MaxPerClient,
            NewClientsOnly = d.NewClientsOnly,
            IsActive = d.IsActive,
            Redeemed = used,
            TotalDiscountedMinor = total,
            State = state,
            Summary = AssessBookingDiscountEngine.Describe(d, currency),
            CreatedAt = d.CreatedAt
        };
    }

    /// <summary>
    /// Also used as the upper bound for uses per client and as the number of rows RedemptionsAsync
    /// returns.
    /// </summary>
    public const int MaxDiscounts = 100;
    public const long MaxFixedMinor = 50 * 100000; // 50,000.00 in minor units

    /// <summary>
    /// A null id creates a discount, and a given id updates that live discount. Checks run in order
    /// and return the first failure. Nothing is added or changed in the context until every check
    /// has passed.
    /// </summary>
    public async Task<Result<BookingDiscountDto>> SaveAsync(Guid organizationId, Guid? id,
        SaveBookingDiscountRequest r, string actorName, Guid? actorUserId,
        CancellationToken cancellationToken = default)
    {
        var currency = await CurrencyAsync(organizationId, cancellationToken);

        // A null name also fails here. The length is measured after trimming, and the trimmed name
        // is what gets stored.
        if (string.IsNullOrWhiteSpace(r.Name) || r.Name.Trim().Length > 80)
            return Result<BookingDiscountDto>.Failure("Give the discount a name of 80 characters or fewer.");

        // A null code means the discount applies by itself, with no code to type. AutoAsync and
        // ResolveAsync both treat discounts with a null Code that way.
        var code = AssessBookingDiscountEngine.NormaliseCode(r.Code);
        if (code is not null && !AssessBookingDiscountEngine.IsValidCode(code))
            return Result<BookingDiscountDto>.Failure("A code is 4 to 24 letters, digits or hyphens, like SPRING10.");

        // Enum.TryParse without the ignore-case flag matches member names case-sensitively.
        if (!Enum.TryParse<AssessBookingDiscountScope>(r.Scope, out var scope))
            return Result<BookingDiscountDto>.Failure("Choose what the discount covers.");
        if (!Enum.TryParse<AssessBookingDiscountKind>(r.Kind, out var kind))
            return Result<BookingDiscountDto>.Failure("Choose a percentage or a set amount.");

        // For a percentage, Value is a whole percent from 1 to 100. The optional cap is in minor
        // units, and a cap of 0 is stored as no cap.
        if (kind == AssessBookingDiscountKind.Percent)
        {
            if (r.Value is < 1 or > 100)
                return Result<BookingDiscountDto>.Failure("A percentage must be between 1 and 100.");
            if (r.MaxDiscountMinor is { } cap && cap is < 0 or > MaxFixedMinor)
                return Result<BookingDiscountDto>.Failure("The most it can take off must be between 0 and 50,000.");
        }
        else
        {
            // For a fixed amount, Value is in minor units, so 1 is 0.01 and 5,000,000 is
            // 50,000.00.
            if (r.Value is < 1 or > MaxFixedMinor)
                return Result<BookingDiscountDto>.Failure("A set amount must be between 0.01 and 50,000.");
            // A cap means nothing for a fixed amount; reject it rather than silently drop it.
            if (r.MaxDiscountMinor is not null and not 0)
                return Result<BookingDiscountDto>.Failure("A cap only makes sense for a percentage.");
        }

        if (r.MinSubtotalMinor is < 0 or > MaxFixedMinor)
            return Result<BookingDiscountDto>.Failure("The minimum booking total must be between 0 and 50,000.");
        // The order of the two dates is checked only when both are given. An open start or end is
        // allowed.
        if (r.StartsAt is { } from && r.EndsAt is { } until && until <= from)
            return Result<BookingDiscountDto>.Failure("It has to end after it starts.");
        // A past end date is accepted when the discount is being saved switched off, so an expired
        // discount can be kept for its records.
        if (r.EndsAt is { } ends && ends <= DateTimeOffset.UtcNow && r.IsActive)
            return Result<BookingDiscountDto>.Failure("The end date has already passed.");
        // A null limit does not match these patterns, so it passes and means unlimited.
        if (r.MaxRedemptions is < 1 or > 100_000)
            return Result<BookingDiscountDto>.Failure("The total number of uses must be between 1 and 100,000.");
        if (r.MaxPerClient is < 1 or > MaxDiscounts)
            return Result<BookingDiscountDto>.Failure($"Uses per client must be between 1 and {MaxDiscounts}.");

        // Automatic discounts reach every shopper on the booking page. That is why a percentage
        // above 90 is refused unless the discount sits behind a code.
        if (code is null)
        {
            // A discount working on its own with no brakes is an error, not a feature.
            if (kind == AssessBookingDiscountKind.Percent && r.Value > 90)
                return Result<BookingDiscountDto>.Failure("A discount that applies by itself can take off at most 90%. Use a code with a use limit for anything bigger.");
        }
        else
        {
            // A code is shared and guessable, so it must have a ceiling and a limit per shopper.
            if (r.MaxPerClient is null)
                return Result<BookingDiscountDto>.Failure("A code needs a limit on how many times one client can use it.");
            // Either bound is enough. For example, no end date with a total of 500 uses passes,
            // but no end date and no total fails.
            if (r.MaxRedemptions is null && r.EndsAt is null)
                return Result<BookingDiscountDto>.Failure("A code needs an end date or a total number of uses, so it cannot be used for ever.");
            // A null total also fails, so a 100% code always has a total of at most 1,000 uses.
            if (kind == AssessBookingDiscountKind.Percent && r.Value == 100 && (r.MaxRedemptions is null or > 1000))
                return Result<BookingDiscountDto>.Failure("A code for a free booking needs a total number of uses, no more than 1,000.");
        }

        // Duplicates are removed so the count check below compares like with like. For example,
        // [A, A] becomes [A], and finding 1 offer then matches. A null list becomes empty.
        var offerIds = (r.OfferIds ?? []).Distinct().ToList();
        // Only the Services scope keeps offer ids. Any other scope clears them, so the
        // reconciliation below removes any links left over.
        if (scope == AssessBookingDiscountScope.Services)
        {
            if (offerIds.Count == 0)
                return Result<BookingDiscountDto>.Failure("Choose the services it covers.");
            // Counts the live offers of this organisation among the ids. An unknown, deleted or
            // foreign id makes the count fall short: 3 ids with 2 found fails.
            var existing = await _db.AssessBookingOffers.AsNoTracking()
                .CountAsync(o => o.OrganizationId == organizationId && o.DeletedAt == null && offerIds.Contains(o.Id), cancellationToken);
            if (existing != offerIds.Count)
                return Result<BookingDiscountDto>.Failure("One of those services no longer exists.");
        }
        else
            offerIds = [];

        AssessBookingDiscount? discount = null;
        // The update path loads a tracked entity with its links, scoped to this organisation. A
        // deleted discount is reported as not found.
        if (id is { } existingId)
        {
            discount = await _db.AssessBookingDiscounts.Include(d => d.Offers)
                .FirstOrDefaultAsync(d => d.Id == existingId && d.OrganizationId == organizationId && d.DeletedAt == null, cancellationToken);
            if (discount is null) return Result<BookingDiscountDto>.Failure("Not found.");
        }
        else
        {
            // Only live discounts count toward the limit, so soft-deleted ones free up space.
            var count = await _db.AssessBookingDiscounts.CountAsync(
                d => d.OrganizationId == organizationId && d.DeletedAt == null, cancellationToken);
            if (count >= MaxDiscounts)
                return Result<BookingDiscountDto>.Failure($"You can have up to {MaxDiscounts} discounts. Delete ones you no longer use.");
        }

        // A code must be unique among this organisation's live discounts, leaving out the discount
        // being edited. A deleted discount's code can be reused.
        if (code is not null
            && await _db.AssessBookingDiscounts.AnyAsync(d => d.OrganizationId == organizationId && d.DeletedAt == null && d.Code == code && (discount == null || d.Id != discount.Id), cancellationToken))
            return Result<BookingDiscountDto>.Failure("You already have a discount with that code.");

        // A new entity is added to the context before its fields are set. Because it is tracked,
        // the assignments below are saved with it.
        var isNew = discount is null;
        discount ??= new AssessBookingDiscount { OrganizationId = organizationId };
        if (isNew)
            _db.AssessBookingDiscounts.Add(discount);

        discount.Name = r.Name.Trim();
        discount.Code = code;
        discount.Scope = scope;
        discount.Kind = kind;
        discount.Value = r.Value;
        // A cap is kept only for a percentage and only when it is above 0. An empty cap or a cap
        // of 0 is stored as null, meaning no cap.
        discount.MaxDiscountMinor = kind == AssessBookingDiscountKind.Percent && r.MaxDiscountMinor is > 0 ? r.MaxDiscountMinor : null;
        discount.MinSubtotalMinor = r.MinSubtotalMinor;
        discount.StartsAt = r.StartsAt;
        discount.EndsAt = r.EndsAt;
        discount.MaxRedemptions = r.MaxRedemptions;
        discount.MaxPerClient = r.MaxPerClient;
        discount.NewClientsOnly = r.NewClientsOnly;
        discount.IsActive = r.IsActive;
        discount.UpdatedAt = DateTimeOffset.UtcNow;

        // Bring the service list in line with the request.
        var current = discount.Offers.ToList();
        // Iterates over the copy in current, not over discount.Offers, because links are removed
        // from that collection inside the loop. Each removed link is also deleted from its set.
        foreach (var old in current.Where(o => !offerIds.Contains(o.OfferId)))
        {
            discount.Offers.Remove(old);
            _db.AssessBookingDiscountOffers.Remove(old);
        }
        // Adds a link only for ids that are not already linked, so unchanged services keep their
        // existing rows.
        foreach (var keep in offerIds.Where(o => current.All(c => c.OfferId != o)))
        {
            var link = new AssessBookingDiscountOffer { DiscountId = discount.Id, OfferId = keep };
            discount.Offers.Add(link);
            _db.AssessBookingDiscountOffers.Add(link);
        }

        // The audit text uses Describe on the entity after its fields were updated, so it shows
        // the new terms.
        AssessAudit.Record(_db, isNew ? "discount.created" : "discount.updated",
            $"{(isNew ? "Created" : "Changed")} the booking discount \"{discount.Name}\"{(code is null ? "" : $" ({code})")}: {AssessBookingDiscountEngine.Describe(discount, currency)}.",
            organizationId: organizationId, actorName: actorName, actorUserId: actorUserId,
            entityType: "discount", entityId: discount.Id);

        await _db.SaveChangesAsync(cancellationToken);

        // Usage is recounted after the save to fill the returned row. A new discount comes back
        // with 0 uses and a total of 0.
        var used = await _db.AssessBookingDiscountRedemptions.AsNoTracking()
            .Where(x => x.DiscountId == discount.Id && x.ReversedAt == null).CountAsync(cancellationToken);
        // Casting to long? lets an empty set come back as null, which becomes 0.
        var total = await _db.AssessBookingDiscountRedemptions.AsNoTracking()
            .Where(x => x.DiscountId == discount.Id && x.ReversedAt == null).SumAsync(x => (long?)x.AmountMinor, cancellationToken) ?? 0;

        return Result<BookingDiscountDto>.Success(ToDto(discount, used, total, currency));
    }

    /// <summary>
    /// A soft delete: the row and its redemptions stay. DeletedAt hides the discount from every
    /// query here, and IsActive is set to false as well.
    /// </summary>
    public async Task<Result> DeleteAsync(Guid organizationId, Guid id, string actorName, Guid? actorUserId,
        CancellationToken cancellationToken = default)
    {
        var discount = await _db.AssessBookingDiscounts.FirstOrDefaultAsync(
            d => d.Id == id && d.OrganizationId == organizationId && d.DeletedAt == null, cancellationToken);
        if (discount is null) return Result.Failure("Not found.");

        // Bookings already made keep their stored discount; only the offer stops applying.
        discount.DeletedAt = DateTimeOffset.UtcNow;
        discount.IsActive = false;

        AssessAudit.Record(_db, "discount.deleted", $"Deleted the booking discount \"{discount.Name}\".",
            organizationId: organizationId, actorName: actorName, actorUserId: actorUserId,
            entityType: "discount", entityId: discount.Id);

        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Returns the newest 100 redemptions of one discount, reversed ones included. The query does
    /// not filter on the discount's DeletedAt, so the history of a deleted discount can still be
    /// read.
    /// </summary>
    public async Task<IReadOnlyList<BookingDiscountRedemptionDto>> RedemptionsAsync(Guid organizationId, Guid id,
        CancellationToken cancellationToken = default)
    {
        var rows = await _db.AssessBookingDiscountRedemptions.AsNoTracking()
            .Where(r => r.OrganizationId == organizationId && r.DiscountId == id)
            .OrderByDescending(r => r.CreatedAt)
            .Take(MaxDiscounts)
            .ToListAsync(cancellationToken);

        // The booking details are fetched in one query by id. A missing booking leaves its code
        // and client name as empty strings.
        var ids = rows.Select(r => r.BookingId).ToList();
        var bookings = await _db.AssessBookings.AsNoTracking().Where(b => ids.Contains(b.Id))
            .Select(b => new { b.Id, b.Code, b.Name }).ToDictionaryAsync(b => b.Id, cancellationToken);

        return rows.Select(r => new BookingDiscountRedemptionDto
        {
            BookingId = r.BookingId,
            BookingCode = bookings.GetValueOrDefault(r.BookingId)?.Code ?? "",
            ClientName = bookings.GetValueOrDefault(r.BookingId)?.Name ?? "",
            AmountMinor = r.AmountMinor,
            Reversed = r.ReversedAt is not null,
            At = r.CreatedAt
        }).ToList();
    }

    // ----- Shared use -----------------------------------------------------

    /// <summary>
    /// Free up a redemption when a booking is cancelled, declined or refunded, so the discount
    /// can be used again.
    /// </summary>
    public static async Task ReleaseAsync(IApplicationDbContext db, Guid bookingId, CancellationToken cancellationToken = default)
    {
        // Loads the live redemptions for the booking and stamps each one as reversed. Running it
        // again finds nothing. The change is persisted only when the caller saves the context.
        var held = await db.AssessBookingDiscountRedemptions
            .Where(r => r.BookingId == bookingId && r.ReversedAt == null)
            .ToListAsync(cancellationToken);
        foreach (var r in held)
            r.ReversedAt = DateTimeOffset.UtcNow;
    }

    /// <summary>Discounts that apply on their own, for the booking page.</summary>
    public async Task<IReadOnlyList<PublicAutoDiscountDto>> AutoAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        // Only active discounts without a code, inside their date window, are listed. Code
        // discounts are never shown here.
        var now = DateTimeOffset.UtcNow;
        var currency = await CurrencyAsync(organizationId, cancellationToken);

        var auto = await _db.AssessBookingDiscounts.AsNoTracking()
            .Include(d => d.Offers)
            .Where(d => d.OrganizationId == organizationId && d.DeletedAt == null
                        && d.IsActive && d.Code == null
                        && (d.StartsAt == null || d.StartsAt <= now)
                        && (d.EndsAt == null || d.EndsAt > now))
            .ToListAsync(cancellationToken);
        // An empty list skips the usage query.
        if (auto.Count == 0) return [];

        var ids = auto.Select(d => d.Id).ToList();
        // A discount whose total number of uses has run out is not shown.
        var uses = await _db.AssessBookingDiscountRedemptions.AsNoTracking()
            .Where(r => ids.Contains(r.DiscountId) && r.ReversedAt == null)
            .GroupBy(r => r.DiscountId)
            .Select(g => new { Id = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.Id, x => x.Count, cancellationToken);

        // A discount is hidden once its live uses reach its total. For example, a maximum of 10
        // with 10 uses is hidden, while 9 uses still shows. The service ids are sent only for the
        // Services scope.
        return auto
            .Where(d => d.MaxRedemptions is not { } max || uses.GetValueOrDefault(d.Id) < max)
            .Select(d => new PublicAutoDiscountDto
        {
            Name = d.Name,
            Text = AssessBookingDiscountEngine.Describe(d, currency),
            EndsAt = d.EndsAt,
            OfferIds = d.Scope == AssessBookingDiscountScope.Services
                ? d.Offers.Select(o => o.OfferId).ToList() : []
        }).ToList();
    }

    /// <summary>Tell a shopper whether their typed code is worth anything.</summary>
    public async Task<DiscountResolution> ResolveAsync(Guid organizationId, IReadOnlyList<DiscountLine> lines,
        string? code, string? email, string? phone, bool checkClient,
        CancellationToken cancellationToken = default)
    {
        // PerLine starts as zeros, one per line, and is returned on every path without a discount,
        // so callers can always index it by line.
        var currency = await CurrencyAsync(organizationId, cancellationToken);
        var result = new DiscountResolution { PerLine = new long[lines.Count] };
        var now = DateTimeOffset.UtcNow;
        var typedCode = AssessBookingDiscountEngine.NormaliseCode(code);

        // A code in the wrong format gets the same message as an unknown code, without querying
        // the database.
        if (typedCode is not null && !AssessBookingDiscountEngine.IsValidCode(typedCode))
            return new DiscountResolution { PerLine = result.PerLine, Error = "That code is not valid or is no longer available." };

        // Every live, active discount inside its window is loaded, with or without a code. The
        // typed code is matched in memory against this list.
        var candidates = await _db.AssessBookingDiscounts.AsNoTracking()
            .Include(d => d.Offers)
            .Where(d => d.OrganizationId == organizationId && d.DeletedAt == null && d.IsActive
                        && (d.StartsAt == null || d.StartsAt <= now)
                        && (d.EndsAt == null || d.EndsAt > now))
            .ToListAsync(cancellationToken);

        var typed = typedCode is null
            ? null
            : candidates.FirstOrDefault(d => d.Code == typedCode);
        // A code that exists but is switched off, expired or not yet started is also missing from
        // the list, so it gets the same message.
        if (typedCode is not null && typed is null)
            return new DiscountResolution { PerLine = result.PerLine, Error = "That code is not valid or is no longer available." };

        // Only the typed code and automatic discounts can apply.
        candidates = candidates.Where(d => d.Code is null || d == typed).ToList();
        // Other discounts' codes have already been dropped here. Only automatic discounts and the
        // typed one remain.
        if (candidates.Count == 0) return result;

        // The subtotal is used only to word the minimum-spend refusal. The amounts themselves come
        // from the engine.
        var subtotal = lines.Sum(l => l.PriceMinor);
        var ids = candidates.Select(d => d.Id).ToList();

        // Live use counts for the remaining candidates, used to check each one's total limit.
        var uses = await _db.AssessBookingDiscountRedemptions.AsNoTracking()
            .Where(r => ids.Contains(r.DiscountId) && r.ReversedAt == null)
            .GroupBy(r => r.DiscountId)
            .Select(g => new { Id = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.Id, x => x.Count, cancellationToken);

        var key = AssessBookingDiscountEngine.ClientKey(email);
        var phoneKey = string.IsNullOrWhiteSpace(phone) ? null : phone.Trim();
        // Per-client and first-time checks run only when the caller asks for them and gives an
        // email key or a phone number. Otherwise those limits are skipped.
        var knowsClient = checkClient && (key is not null || phoneKey is not null);
        var usesByClient = new Dictionary<Guid, int>();
        var hasHistory = false;
        if (knowsClient)
        {
            // A redemption counts toward the client when either the email key or the phone
            // matches. For example, the same phone with a new email still counts. The first-time
            // check looks at the whole organisation, counting bookings that are confirmed,
            // completed or pending payment with an unexpired hold.
            usesByClient = await _db.AssessBookingDiscountRedemptions.AsNoTracking()
                .Where(r => ids.Contains(r.DiscountId) && r.ReversedAt == null
                            && ((key != null && r.ClientKey == key) || (phoneKey != null && r.Phone == phoneKey)))
                .GroupBy(r => r.DiscountId)
                .Select(g => new { Id = g.Key, Count = g.Count() })
                .ToDictionaryAsync(x => x.Id, x => x.Count, cancellationToken);

            // Someone who has booked with us before is not new any more. Only worked out when a
            // candidate will actually ask, because on a busy salon this runs on every booking.
            if (candidates.Any(d => d.NewClientsOnly))
                hasHistory = await _db.AssessBookings.AsNoTracking()
                    .AnyAsync(b => b.OrganizationId == organizationId
                                   && (b.Status == AssessBookingStatus.Confirmed
                                       || b.Status == AssessBookingStatus.Completed
                                       || (b.Status == AssessBookingStatus.PendingPayment && b.HoldExpiresAt > now))
                                   && ((key != null && b.ClientKey == key)
                                       || (phoneKey != null && b.Phone == phoneKey)),
                        cancellationToken);
        }

        // Only the typed code records a refusal. Automatic discounts that fail are skipped without
        // comment.
        string? refusal = null;
        var best = new List<(AssessBookingDiscount D, long Amount, long[] PerLine)>();
        foreach (var d in candidates)
        {
            var isTyped = d == typed;
            // The engine returns the total and a breakdown per line. A result of zero or less
            // means the discount does not apply. The refusal then names the minimum spend when the
            // subtotal is below it, and otherwise the services.
            var amount = AssessBookingDiscountEngine.Amount(d, lines, out var perLine);
            if (amount <= 0)
            {
                if (isTyped)
                    refusal = subtotal < d.MinSubtotalMinor
                        ? $"Book at least {Money(d.MinSubtotalMinor, currency)} to use this code."
                        : "This code does not apply to the services you chose.";
                continue;
            }

            // Uses made before this booking are compared with the limit. With a maximum of 50 and
            // 50 uses, the discount is skipped.
            if (d.MaxRedemptions is { } max && uses.GetValueOrDefault(d.Id) >= max)
            {
                if (isTyped) refusal = "This code has been fully used.";
                continue;
            }
            if (knowsClient && d.MaxPerClient is { } each && usesByClient.GetValueOrDefault(d.Id) >= each)
            {
                if (isTyped) refusal = "You have already used this code.";
                continue;
            }
            if (knowsClient && d.NewClientsOnly && hasHistory)
            {
                if (isTyped) refusal = "This code is only for first-time clients.";
                continue;
            }
            best.Add((d, amount, perLine));
        }

        // A refused code ends the call with status 409, even when an automatic discount would have
        // qualified.
        if (refusal is not null)
            return new DiscountResolution { PerLine = result.PerLine, Error = refusal, Status = 409 };
        if (best.Count == 0) return result;

        // The biggest reduction wins; on a tie the code the shopper typed.
        var b = best.OrderByDescending(v => v.Amount).ThenBy(v => v.D == typed ? 0 : 1).First();
        // Candidates are sorted by amount, and on a tie the typed code comes first. For example,
        // an automatic 1,500 beats a typed code worth 1,200, and the shopper is told why.
        // ReferenceEquals holds because typed is one of the objects in the loaded list.
        var byCode = ReferenceEquals(b.D, typed);
        // CodeAccepted is true whenever a valid code reached this point, even when another
        // discount was chosen.
        return new DiscountResolution
        {
            Discount = b.D,
            Amount = b.Amount,
            PerLine = b.PerLine,
            ByCode = byCode,
            CodeAccepted = typed is not null,
            Message = typed is not null && !byCode
                ? $"Your code is valid, but \"{b.D.Name}\" takes more off, so that was used instead. Discounts do not add together."
                : null
        };
    }
}
