/*
 * Manages an organisation's booking services (offers) and their pictures, its weekly opening
 * windows, its time off, and reading its custom booking fields. Each method checks the request
 * first and returns a Result failure with a message for the user rather than throwing. Every query
 * is filtered by organisation id, and offers are soft-deleted through DeletedAt, which each offer
 * lookup excludes. Changes are tracked on the shared _db context and written by one
 * SaveChangesAsync near the end of each method, so a failed check returns before anything is
 * saved. SaveOfferAsync draws on DueNow, SettingsAsync, ManualReady and TermsAcceptedAsync from
 * elsewhere in the class for its payment checks.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public partial class AssessBookingService : IAssessBookingService
{
    /// <summary>
    /// Creates a new offer when id is null and updates one otherwise. All input checks run before
    /// the offer is loaded, so an update aimed at a missing offer that also has bad input reports
    /// the input error, not "Not found."
    /// </summary>
    public async Task<Result<BookingOfferDto>> SaveOfferAsync(Guid organizationId, Guid? id, SaveBookingOfferRequest r, CancellationToken cancellationToken = default)
    {
        var name = (r.Name ?? string.Empty).Trim();
        // The name is trimmed before its length is checked, so a name of only spaces has length 0
        // and is rejected.
        if (name.Length is > 120 or 0)
        {
            return Result<BookingOfferDto>.Failure("Give it a name of 120 characters or fewer.");
        }

        var description = Clean(r.Description);
        if (description is not null && description.Length > 2000)
        {
            return Result<BookingOfferDto>.Failure("Keep the description under 2000 characters.");
        }

        if (r.DurationMinutes is < 5 or > 720)
        {
            return Result<BookingOfferDto>.Failure("The length must be between 5 minutes and 12 hours.");
        }

        if (r.BufferMinutes is < 0 or > 240)
        {
            return Result<BookingOfferDto>.Failure("The break after must be between 0 and 240 minutes.");
        }

        // A price of zero passes here. It is rejected further down only when a pay mode other than
        // None is chosen.
        if (r.PriceMinor is < 0 or > MaxPriceMinor)
        {
            return Result<BookingOfferDto>.Failure("The price must be between 0 and 50,000.");
        }

        // Enum.TryParse fails on null or unknown names. It also accepts numeric strings, so a
        // number outside the defined enum values would still parse.
        if (!Enum.TryParse<AssessBookingPayMode>(r.PayMode, out var mode))
        {
            return Result<BookingOfferDto>.Failure("Choose when the client pays.");
        }

        if (!Enum.TryParse<AssessBookingDepositKind>(r.DepositKind, out var kind))
        {
            return Result<BookingOfferDto>.Failure("Choose how the deposit is worked out.");
        }

        if (mode != AssessBookingPayMode.None)
        {
            if (r.PriceMinor <= 0)
            {
                return Result<BookingOfferDto>.Failure(mode == AssessBookingPayMode.BookingFee
                    ? "Enter the booking fee clients pay to hold their time."
                    : "Set a price before asking for payment online.");
            }

            // A booking fee always uses the Fixed kind, whatever DepositKind the request sent.
            if (mode == AssessBookingPayMode.BookingFee)
            {
                kind = AssessBookingDepositKind.Fixed;
            }

            if (mode == AssessBookingPayMode.Deposit)
            {
                // A percentage deposit must be between 1 and 99 inclusive.
                if (kind == AssessBookingDepositKind.Percent && r.DepositValue is < 1 or > 99)
                {
                    return Result<BookingOfferDto>.Failure("A deposit percentage must be between 1 and 99.");
                }
                // A fixed deposit must be at least 1 and strictly below the price. For example, a
                // price of 1000 allows values from 1 to 999.
                if (kind == AssessBookingDepositKind.Fixed && (r.DepositValue < 1 || r.DepositValue >= r.PriceMinor))
                {
                    return Result<BookingOfferDto>.Failure("A fixed deposit must be more than nothing and less than the price.");
                }
            }

            // DueNow runs on a temporary offer built from the request. That offer is never added
            // to the context, so the amount comes from the new values and not the stored ones.
            var due = DueNow(new AssessBookingOffer { PriceMinor = r.PriceMinor, PayMode = mode, DepositKind = kind, DepositValue = r.DepositValue });
            var settings = await SettingsAsync(organizationId, false, cancellationToken);
            // When the organiser takes payment directly, their payment details must be set up and
            // the up-front amount must be positive. Otherwise the amount must fall within the
            // organisation's currency limits, and the plan and accepted terms must allow payments.
            if (settings.PaymentHandling == AssessBookingPaymentHandling.Organiser)
            {
                if (!ManualReady(settings))
                {
                    return Result<BookingOfferDto>.Failure("Add your mobile money or bank details under Booking setup, Payments first, so clients know where to pay.");
                }
                if (due < 1)
                {
                    return Result<BookingOfferDto>.Failure("What is paid up front must be more than nothing.");
                }
            }
            else
            {
                var currency = await AssessCurrency.ForOrganizationAsync(_db, organizationId, cancellationToken);
                if (due < currency.MinPriceMinor || due > currency.MaxPriceMinor)
                {
                    return Result<BookingOfferDto>.Failure($"What is paid online must be {AssessCurrency.PriceRange(currency)}. Lower the price or take a smaller deposit.");
                }
                var entitlements = await AssessEntitlements.ForAsync(_db, organizationId, cancellationToken);
                if (!entitlements.Payments || !await TermsAcceptedAsync(organizationId, cancellationToken))
                {
                    return Result<BookingOfferDto>.Failure(entitlements.Say(
                        "Your plan does not include taking payments, or the payment terms have not been accepted, so clients cannot pay online yet. You can ask clients to pay you directly instead, under Booking setup, Payments.",
                        "Taking payments is"));
                }
            }
        }

        AssessBookingOffer offer;
        // The images are loaded with the offer, the same way AddOfferImageAsync does before it
        // builds the returned DTO.
        if (id.HasValue)
        {
            var existingId = id.Value;
            offer = await _db.AssessBookingOffers.Include(o => o.Images)
                .FirstOrDefaultAsync(o => o.Id == existingId && o.OrganizationId == organizationId && o.DeletedAt == null, cancellationToken);
            if (offer is null)
            {
                return Result<BookingOfferDto>.Failure("Not found.");
            }
        }
        else
        {
            // Only new offers are checked against the Bookings entitlement and the offer limit.
            // Editing an existing offer skips both checks.
            var ent = await AssessEntitlements.ForAsync(_db, organizationId, cancellationToken);
            if (!ent.Bookings)
            {
                return Result<BookingOfferDto>.Failure(ent.Say("Your plan does not include Bookings.", "Bookings are"));
            }

            // Soft-deleted offers do not count toward the limit. A null MaxBookingOffers means the
            // plan sets no limit.
            int existing = await _db.AssessBookingOffers.CountAsync(o => o.OrganizationId == organizationId && o.DeletedAt == null, cancellationToken);
            if (ent.MaxBookingOffers is int allowed && existing >= allowed)
            {
                return Result<BookingOfferDto>.Failure($"Your plan allows {allowed} {(allowed == 1 ? "service" : "services")}. Remove one or choose a larger plan.");
            }

            // The maximum includes soft-deleted offers, so a new offer sorts after every offer the
            // organisation has ever had. With none, the null becomes -1 and the first offer gets
            // 0; if the highest is 4, the new offer gets 5.
            var last = await _db.AssessBookingOffers.Where(o => o.OrganizationId == organizationId)
                .MaxAsync(o => (int?)o.SortOrder, cancellationToken);
            offer = new AssessBookingOffer { OrganizationId = organizationId, SortOrder = (last ?? -1) + 1 };
            _db.AssessBookingOffers.Add(offer);
        }

        offer.Name = name;
        offer.Description = description;
        offer.DurationMinutes = r.DurationMinutes;
        offer.BufferMinutes = r.BufferMinutes;
        offer.PriceMinor = r.PriceMinor;
        offer.PayMode = mode;
        offer.DepositKind = kind;
        // DepositValue is kept only in Deposit mode and set to 0 for every other mode, including
        // BookingFee.
        offer.DepositValue = mode == AssessBookingPayMode.Deposit ? r.DepositValue : 0;
        offer.IsActive = r.IsActive;
        offer.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<BookingOfferDto>.Success(ToDto(offer));
    }

    /// <summary>
    /// Soft delete: the row stays, marked deleted and inactive. Deleting the same offer again
    /// returns "Not found." because lookups skip deleted offers.
    /// </summary>
    public async Task<Result> DeleteOfferAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        var offer = await _db.AssessBookingOffers.FirstOrDefaultAsync(o => o.Id == id && o.OrganizationId == organizationId && o.DeletedAt == null, cancellationToken);
        if (offer is null)
        {
            return Result.Failure("Not found.");
        }
        offer.DeletedAt = DateTimeOffset.UtcNow;
        offer.IsActive = false;
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Each offer's new SortOrder is its index in ids. Ids that are unknown, deleted or from
    /// another organisation are skipped. Offers left out of the list keep their old SortOrder. If
    /// an id appears twice, the later index wins.
    /// </summary>
    public async Task<Result> ReorderOffersAsync(Guid organizationId, IReadOnlyList<Guid> ids, CancellationToken cancellationToken = default)
    {
        var offers = await _db.AssessBookingOffers.Where(o => o.OrganizationId == organizationId && o.DeletedAt == null).ToListAsync(cancellationToken);
        for (int i = 0; i < ids.Count; i++)
        {
            var offer = offers.FirstOrDefault(o => o.Id == ids[i]);
            if (offer is not null)
            {
                offer.SortOrder = i;
            }
        }
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// A null _files means there is nowhere to store uploads. The checks run before the upload, so
    /// a request that fails any of them stores no file.
    /// </summary>
    public async Task<Result<BookingOfferDto>> AddOfferImageAsync(Guid organizationId, Guid id, Stream content, string fileName, string contentType, long length, CancellationToken cancellationToken = default)
    {
        if (_files is null)
        {
            return Result<BookingOfferDto>.Failure("Picture uploads are not available right now.");
        }

        var offer = await _db.AssessBookingOffers.Include(o => o.Images)
            .FirstOrDefaultAsync(o => o.Id == id && o.OrganizationId == organizationId && o.DeletedAt == null, cancellationToken);
        if (offer is null)
        {
            return Result<BookingOfferDto>.Failure("Not found.");
        }
        // The content type is lower-cased before it is compared with ImageTypes, so "IMAGE/PNG" is
        // treated the same as "image/png".
        if (!ImageTypes.Contains(contentType.ToLowerInvariant()))
        {
            return Result<BookingOfferDto>.Failure("Use a PNG, JPEG or WebP image.");
        }
        // The length is the value the caller passes in, checked before anything is read from the
        // stream.
        if (length <= 0 || length > MaxImageBytes)
        {
            return Result<BookingOfferDto>.Failure("Keep each picture under 3 MB.");
        }
        if (offer.Images.Count >= MaxImages)
        {
            return Result<BookingOfferDto>.Failure($"A service can have up to {MaxImages} pictures. Remove one first.");
        }

        var url = await _files.UploadAsync(organizationId, content, "assess-booking", fileName, contentType, cancellationToken: cancellationToken);
        // The new image sorts after the highest existing SortOrder. With images at 0 and 2, it
        // gets 3.
        var image = new AssessBookingOfferImage
        {
            OfferId = offer.Id,
            Url = url,
            SortOrder = offer.Images.Count == 0 ? 0 : offer.Images.Max(i => i.SortOrder) + 1,
        };
        _db.AssessBookingOfferImages.Add(image);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<BookingOfferDto>.Success(ToDto(offer));
    }

    /// <summary>
    /// Sorting happens in memory after the query, by day and then by start minute.
    /// </summary>
    public async Task<IReadOnlyList<BookingWindowDto>> HoursAsync(Guid organizationId, CancellationToken cancellationToken = default) =>
        (await _db.AssessBookingHours.AsNoTracking()
            .Where(h => h.OrganizationId == organizationId)
            .ToListAsync(cancellationToken))
        .OrderBy(h => h.DayOfWeek).ThenBy(h => h.StartMinute)
        .Select(h => new BookingWindowDto { DayOfWeek = h.DayOfWeek, StartMinute = h.StartMinute, EndMinute = h.EndMinute })
        .ToList();

    /// <summary>
    /// Replaces the organisation's whole weekly schedule. Every window is checked first, then all
    /// stored windows are removed and the submitted ones added, and both steps are saved together.
    /// </summary>
    public async Task<Result<IReadOnlyList<BookingWindowDto>>> SaveHoursAsync(Guid organizationId, SaveBookingHoursRequest request, CancellationToken cancellationToken = default)
    {
        var windows = request.Windows ?? [];
        if (windows.Count > 50)
        {
            return Result<IReadOnlyList<BookingWindowDto>>.Failure("That is too many opening windows.");
        }
        foreach (var w in windows)
        {
            if (w.DayOfWeek is < 0 or > 6)
            {
                return Result<IReadOnlyList<BookingWindowDto>>.Failure("Choose a day of the week.");
            }
            // Minutes count from midnight, from 0 to 1440, and each window must be at least 5
            // minutes long. For example, 540 to 1020 is 9:00 to 17:00.
            if (w.StartMinute < 0 || w.EndMinute > 1440 || w.EndMinute - w.StartMinute < 5)
            {
                return Result<IReadOnlyList<BookingWindowDto>>.Failure("Each window must end after it starts.");
            }
        }
        foreach (var day in windows.GroupBy(w => w.DayOfWeek))
        {
            var ordered = day.OrderBy(w => w.StartMinute).ToList();
            for (int i = 1; i < ordered.Count; i++)
            {
                // Windows on the same day may touch but not overlap. 540–720 followed by 720–1020
                // passes, because 720 < 720 is false.
                if (ordered[i].StartMinute < ordered[i - 1].EndMinute)
                {
                    return Result<IReadOnlyList<BookingWindowDto>>.Failure("Two windows on the same day overlap.");
                }
            }
        }

        var existing = await _db.AssessBookingHours.Where(h => h.OrganizationId == organizationId).ToListAsync(cancellationToken);
        _db.AssessBookingHours.RemoveRange(existing);
        foreach (var w in windows)
        {
            _db.AssessBookingHours.Add(new AssessBookingHours
            {
                OrganizationId = organizationId,
                DayOfWeek = w.DayOfWeek,
                StartMinute = w.StartMinute,
                EndMinute = w.EndMinute,
            });
        }
        // Settings are loaded with true as the second argument. Saving an empty schedule also
        // closes bookings.
        var settings = await SettingsAsync(organizationId, true, cancellationToken);
        if (windows.Count == 0)
        {
            settings.IsOpen = false;
        }
        await _db.SaveChangesAsync(cancellationToken);
        // The result is read back through HoursAsync, so it comes back sorted by day and start
        // minute.
        return Result<IReadOnlyList<BookingWindowDto>>.Success(await HoursAsync(organizationId, cancellationToken));
    }

    public async Task<IReadOnlyList<BookingBlockDto>> BlocksAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        // Time off that ended more than a day ago is left out of the list, but those rows remain
        // stored.
        var cutoff = DateTimeOffset.UtcNow.AddDays(-1);
        return (await _db.AssessBookingBlocks.AsNoTracking()
            .Where(b => b.OrganizationId == organizationId && b.EndsAt > cutoff)
            .ToListAsync(cancellationToken))
            .OrderBy(b => b.StartsAt)
            .Select(b => new BookingBlockDto { Id = b.Id, StartsAt = b.StartsAt, EndsAt = b.EndsAt, Reason = b.Reason })
            .ToList();
    }

    public async Task<Result<BookingBlockDto>> AddBlockAsync(Guid organizationId, AddBookingBlockRequest request, CancellationToken cancellationToken = default)
    {
        if (request.EndsAt <= request.StartsAt)
        {
            return Result<BookingBlockDto>.Failure("The time off must end after it starts.");
        }
        // The longest time off allowed is 366 days.
        if (request.EndsAt - request.StartsAt > TimeSpan.FromDays(366))
        {
            return Result<BookingBlockDto>.Failure("Time off can be at most a year long.");
        }
        var reason = Clean(request.Reason);
        if (reason is not null && reason.Length > 200)
        {
            return Result<BookingBlockDto>.Failure("Keep the reason under 200 characters.");
        }
        // The count includes past time off that BlocksAsync no longer lists, so old entries still
        // count toward MaxBlocks until they are removed.
        var count = await _db.AssessBookingBlocks.CountAsync(b => b.OrganizationId == organizationId, cancellationToken);
        if (count >= MaxBlocks)
        {
            return Result<BookingBlockDto>.Failure("Remove some old time off first.");
        }

        var block = new AssessBookingBlock
        {
            OrganizationId = organizationId,
            StartsAt = request.StartsAt,
            EndsAt = request.EndsAt,
            Reason = reason,
        };
        _db.AssessBookingBlocks.Add(block);
        var settings = await SettingsAsync(organizationId, true, cancellationToken);
        // Revision is incremented in the same save as the new block.
        settings.Revision++;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<BookingBlockDto>.Success(new BookingBlockDto { Id = block.Id, StartsAt = block.StartsAt, EndsAt = block.EndsAt, Reason = block.Reason });
    }

    public async Task<Result> RemoveBlockAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        var block = await _db.AssessBookingBlocks.FirstOrDefaultAsync(b => b.Id == id && b.OrganizationId == organizationId, cancellationToken);
        if (block is null)
        {
            return Result.Failure("Not found.");
        }
        // Unlike offers, time off is removed with a hard delete.
        _db.AssessBookingBlocks.Remove(block);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Fields are sorted by SortOrder in memory and mapped through the field ToDto below.
    /// </summary>
    public async Task<IReadOnlyList<BookingFieldDto>> FieldsAsync(Guid organizationId, CancellationToken cancellationToken = default) =>
        (await _db.AssessBookingFields.AsNoTracking().Where(f => f.OrganizationId == organizationId)
            .ToListAsync(cancellationToken))
        .OrderBy(f => f.SortOrder).Select(ToDto).ToList();

    /// <summary>
    /// Type is sent as the enum's name through ToString.
    /// </summary>
    private static BookingFieldDto ToDto(AssessBookingField f) => new()
    {
        Id = f.Id,
        Label = f.Label,
        Type = f.Type.ToString(),
        Options = f.Options,
        IsRequired = f.IsRequired,
        HelpText = f.HelpText,
    };
}
