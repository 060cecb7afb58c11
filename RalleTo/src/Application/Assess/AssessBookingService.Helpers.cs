using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>
/// Bookings: the form the customer fills in, the order taken for it, the payment noticed, the moves, the
/// cancellations, the awaiting-payment lapse, and the costs folded into what a service earned.
///
/// A booking that waits for payment holds its time only until its hold lapses.
/// </summary>
public partial class AssessBookingService : IAssessBookingService
{
    /// <summary>How long a booking holds its time while it waits for payment.</summary>
    public static readonly TimeSpan HoldLife = TimeSpan.FromMinutes(15);

    /// <summary>The image types a session's attachments may carry.</summary>
    private static readonly string[] ImageTypes = ["image/png", "image/jpeg", "image/webp"];

    /// <summary>Loose email shape.</summary>
    private static readonly Regex EmailPattern = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>What stands in someone's way. PendingPayment occupies, because what is paying for is
    /// time held.</summary>
    private static readonly AssessBookingStatus[] Active = [AssessBookingStatus.PendingPayment, AssessBookingStatus.Confirmed];

    /// <summary>How long the offer list itself is remembered.</summary>
    private static readonly TimeSpan PageCacheLife = TimeSpan.FromSeconds(60);

    /// <summary>How long an open day's slot list is remembered.</summary>
    private static readonly TimeSpan SlotsCacheLife = TimeSpan.FromSeconds(10);

    /// <summary>Everything a booking is made from.</summary>
    private sealed record CoreInput(IReadOnlyList<Guid> OfferIds, DateTimeOffset StartsAt, string Name, string Email,
        string? Phone, string? Note, IReadOnlyList<BookingAnswerInput> Answers, AssessBookingSource Source,
        bool Override, bool Public, string? DiscountCode = null);

    /// <summary>The spans that are busy between the two times: bookings holding time, and the times taken off.</summary>
    private async Task<List<BookingBusy>> BusyAsync(Guid organizationId, DateTimeOffset from, DateTimeOffset to, Guid exclude, CancellationToken ct)
    {
        // One clock reading serves the whole query, so every pending booking's hold is judged
        // against the same instant.
        var now = DateTimeOffset.UtcNow;
        // Only bookings whose blocked span overlaps the window count, as the two strict
        // comparisons show: a booking that ends exactly at the window's start does not. Completed
        // and no-show bookings still occupy their time here, and a booking waiting for payment
        // occupies it only while its hold has not lapsed.
        var bookings = await _db.AssessBookings.AsNoTracking()
            .Where(b => b.OrganizationId == organizationId && b.Id != exclude
                && b.BlockedUntil > from && b.StartsAt < to
                && (b.Status == AssessBookingStatus.Confirmed || b.Status == AssessBookingStatus.Completed
                    || b.Status == AssessBookingStatus.NoShow
                    || (b.Status == AssessBookingStatus.PendingPayment && b.HoldExpiresAt > now)))
            .Select(b => new BookingBusy(b.StartsAt, b.BlockedUntil))
            .ToListAsync(ct);

        // Blocks use the same strict overlap test, with their own end as the busy end.
        var blocks = await _db.AssessBookingBlocks.AsNoTracking()
            .Where(b => b.OrganizationId == organizationId && b.EndsAt > from && b.StartsAt < to)
            .Select(b => new BookingBusy(b.StartsAt, b.EndsAt))
            .ToListAsync(ct);

        // Blocks are appended after the bookings, so callers get a single list with bookings
        // first; nothing here sorts or merges overlapping spans.
        bookings.AddRange(blocks);
        return bookings;
    }

    /// <summary>Whether the business has accepted the payment terms.</summary>
    private async Task<bool> TermsAcceptedAsync(Guid organizationId, CancellationToken ct) =>
        await _db.AssessOrganizations.AsNoTracking()
            .Where(o => o.Id == organizationId)
            .Select(o => o.PaymentTermsAcceptedAt != null)
            .FirstAsync(ct);

