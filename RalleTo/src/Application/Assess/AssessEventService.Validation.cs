/*
 * Validates event save requests, copies them onto tracked event entities and turns registrations
 * into organiser listing rows. Validate only reads the request and returns the first failing
 * rule's message. Apply, ApplyTicketTypes and ApplyFields must run only after Validate passes,
 * because they trim names without null checks and parse field types with Enum.Parse. The apply
 * methods change the entity's collections and stage the matching adds and removes on _db.
 * ToRowsAsync loads payments and admits for a whole batch in two reads, then builds each row
 * through ToRow.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Slugs;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public partial class AssessEventService : IAssessEventService
{
    /// <summary><c>a•••@example.com</c>. The full address stays with its owner; a listing never exposes it.</summary>
    private static string MaskEmail(string email)
    {
        // An address with no '@', or one that starts with '@', is returned unchanged.
        var at = email.IndexOf('@');
        if (at <= 0) return email;
        var local = email[..at];
        var masked = local.Length > 2
            ? local[..1] + new string('•', Math.Min(3, local.Length - 2)) + local[^1]
            : local[..1] + "•";
        return masked + email[at..];
    }

    /// <summary>
    /// Null passes through, and strings at or under the limit are returned as they are.
    /// </summary>
    private static string? Truncate(string? value, int max) =>
        value is null ? null : value.Length <= max ? value : value[..max];

    /// <summary><c>null</c> with no error means "not given". The error arrives through <paramref name="error"/>.</summary>
    private static string? NormalisePhone(string? value, out string? error)
    {
        error = null;
        // Null, empty and whitespace-only input all count as "not given" rather than invalid.
        var trimmed = (value ?? string.Empty).Trim();
        if (trimmed.Length == 0) return null;

        var digits = trimmed.Count(char.IsDigit);
        // The 20-character cap applies to the trimmed input, spaces and brackets included, while
        // the seven-digit minimum counts digits only.
        if (trimmed.Length > 20 || digits < 7 || !Regex.IsMatch(trimmed, @"^\+?[0-9 \-()]+$"))
        {
            error = "That phone number is not valid.";
            return null;
        }

        // Keeps a leading plus and strips everything else but digits, so "+44 (20) 123-4567"
        // becomes "+44201234567".
        return (trimmed.StartsWith('+') ? "+" : string.Empty) +
               new string(trimmed.Where(char.IsDigit).ToArray());
    }

    /// <summary>
    /// Returns null when the answer is acceptable, else a message naming the field. Dropdown
    /// answers must match a stored option exactly, including case, and types without a rule are
    /// accepted.
    /// </summary>
    private static string? ValidateAnswer(AssessEventField field, string value) => field.Type switch
    {
        AssessFieldType.Text     => value.Length > 500 ? $"{field.Label} is too long." : null,
        AssessFieldType.LongText => value.Length > 2_000 ? $"{field.Label} is too long." : null,
        AssessFieldType.Number   => decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out _) ? null : $"{field.Label} must be a number.",
        AssessFieldType.Email    => value.Length <= 256 && EmailPattern.IsMatch(value) ? null : $"{field.Label} is not a valid email address.",
        AssessFieldType.Phone    => NormalisePhoneOnly(value) ? null : $"{field.Label} is not a valid phone number.",
        AssessFieldType.Date     => DateOnly.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _) ? null : $"{field.Label} must be a date.",
        AssessFieldType.Dropdown => field.Options.Contains(value) ? null : $"Choose one of the options for {field.Label}.",
        _ => null
    };

    /// <summary>
    /// A non-null result always comes with no error, so a blank value counts as invalid here:
    /// NormalisePhone returns null for it even though it sets no error.
    /// </summary>
    private static bool NormalisePhoneOnly(string value) =>
        NormalisePhone(value, out var error) is not null && error is null;

    private async Task<string> UniqueSlugAsync(Guid organizationId, string title, CancellationToken ct)
    {
        // A title that slugifies to something SlugRules rejects, such as an empty string, falls
        // back to "event".
        var baseSlug = Slugify(title);
        if (!SlugRules.IsValidFormat(baseSlug)) baseSlug = "event";

        // One prefix query within the organization gathers every slug that could clash with
        // baseSlug or its numbered forms, so most attempts need no further database reads.
        var taken = await _db.AssessEvents.AsNoTracking()
            .Where(e => e.OrganizationId == organizationId && e.Slug.StartsWith(baseSlug))
            .Select(e => e.Slug)
            .ToListAsync(ct);

        var candidate = baseSlug;
        var n = 2;
        // Tries baseSlug, then baseSlug-2, baseSlug-3 and so on until a candidate is not taken.
        while (taken.Contains(candidate))
        {
            var suffix = $"-{n}";
            // Keeps the result within 50 characters. For a 50-character base, suffix "-2" keeps
            // the first 48 characters, minus any trailing dashes, before adding "-2".
            var stem = baseSlug.Length + suffix.Length > 50 ? baseSlug[..(50 - suffix.Length)].TrimEnd('-') : baseSlug;
            candidate = stem + suffix;
            // A shortened stem no longer starts with baseSlug, so the prefix query could not have
            // found it. It is checked directly, and if it exists it is added to taken so the loop
            // moves on to the next number.
            if (stem != baseSlug && !taken.Contains(candidate)
                && await _db.AssessEvents.AsNoTracking().AnyAsync(e => e.OrganizationId == organizationId && e.Slug == candidate, ct))
                taken.Add(candidate);
            n++;
        }
        return candidate;
    }

    private static string Slugify(string value)
    {
        // "&" becomes "and", and every run of characters outside a-z and 0-9 becomes one dash, so
        // "Rock & Roll!" becomes "rock-and-roll". Accented letters also turn into dashes.
        var s = Regex.Replace((value ?? string.Empty).ToLowerInvariant().Replace("&", " and "), "[^a-z0-9]+", "-").Trim('-');
        // The cut to 50 characters can leave a dash at the end, which is trimmed again.
        return s.Length <= 50 ? s : s[..50].TrimEnd('-');
    }

    // ── Validation ────────────────────────────────────────────────────────
    //
    // Reads the request only. Returns null when the request is valid, else
    // the message to show. A ticket price is either 0 (free) or inside the
    // band of the event's own currency.
    private static string? Validate(SaveAssessEventRequest r, HashSet<Guid>? existingTicketIds, AssessCurrency.Rules currency)
    {
        // Checks run in a fixed order and the first failure is returned, so a request with several
        // problems reports only the earliest.
        var title = (r.Title ?? string.Empty).Trim();
        if (title.Length == 0) return "Give the event a title.";
        if (title.Length > 200) return "The title is too long (200 characters at most).";

        if (r.StartsAt == default) return "Choose when the event starts.";
        if (r.EndsAt is { } end && end <= r.StartsAt) return "The event must end after it starts.";

        if (r.RegistrationClosesAt is { } closes)
        {
            // With no end time, the ceiling is the start plus DefaultLength.
            var ceiling = r.EndsAt ?? r.StartsAt + DefaultLength;
            if (closes > ceiling) return "Registration cannot close after the event ends.";
        }

        if ((r.Description?.Length ?? 0) > 5_000) return "The description is too long (5000 characters at most).";

        if (r.IsOnline)
        {
            // The online link is optional, but when given it must be an absolute https URL.
            if (!string.IsNullOrWhiteSpace(r.OnlineUrl) && !IsHttpUrl(r.OnlineUrl))
                return "The online link must start with https://.";
        }
        else if (string.IsNullOrWhiteSpace(r.VenueName))
        {
            return "Say where the event is, or mark it as online.";
        }
        // These length caps apply whether or not the event is online.
        if ((r.VenueName?.Length ?? 0) > 200 || (r.VenueAddress?.Length ?? 0) > 500 || (r.OnlineUrl?.Length ?? 0) > 500)
            return "The venue details are too long.";

        // A null capacity passes; only a given value is range-checked.
        if (r.Capacity is { } cap and (< 1 or > MaxCapacity))
            return $"Capacity must be between 1 and {MaxCapacity}.";

        if (r.MaxGuestsPerRegistration is < 0 or > MaxGuests)
            return "Guests per registration must be between 0 and 10.";

        if ((r.ConfirmationMessage?.Length ?? 0) > 1_000)
            return "The confirmation message is too long (1000 characters at most).";

        // ── Contact ──────────────────────────────────────────────────────
        //
        // Optional; checked only when given.
        if (!string.IsNullOrWhiteSpace(r.ContactEmail))
        {
            if (r.ContactEmail.Length > 256 || !EmailPattern.IsMatch(r.ContactEmail.Trim()))
                return "The contact email is not valid.";
        }
        // NormalisePhone returns null with an error only for invalid input, so a well-formed
        // number passes here.
        if (!string.IsNullOrWhiteSpace(r.ContactPhone) && NormalisePhone(r.ContactPhone, out var phoneErr) is null && phoneErr is not null)
            return "The contact phone number is not valid.";

        // ── Ticket types ─────────────────────────────────────────────────
        if (r.TicketTypes.Count == 0) return "Add at least one ticket type.";
        if (r.TicketTypes.Count > MaxTicketTypes)
            return "An event can have up to 10 ticket types.";

        foreach (var t in r.TicketTypes)
        {
            var name = (t.Name ?? string.Empty).Trim();
            if (name.Length == 0 || name.Length > 100) return "Every ticket type needs a name (100 characters at most).";
            if ((t.Description?.Length ?? 0) > 300) return "A ticket description is too long (300 characters at most).";

            // 0 is a valid price (free); anything else must sit inside the
            // range of this event's own currency.
            if (t.PriceMinor != 0 && (t.PriceMinor < currency.MinPriceMinor || t.PriceMinor > currency.MaxPriceMinor))
                return $"A ticket price must be 0 (free) or {AssessCurrency.PriceRange(currency)}.";

            if (t.Quantity is { } qty and (< 1 or > MaxCapacity))
                return $"The number of places for {name} must be between 1 and {MaxCapacity}.";

            // When existingTicketIds is given, any ticket type carrying an Id must be one of this
            // event's own. Entries without an Id pass. When the set is null, the check is skipped.
            if (t.Id is { } tid && existingTicketIds is not null && !existingTicketIds.Contains(tid))
                return "A ticket type does not belong to this event.";
        }
        // Names cannot be null here, because the loop above already returned for any empty name.
        // Comparison is case-insensitive after trimming, so "VIP" and " vip" clash.
        if (r.TicketTypes.Select(t => t.Name.Trim().ToLowerInvariant()).Distinct().Count() != r.TicketTypes.Count)
            return "Two ticket types have the same name.";

        // ── Registration form ────────────────────────────────────────────
        if (r.Fields.Count > MaxFields)
            return "The form can have up to 10 extra questions.";

        foreach (var f in r.Fields)
        {
            var label = (f.Label ?? string.Empty).Trim();
            if (label.Length == 0 || label.Length > 100) return "Every question needs a label (100 characters at most).";
            // Enum.TryParse also accepts numeric strings such as "99", which parse to undefined
            // values, so Enum.IsDefined rejects those.
            if (!Enum.TryParse<AssessFieldType>(f.Type, ignoreCase: true, out var type) || !Enum.IsDefined(type))
                return $"The type of \"{label}\" is not valid.";
            if ((f.HelpText?.Length ?? 0) > 300) return $"The help text of \"{label}\" is too long.";

            if (type == AssessFieldType.Dropdown)
            {
                // Blank options are dropped before counting, so ["A", " ", ""] counts as one
                // option and fails the two-option minimum. The duplicate check below is
                // case-sensitive.
                var options = f.Options.Select(o => o.Trim()).Where(o => o.Length > 0).ToList();
                if (options.Count < 2)
                    return $"\"{label}\" needs at least two options.";
                if (options.Count > 30 || options.Any(o => o.Length > 100))
                    return $"\"{label}\" has too many options, or an option is too long.";
                if (options.Distinct().Count() != options.Count)
                    return $"\"{label}\" lists the same option twice.";
            }
        }

        return null;
    }

    /// <summary>
    /// Only an absolute URI whose scheme is https passes; http is rejected.
    /// </summary>
    private static bool IsHttpUrl(string value) =>
        Uri.TryCreate(value.Trim(), UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps;

    /// <summary>
    /// Whitespace-only text is stored as null, and other text is trimmed.
    /// </summary>
    private static string? Blank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>Copies the event's own details from a request that has passed Validate.</summary>
    private static void Apply(AssessEvent e, SaveAssessEventRequest r)
    {
        e.Title = r.Title.Trim();
        e.Description = Blank(r.Description);
        e.StartsAt = r.StartsAt;
        e.EndsAt = r.EndsAt;
        e.IsOnline = r.IsOnline;
        e.VenueName = Blank(r.VenueName);
        e.VenueAddress = Blank(r.VenueAddress);
        e.OnlineUrl = Blank(r.OnlineUrl);
        e.Capacity = r.Capacity;
        e.WaitlistEnabled = r.WaitlistEnabled;
        e.RegistrationClosesAt = r.RegistrationClosesAt;
        e.MaxGuestsPerRegistration = r.MaxGuestsPerRegistration;
        e.RequirePhone = r.RequirePhone;
        e.ConfirmationMessage = Blank(r.ConfirmationMessage);
        e.ContactEmail = Blank(r.ContactEmail);
        // Stores the digits-only form; a blank contact phone becomes null.
        e.ContactPhone = NormalisePhone(r.ContactPhone, out _);
    }

    private void ApplyTicketTypes(AssessEvent e, SaveAssessEventRequest r, List<AssessEventTicketType> existing)
    {
        var sort = 0;
        var keep = new HashSet<Guid>();
        foreach (var dto in r.TicketTypes)
        {
            // An Id that matches no existing ticket type falls through and creates a new one,
            // though Validate already rejects such Ids when existingTicketIds is supplied.
            var ticket = dto.Id is { } id ? existing.FirstOrDefault(t => t.Id == id) : null;
            if (ticket is null)
            {
                ticket = new AssessEventTicketType { EventId = e.Id };
                e.TicketTypes.Add(ticket);
                // New ticket types go on both the navigation collection and the DbSet, so the save
                // inserts them.
                _db.AssessEventTicketTypes.Add(ticket);
            }

            ticket.Name = dto.Name.Trim();
            ticket.Description = Blank(dto.Description);
            ticket.PriceMinor = dto.PriceMinor;
            ticket.Quantity = dto.Quantity;
            // Sort order follows the request order, starting at 0.
            ticket.SortOrder = sort++;
            keep.Add(ticket.Id);
        }

        // Ticket types no longer in the request are removed.
        foreach (var gone in existing.Where(t => !keep.Contains(t.Id)).ToList())
        {
            e.TicketTypes.Remove(gone);
            _db.AssessEventTicketTypes.Remove(gone);
        }
    }

    private void ApplyFields(AssessEvent e, SaveAssessEventRequest r)
    {
        // Every existing field is deleted and recreated, so fields get new rows on each call.
        // FieldsChanged lets a caller tell whether the form actually differs.
        foreach (var oldField in e.Fields.ToList())
        {
            e.Fields.Remove(oldField);
            _db.AssessEventFields.Remove(oldField);
        }

        var sort = 0;
        foreach (var f in r.Fields)
        {
            // Options are trimmed and stripped of blanks the same way Validate counted them.
            // Non-dropdown fields store an empty array even if the request sent options.
            var field = new AssessEventField
            {
                EventId = e.Id,
                SortOrder = sort++,
                Label = f.Label.Trim(),
                Type = Enum.Parse<AssessFieldType>(f.Type, ignoreCase: true),
                Options = Enum.Parse<AssessFieldType>(f.Type, ignoreCase: true) == AssessFieldType.Dropdown
                    ? f.Options.Select(o => o.Trim()).Where(o => o.Length > 0).ToArray()
                    : Array.Empty<string>(),
                IsRequired = f.IsRequired,
                HelpText = Blank(f.HelpText)
            };
            e.Fields.Add(field);
            _db.AssessEventFields.Add(field);
        }
    }

    private static bool FieldsChanged(AssessEvent e, SaveAssessEventRequest r)
    {
        // Compares position by position after ordering by SortOrder, which matches the order
        // ApplyFields assigns.
        var existing = e.Fields.OrderBy(f => f.SortOrder).ToList();
        if (existing.Count != r.Fields.Count) return true;
        for (var i = 0; i < existing.Count; i++)
        {
            var a = existing[i];
            var b = r.Fields[i];
            // The request is normalised the same way ApplyFields stores it, so resubmitting an
            // unchanged form returns false. A label " Age " equals a stored "Age", and a null help
            // text equals a whitespace-only one.
            if (a.Label != b.Label.Trim()) return true;
            if (!string.Equals(a.Type.ToString(), b.Type, StringComparison.OrdinalIgnoreCase)) return true;
            if (a.IsRequired != b.IsRequired) return true;
            if ((a.HelpText ?? string.Empty) != (Blank(b.HelpText) ?? string.Empty)) return true;
            if (!a.Options.SequenceEqual(b.Options.Select(o => o.Trim()).Where(o => o.Length > 0))) return true;
        }
        return false;
    }

    // ── Shaping ───────────────────────────────────────────────────────────

    /// <summary>
    /// A registration as the organiser sees it. Amount and reference come off
    /// the paid <see cref="AssessPayment"/> when there is one, because the
    /// registration's <c>TicketType</c> may since have changed price.
    /// </summary>
    private static AssessRegistrationRowDto ToRow(
        AssessEventRegistration r,
        AssessPayment? payment = null,
        AssessEventCheckIn? firstAdmit = null)
    {
        // A registration with no loaded ticket type is treated as costing 0, which makes it "Free"
        // unless a settled payment exists.
        var priceMinor = r.TicketType?.PriceMinor ?? 0;
        var paid = payment is { Status: AssessPaymentStatus.Paid or AssessPaymentStatus.Refunded };
        // How this registration is paying: a settled payment decides first,
        // otherwise the ticket's own price does (free stays free).
        var kind = paid
            ? (payment!.Status == AssessPaymentStatus.Refunded ? "Refunded" : "Paid")
            : (priceMinor > 0 ? "Complimentary" : "Free");
        return new AssessRegistrationRowDto
        {
            Id = r.Id,
            Name = r.Name,
            Email = r.Email,
            Phone = r.Phone,
            TicketTypeId = r.TicketTypeId,
            TicketType = r.TicketType?.Name ?? string.Empty,
            Guests = r.Guests,
            Status = r.Status.ToString(),
            TicketCode = r.TicketCode,
            AdmittedCount = r.AdmittedCount,
            CheckedInAt = r.CheckedInAt,
            CheckedInBy = r.CheckedInAt is not null ? firstAdmit?.ByName : null,
            CheckedInVia = r.CheckedInAt is not null ? firstAdmit?.Via : null,
            Source = r.Source.ToString(),
            PaymentKind = kind,
            AmountPaidMajor = paid ? payment!.TotalMinor / 100m : 0m,
            PaymentReference = paid ? payment!.Reference : null,
            TicketPriceMajor = priceMinor / 100m,
            RegisteredAt = r.CreatedAt,
            Note = r.Note,
            Answers = r.Answers.OrderBy(a => a.SortOrder)
                .Select(a => new AssessRegistrationAnswerDto { Label = a.Label, Value = a.Value })
                .ToList()
        };
    }

    /// <summary>One query settles who paid for which registration.</summary>
    private async Task<List<AssessRegistrationRowDto>> ToRowsAsync(IReadOnlyList<AssessEventRegistration> regs, CancellationToken ct)
    {
        // Passed to Contains so the payment query filters by these registration Ids in one read.
        var ids = regs.Select(r => r.Id).ToList();
        // Refunded counts as settled: a refunded order still happened.
        var payments = await _db.AssessPayments.AsNoTracking()
            .Where(p => p.EventRegistrationId != null && ids.Contains(p.EventRegistrationId.Value)
                        && (p.Status == AssessPaymentStatus.Paid || p.Status == AssessPaymentStatus.Refunded))
            .ToListAsync(ct);
        // When a registration has several settled payments, the one with the latest PaidAt is
        // kept.
        var latestPaymentByRegistration = payments
            .GroupBy(p => p.EventRegistrationId!.Value)
            .ToDictionary(g => g.Key, g => g.OrderByDescending(p => p.PaidAt).First());

        // One extra read for the admits of checked-in registrations, so the
        // listing can say who did the admitting. Only the first admit at or
        // after the recorded check-in is named.
        var checkedIn = regs.Where(r => r.CheckedInAt is not null).Select(r => r.Id).ToList();
        // When nothing is checked in, the admit query is skipped.
        var admits = checkedIn.Count == 0
            ? new List<AssessEventCheckIn>()
            : await _db.AssessEventCheckIns.AsNoTracking()
                .Where(c => c.Kind == AssessCheckInKind.Admit && checkedIn.Contains(c.RegistrationId))
                .OrderBy(c => c.CreatedAt)
                .ToListAsync(ct);

        return regs.Select(r =>
        {
            // The one-second allowance still matches an admit stamped slightly before the recorded
            // check-in time.
            var first = r.CheckedInAt is { } at
                ? admits.FirstOrDefault(c => c.RegistrationId == r.Id && c.CreatedAt >= at.AddSeconds(-1))
                : null;
            // Rows come back in the same order as regs.
            return ToRow(r, latestPaymentByRegistration.GetValueOrDefault(r.Id), first);
        }).ToList();
    }
}
