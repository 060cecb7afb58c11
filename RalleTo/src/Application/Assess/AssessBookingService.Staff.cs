/*
 * Staff-side booking operations for an organisation: editing its booking questions, listing and
 * reading bookings, and creating, moving, cancelling, marking and taking payment on bookings for
 * the organiser. Every query is filtered by organizationId, and each public method returns a
 * Result carrying either an error message or a DTO, usually a BookingRowDto built by Row. Staff
 * creation checks the email itself and then hands off to CreateCoreAsync, which validates the
 * shared inputs and runs SubmitAsync through RetryAsync. Moving and cancelling delegate to
 * MoveCoreAsync and CancelCoreAsync. Status and payment changes load a tracked booking through
 * LoadAsync, change it in place and save.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public partial class AssessBookingService : IAssessBookingService
{
    /// <summary>
    /// Replaces an organisation's booking questions, matching existing ones by id.
    /// Submitted answers are stored on each booking, so removing a question never
    /// rewrites history.
    /// </summary>
    public async Task<Result<IReadOnlyList<BookingFieldDto>>> SaveFieldsAsync(
        Guid organizationId, SaveBookingFieldsRequest request, CancellationToken cancellationToken = default)
    {
        // A null Fields list is treated as empty, so saving with no fields deletes every existing
        // question for the organisation.
        var incoming = request.Fields ?? new List<BookingFieldDto>();
        // The cap is checked against the raw submitted count, before any field is trimmed or
        // validated.
        if (incoming.Count > MaxFields)
        {
            return Result<IReadOnlyList<BookingFieldDto>>.Failure(
                "You can ask up to 10 questions.");
        }

        // Every field is validated and normalised before the database is touched, so one bad field
        // fails the whole save with nothing changed; the parsed enum travels beside the DTO so it
        // is not parsed a second time.
        var parsed = new List<(BookingFieldDto Dto, AssessFieldType Type)>();
        foreach (var f in incoming)
        {
            // The label is trimmed first, so a label of only spaces has length 0 and is refused.
            var label = (f.Label ?? string.Empty).Trim();
            if (label.Length is 0 or > 100)
                return Result<IReadOnlyList<BookingFieldDto>>.Failure(
                    "Each question needs a label of 100 characters or fewer.");

            // The DTO keeps the submitted Type string unchanged, while the entity below receives
            // this parsed enum.
            if (!Enum.TryParse<AssessFieldType>(f.Type, out var type))
                return Result<IReadOnlyList<BookingFieldDto>>.Failure(
                    $"Choose a type for \"{label}\".");

            // Nulls become empty, entries are trimmed, blanks are dropped and duplicates are
            // removed after trimming, so [" A", "A", "", null, "B"] becomes ["A", "B"], which
            // meets the dropdown minimum of two.
            var options = (f.Options ?? [])
                .Select(o => (o ?? string.Empty).Trim())
                .Where(o => o.Length > 0)
                .Distinct()
                .ToArray();

            if (type == AssessFieldType.Dropdown && options.Length < 2)
                return Result<IReadOnlyList<BookingFieldDto>>.Failure(
                    $"\"{label}\" needs at least two choices.");
            // These option limits are checked for every type, even though only a dropdown keeps
            // its options when saved.
            if (options.Any(o => o.Length > 100) || options.Length > 20)
                return Result<IReadOnlyList<BookingFieldDto>>.Failure(
                    $"\"{label}\" has too many or too long choices.");

            // A null help text passes; only a cleaned value longer than 300 characters is refused.
            var help = Clean(f.HelpText);
            if (help is { Length: > 300 })
                return Result<IReadOnlyList<BookingFieldDto>>.Failure(
                    "Keep help text under 300 characters.");

            parsed.Add((new BookingFieldDto
            {
                Id = f.Id,
                Label = label,
                Type = f.Type,
                Options = type == AssessFieldType.Dropdown ? options : [],
                IsRequired = f.IsRequired,
                HelpText = help
            }, type));
        }

        // Loaded tracked, so the property assignments below become updates and unmatched rows can
        // be deleted.
        var existing = await _db.AssessBookingFields
            .Where(f => f.OrganizationId == organizationId)
            .ToListAsync(cancellationToken);
        var keep = new HashSet<Guid>();

        // The loop index becomes SortOrder, so the submitted order is the display order: the third
        // field gets SortOrder 2.
        for (var i = 0; i < parsed.Count; i++)
        {
            var (dto, type) = parsed[i];
            // A field with no id, or with an id not found among this organisation's questions,
            // gets a new row rather than one carrying that id.
            var entity = dto.Id is { } fid ? existing.FirstOrDefault(f => f.Id == fid) : null;
            if (entity is null)
            {
                entity = new AssessBookingField { OrganizationId = organizationId };
                _db.AssessBookingFields.Add(entity);
            }
            entity.Label = dto.Label;
            entity.Type = type;
            entity.Options = dto.Options;
            entity.IsRequired = dto.IsRequired;
            entity.HelpText = dto.HelpText;
            entity.SortOrder = i;
            // Ids collected here mark which existing rows survive the save.
            keep.Add(entity.Id);
        }

        // Existing rows matched by no submitted field are deleted, and the single SaveChangesAsync
        // commits inserts, updates and deletes together.
        _db.AssessBookingFields.RemoveRange(existing.Where(f => !keep.Contains(f.Id)));
        await _db.SaveChangesAsync(cancellationToken);
        // The reply is re-read through FieldsAsync instead of echoing the request.
        return Result<IReadOnlyList<BookingFieldDto>>.Success(await FieldsAsync(organizationId, cancellationToken));
    }

    public async Task<BookingListDto> BookingsAsync(
        Guid organizationId, DateTimeOffset? from, DateTimeOffset? to,
        string? status, string? query, int take, CancellationToken cancellationToken = default)
    {
        // take is kept within 1 to 300: 0 becomes 1 and 1000 becomes 300.
        take = Math.Clamp(take, 1, 300);
        // Settings are read here only for the time zone returned with the list.
        var settings = await SettingsAsync(organizationId, track: false, cancellationToken);

        // Read-only and split, so Lines and Answers are fetched by separate queries rather than
        // one joined result.
        var q = _db.AssessBookings.AsNoTracking().AsSplitQuery()
            .Include(b => b.Lines).Include(b => b.Answers)
            .Where(b => b.OrganizationId == organizationId);
        // from is inclusive and to is exclusive, both compared with StartsAt.
        if (from is { } f) q = q.Where(b => b.StartsAt >= f);
        if (to is { } t) q = q.Where(b => b.StartsAt < t);
        // A recognised status filters to exactly that status, which is the only way to list
        // Expired bookings; a blank or unrecognised status shows everything except Expired.
        if (!string.IsNullOrWhiteSpace(status) && Enum.TryParse<AssessBookingStatus>(status, out var st))
            q = q.Where(b => b.Status == st);
        else
            q = q.Where(b => b.Status != AssessBookingStatus.Expired);
        if (!string.IsNullOrWhiteSpace(query))
        {
            // Name and email match as lowercase substrings and the code only as a whole, while the
            // phone is compared with the trimmed, lowercased text without lowering the stored
            // value.
            var needle = query.Trim().ToLowerInvariant();
            q = q.Where(b =>
                b.Name.ToLower().Contains(needle) ||
                b.Email.ToLower().Contains(needle) ||
                b.Code.ToLower() == needle ||
                (b.Phone != null && b.Phone.Contains(needle)));
        }

        // Total counts every match before Take, so 450 matches with take 300 give 300 items and a
        // Total of 450.
        var total = await q.CountAsync(cancellationToken);
        // Rows come earliest start first, so a capped list keeps the earliest bookings.
        var rows = await q.OrderBy(b => b.StartsAt).Take(take).ToListAsync(cancellationToken);
        return new BookingListDto { Items = rows.Select(Row).ToList(), Total = total, TimeZone = settings.TimeZone };
    }

    public async Task<Result<BookingRowDto>> BookingAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        // Untracked, since the booking is only read.
        var b = await LoadAsync(organizationId, id, track: false, cancellationToken);
        return b is null ? Result<BookingRowDto>.Failure("Not found.") : Result<BookingRowDto>.Success(Row(b));
    }

    /// <summary>
    /// Lines and answers are sorted by their SortOrder, and SubtotalMinor falls back to TotalMinor
    /// when the stored subtotal is zero or less.
    /// </summary>
    private BookingRowDto Row(AssessBooking b) => new()
    {
        Id = b.Id,
        Code = b.Code,
        Status = b.Status.ToString(),
        Source = b.Source.ToString(),
        Name = b.Name,
        Email = b.Email,
        Phone = b.Phone,
        Note = b.Note,
        StartsAt = b.StartsAt,
        EndsAt = b.EndsAt,
        TotalMinor = b.TotalMinor,
        DueNowMinor = b.DueNowMinor,
        PaidMinor = b.PaidMinor,
        SubtotalMinor = b.SubtotalMinor > 0 ? b.SubtotalMinor : b.TotalMinor,
        DiscountMinor = b.DiscountMinor,
        DiscountLabel = b.DiscountLabel,
        RescheduleCount = b.RescheduleCount,
        CancelReason = b.CancelReason,
        CreatedAt = b.CreatedAt,
        Lines = b.Lines.OrderBy(l => l.SortOrder).Select(l => new BookingLineDto
        {
            Name = l.Name, DurationMinutes = l.DurationMinutes, PriceMinor = l.PriceMinor,
            DiscountMinor = l.DiscountMinor, DueNowMinor = l.DueNowMinor, IsBookingFee = l.IsBookingFee
        }).ToList(),
        Answers = b.Answers.OrderBy(a => a.SortOrder)
            .Select(a => new BookingAnswerDto { Label = a.Label, Value = a.Value }).ToList(),
        ClientUrl = BuildBookingUrl(b.Id)
    };

    /// <summary>
    /// The filter always includes the organisation, so an id belonging to another organisation
    /// yields null; track decides whether later changes are picked up by SaveChangesAsync.
    /// </summary>
    private Task<AssessBooking?> LoadAsync(Guid organizationId, Guid id, bool track, CancellationToken ct)
    {
        IQueryable<AssessBooking> q = _db.AssessBookings.Include(b => b.Lines).Include(b => b.Answers);
        if (!track) q = q.AsNoTracking();
        return q.FirstOrDefaultAsync(b => b.Id == id && b.OrganizationId == organizationId, ct);
    }

    // ----------------------------------------------------------------
    // Staff booking
    // ----------------------------------------------------------------

    /// <summary>
    /// Books for the organiser. Validated like the public flow; the email is
    /// optional, but checked when given.
    /// </summary>
    public async Task<Result<BookingRowDto>> CreateByStaffAsync(
        Guid organizationId, StaffBookingRequest request, CancellationToken cancellationToken = default)
    {
        var org = await LoadOrgAsync(organizationId, cancellationToken);
        if (org is null)
            return Result<BookingRowDto>.Failure("Organisation not found.");

        var name = (request.Name ?? string.Empty).Trim();
        // Staff may leave the email empty, but a non-empty one must be at most 256 characters and
        // match EmailPattern.
        var email = (request.Email ?? string.Empty).Trim();
        if (email.Length > 0 && (email.Length > 256 || !EmailPattern.IsMatch(email)))
            return Result<BookingRowDto>.Failure("That email address is not valid.");

        // The booking is marked as staff-sourced and non-public, and the staff override flag and
        // discount code pass straight through.
        var core = await CreateCoreAsync(org, new CoreInput(
            request.OfferIds, request.StartsAt, name, email,
            request.Phone, request.Note, request.Answers,
            AssessBookingSource.Staff,
            Override: request.Override,
            Public: false,
            DiscountCode: request.DiscountCode), cancellationToken);

        // On any failure from the core, no message is sent.
        if (core.Error is not null)
            return Result<BookingRowDto>.Failure(core.Error);

        // Staff choose whether a message goes out — they may prefer not to
        // disturb a walk-in.
        if (request.SendMessages && email.Length > 0)
            await SendConfirmedAsync(core.Booking!, org, core.Settings!, notifyStaff: false, cancellationToken, smsToo: true);

        // The row is built from the booking the core created.
        return Result<BookingRowDto>.Success(Row(core.Booking!));
    }

    /// <summary>Moves a booking to another start time.</summary>
    public async Task<Result<BookingRowDto>> MoveByStaffAsync(
        Guid organizationId, Guid id, MoveBookingRequest request, CancellationToken cancellationToken = default)
    {
        var org = await LoadOrgAsync(organizationId, cancellationToken);
        if (org is null) return Result<BookingRowDto>.Failure("Organisation not found.");

        // byClient: false marks this as an organiser move, with the staff override flag passed
        // through.
        var moved = await MoveCoreAsync(org, id, request.StartsAt, byClient: false, request.Override, cancellationToken);
        return moved.Error is not null
            ? Result<BookingRowDto>.Failure(moved.Error)
            : Result<BookingRowDto>.Success(Row(moved.Booking!));
    }

    public async Task<Result<BookingCancelOutcome>> CancelByStaffAsync(
        Guid organizationId, Guid id, CancelBookingRequest request, CancellationToken cancellationToken = default)
    {
        var org = await LoadOrgAsync(organizationId, cancellationToken);
        if (org is null) return Result<BookingCancelOutcome>.Failure("Organisation not found.");

        // A missing reason is allowed; only a cleaned reason longer than 300 characters is
        // refused.
        var reason = Clean(request.Reason);
        if (reason is { Length: > 300 })
            return Result<BookingCancelOutcome>.Failure("Keep the reason under 300 characters.");

        // The cancellation is recorded as by the organiser, and the refund choice is left to
        // CancelCoreAsync.
        var done = await CancelCoreAsync(org, id, AssessBookingStatus.CancelledByOrganiser, reason, request.Refund, cancellationToken);
        return done.Error is not null
            ? Result<BookingCancelOutcome>.Failure(done.Error)
            : Result<BookingCancelOutcome>.Success(done.Outcome!);
    }

    /// <summary>Marks a booking confirmed, completed or as a no-show. Nothing else moves.</summary>
    public async Task<Result<BookingRowDto>> SetStatusAsync(
        Guid organizationId, Guid id, AssessBookingStatus status, CancellationToken cancellationToken = default)
    {
        // Only these three target states are accepted; any other is refused before the booking is
        // loaded.
        if (status is not (AssessBookingStatus.Confirmed or AssessBookingStatus.Completed or AssessBookingStatus.NoShow))
            return Result<BookingRowDto>.Failure("A booking can be marked completed or as a no-show.");

        var b = await LoadAsync(organizationId, id, track: true, cancellationToken);
        if (b is null) return Result<BookingRowDto>.Failure("Not found.");
        // Bookings that are cancelled, awaiting payment or expired are refused, while a Confirmed,
        // Completed or NoShow booking can move between the three targets.
        if (b.Status is AssessBookingStatus.CancelledByClient or AssessBookingStatus.CancelledByOrganiser or AssessBookingStatus.PendingPayment or AssessBookingStatus.Expired)
            return Result<BookingRowDto>.Failure("A cancelled or unpaid booking cannot be marked.");

        // Only the status and UpdatedAt change; times, lines and payments stay as they are.
        b.Status = status;
        b.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<BookingRowDto>.Success(Row(b));
    }

    /// <summary>Records a payment against the balance, for a walk-in who paid on the spot.</summary>
    public async Task<Result<BookingRowDto>> RecordPaymentAsync(
        Guid organizationId, Guid id, long amountMinor, CancellationToken cancellationToken = default)
    {
        // Tracked, so the PaidMinor change below is saved.
        var b = await LoadAsync(organizationId, id, track: true, cancellationToken);
        if (b is null) return Result<BookingRowDto>.Failure("Not found.");
        if (b.Status is not (AssessBookingStatus.Confirmed or AssessBookingStatus.Completed))
            return Result<BookingRowDto>.Failure("Payments can be recorded on a confirmed booking.");
        // Zero or negative amounts are refused.
        if (amountMinor <= 0) return Result<BookingRowDto>.Failure("Enter an amount.");
        // The running total may reach TotalMinor but not pass it: with Total 5000 and Paid 2000,
        // 3000 is accepted and 3001 refused.
        if (b.PaidMinor + amountMinor > b.TotalMinor)
            return Result<BookingRowDto>.Failure("That is more than the balance still to pay.");

        b.PaidMinor += amountMinor;
        b.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<BookingRowDto>.Success(Row(b));
    }

    /// <summary>Sends the booking confirmation again to the client, for when the first one was lost.</summary>
    public async Task<Result> ResendAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        // Both are loaded before checking, and a missing organisation or booking gives the same
        // message.
        var org = await LoadOrgAsync(organizationId, cancellationToken);
        var b = await LoadAsync(organizationId, id, track: false, cancellationToken);
        if (org is null || b is null) return Result.Failure("Not found.");
        if (b.Status is not (AssessBookingStatus.Confirmed or AssessBookingStatus.Completed))
            return Result.Failure("Only a confirmed booking can be sent again.");
        if (string.IsNullOrWhiteSpace(b.Email))
            return Result.Failure("This booking has no email address.");

        // smsToo is false here, whereas staff creation passes true.
        await SendConfirmedAsync(b, org, await SettingsAsync(organizationId, track: false, cancellationToken),
            notifyStaff: false, cancellationToken, smsToo: false);
        return Result.Success();
    }

    /// <summary>Validates inputs, checks the slot is free, then inserts the booking.</summary>
    private async Task<Made> CreateCoreAsync(AssessOrganization org, CoreInput input, CancellationToken cancellationToken)
    {
        // The name must be 1 to 200 characters after trimming; validation failures carry 400.
        var name = input.Name.Trim();
        if (name.Length is 0 or > 200)
            return new Made(null, null, "Enter your name.", 400);

        // NormalisePhone reports a problem through its out parameter, and any reported error stops
        // the booking.
        var phone = NormalisePhone(input.Phone, out var phoneError);
        if (phoneError is not null) return new Made(null, null, phoneError, 400);

        // The note is optional, but a cleaned note over 1000 characters is refused.
        var note = Clean(input.Note);
        if (note is { Length: > 1000 })
            return new Made(null, null, "Keep the note under 1000 characters.", 400);

        // Duplicates collapse before counting, so [a, a, b] counts as two services.
        var ids = input.OfferIds.Distinct().ToList();
        if (ids.Count == 0) return new Made(null, null, "Choose at least one service.", 400);
        if (ids.Count > 10)
            return new Made(null, null, "Choose up to 10 services.", 400);

        // Stays null until a pass of SubmitAsync has run.
        Made? made = null;
        // Each attempt replaces the result of the one before, so a retried pass never reports a
        // failure or a booking left over from an earlier pass.
        await RetryAsync(async ct =>
        {
            // The lambda returns true only when SubmitAsync produced a booking; that is the
            // success signal handed to RetryAsync.
            made = await SubmitAsync(org, input, ids, name, phone, note, ct);
            return made.Booking is not null;
        }, cancellationToken);

        // With no result recorded, the retries ran out without a save, which is reported as the
        // slot having been taken.
        return made ?? new Made(null, null, "That time was just taken. Please choose another.", 409);
    }
}