    /// <summary>A booking code no other booking of the organisation has.</summary>
    private async Task<string> NewCodeAsync(Guid organizationId, CancellationToken ct)
    {
        // Each attempt is a separate existence query, so a code can pass this check and still be
        // taken by a concurrent booking before it is written. After twenty collisions in a row the
        // method gives up.
        for (var attempt = 0; attempt < 20; attempt++)
        {
            // Eight characters in the mixed style; uniqueness is checked only within the
            // organisation.
            var code = AssessCodes.Generate(CodeLength, AssessCodeStyle.Mixed);
            if (!await _db.AssessBookings.AnyAsync(b => b.OrganizationId == organizationId && b.Code == code, ct))
            {
                return code;
            }
        }

        // This is reached only when all twenty generated codes already exist for the organisation.
        throw new InvalidOperationException("Could not make a unique booking code.");
    }

    private static DateTimeOffset MonthStart()
    {
        // The month is taken in UTC, so near midnight it can differ from the business's local
        // month.
        var now = DateTimeOffset.UtcNow;
        return new DateTimeOffset(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero);
    }

    /// <summary>The answer as typed, or null when it was left blank.</summary>
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>A contact number, normalised, or null when it is nothing like one.</summary>
    private static string? NormalisePhone(string? value, out string? error)
    {
        error = null;
        // A null, empty or whitespace-only value counts as no phone at all and is not an error.
        var trimmed = (value ?? string.Empty).Trim();
        if (trimmed.Length == 0)
        {
            return null;
        }

        // Digits are counted on the trimmed text, before any formatting is stripped.
        var digits = trimmed.Count(char.IsDigit);
        // The number must have at most twenty characters, at least seven digits, and only digits,
        // spaces, dashes, brackets and one leading plus. For example, "+233 (20) 123-4567" passes
        // with twelve digits, while "12-34" fails with only four.
        if (trimmed.Length > 20 || digits < 7 || !Regex.IsMatch(trimmed, @"^\+?[0-9 \-()]+$"))
        {
            error = "That phone number is not valid.";
            return null;
        }

        // Strip the formatting people type around their number, keeping a leading plus; when it cannot be
        // normalised for the default region, the stripped number is kept.
        var e164 = (trimmed.StartsWith('+') ? "+" : string.Empty)
            + new string([.. trimmed.Where(char.IsDigit)]);

        // The default region is fixed. When the region-aware normaliser gives nothing back, the
        // stripped form is kept, so a number that passed the checks above is never dropped.
        return AssessPhone.Normalise("GH", e164).Item1 ?? e164;
    }

    /// <summary>One answer, checked before the booking is written.</summary>
    private static string? ValidateAnswer(AssessBookingField field, string value) => field.Type switch
    {
        AssessFieldType.Text => value.Length > 500 ? $"{field.Label} is too long." : null,
        AssessFieldType.LongText => value.Length > 2000 ? $"{field.Label} is too long." : null,
        AssessFieldType.Number => decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out _)
            ? null : $"{field.Label} must be a number.",
        AssessFieldType.Email => value.Length > 256 || !EmailPattern.IsMatch(value)
            ? $"{field.Label} is not a valid email address." : null,
        AssessFieldType.Phone => NormalisePhone(value, out var phoneError) is null || phoneError is not null
            ? $"{field.Label} is not a valid phone number." : null,
        AssessFieldType.Date => DateOnly.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _)
            ? null : $"{field.Label} must be a date.",
        AssessFieldType.Dropdown => field.Options.Contains(value) ? null : $"Choose one of the options for {field.Label}.",
        _ => value.Length > 500 ? $"{field.Label} is too long." : null,
    };

    /// <summary>One booking made. A non-null Error carries its status out without throwing.</summary>
    private sealed record Made(AssessBooking? Booking, AssessBookingSettings? Settings, string? Error, int Status);

    /// <summary>One booking moved, or the error and status that stopped it.</summary>
    private sealed record Moved(AssessBooking? Booking, string? Error, int Status);

    /// <summary>One booking cancelled, or the error and status that stopped it; see
    /// <see cref="Made"/>.</summary>
    private sealed record Cancelled(BookingCancelOutcome? Outcome, string? Error, int Status);
}
