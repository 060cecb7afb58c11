using System.Net.Mail;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using EvvoRix.Email;

namespace RalleTo.Application.Waitlist;

/// <inheritdoc />
public class WaitlistService : IWaitlistService
{
    /// <summary>Where new sign-up emails get delivered.</summary>
    private const string TeamRecipient = "team@waitlist.example";

    private readonly IApplicationDbContext _db;
    private readonly IEmailSender _email;

    public WaitlistService(IApplicationDbContext db, IEmailSender email)
    {
        _db = db;
        _email = email;
    }

    /// <inheritdoc />
    public async Task<Result<JoinWaitlistResult>> JoinAsync(
        JoinWaitlistRequest request, string source = "landing", CancellationToken cancellationToken = default)
    {
        // Validate trims and lower-cases the email before anything else, so the duplicate check,
        // the unique index and the stored value all compare the same form.
        string? invalid = Validate(request, out var email, out var country);
        if (invalid is not null)
            return Result<JoinWaitlistResult>.Failure(invalid);

        // Already on the list: report that instead of adding a second row.
        if (await _db.ExpansionWaitlistEntries.AnyAsync(e => e.Email == email, cancellationToken))
            return Result<JoinWaitlistResult>.Success(new JoinWaitlistResult(AlreadyJoined: true));

        // Country cannot be null here, because Validate only returns null after the country check
        // has passed.
        var entry = new ExpansionWaitlistEntry
        {
            Email = email,
            Name = request.Name.Trim(),
            Country = country!,
            Organisation = Clean(request.Organisation),
            Role = Clean(request.Role),
            Phone = Clean(request.Phone),
            Notes = Clean(request.Notes),
            Source = source,
        };
        _db.ExpansionWaitlistEntries.Add(entry);

        try
        {
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException)
        {
            // Two signups can race past the check above. The unique index has the last word,
            // so the slower one lands here and is reported the same way.
            if (await AlreadyThereAsync(email, cancellationToken))
                return Result<JoinWaitlistResult>.Success(new JoinWaitlistResult(AlreadyJoined: true));
            // The row is not there, so the failure had another cause and is passed on unchanged.
            throw;
        }

        // The emails go out only after the save succeeds, so repeat sign-ups and raced duplicates
        // never receive them.
        string countryName = WaitlistCountries.NameOf(entry.Country);
        await _email.SendAsync(email, entry.Name, "You are on the Renvovex list",
            WaitlistEmails.JoinedHtml(entry.Name, countryName), cancellationToken);
        await _email.SendAsync(TeamRecipient, null, "New waitlist signup from " + countryName,
            WaitlistEmails.NewEntryHtml(entry.Name, entry.Email, countryName,
                entry.Organisation, entry.Role, entry.Phone, entry.Notes), cancellationToken);

        return Result<JoinWaitlistResult>.Success(new JoinWaitlistResult(AlreadyJoined: false));
    }

    /// <inheritdoc />
    public async Task<PagedResult<WaitlistEntryDto>> ListAsync(
        int page, int pageSize, string? search, string? country, bool? contacted,
        CancellationToken cancellationToken = default)
    {
        // Out-of-range paging is corrected rather than rejected: page 0 becomes 1, and a page size
        // of 500 becomes 100.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        IQueryable<ExpansionWaitlistEntry> query = _db.ExpansionWaitlistEntries.AsNoTracking().AsQueryable();

        // The filter is upper-cased to match the stored country codes, which Validate normalises
        // the same way.
        if (!string.IsNullOrWhiteSpace(country))
            query = query.Where(e => e.Country == country.Trim().ToUpper());
        if (contacted.HasValue)
            query = query.Where(e => (e.ContactedAt != null) == contacted.Value);
        if (!string.IsNullOrWhiteSpace(search))
        {
            // Email is matched without ToLower because it is always stored lower-cased; Name and
            // Organisation keep their casing and are lowered in the query.
            string term = search.Trim().ToLower();
            query = query.Where(e => e.Email.Contains(term) || e.Name.ToLower().Contains(term)
                || (e.Organisation != null && e.Organisation.ToLower().Contains(term)));
        }

        // The count runs on the filtered query before paging, so TotalCount is the number of
        // matches, not the size of this page.
        int total = await query.CountAsync(cancellationToken);
        // Newest first. With page 3 and page size 20, the first 40 matches are skipped.
        var items = await query.OrderByDescending(e => e.CreatedAt)
            .Skip((page - 1) * pageSize).Take(pageSize)
            .ToListAsync(cancellationToken);

        return new PagedResult<WaitlistEntryDto>
        {
            Items = items.Select(Map).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = total,
        };
    }

    /// <inheritdoc />
    public async Task<WaitlistSummaryDto> SummaryAsync(CancellationToken cancellationToken = default)
    {
        // The cut-off is taken once, so every row is measured against the same instant.
        var weekAgo = DateTimeOffset.UtcNow.AddDays(-7);

        // One pass over the rows, aggregated in memory: the list is small at this stage and this
        // keeps it to a single query instead of several per-country ones.
        var rows = await _db.ExpansionWaitlistEntries
            .AsNoTracking()
            .Select(e => new { e.Country, Contacted = e.ContactedAt != null, e.CreatedAt })
            .ToListAsync(cancellationToken);

        // Countries with the most sign-ups come first, and ties are ordered by display name.
        var countries = rows
            .GroupBy(r => r.Country)
            .Select(g => new WaitlistCountryCountDto(
                g.Key, WaitlistCountries.NameOf(g.Key), g.Count(), g.Count(r => !r.Contacted)))
            .OrderByDescending(x => x.Count)
            .ThenBy(x => x.CountryName)
            .ToList();

        return new WaitlistSummaryDto(
            Total: rows.Count,
            NotContacted: rows.Count(r => !r.Contacted),
            Last7Days: rows.Count(r => r.CreatedAt >= weekAgo),
            ByCountry: countries);
    }

    /// <inheritdoc />
    public async Task<Result<WaitlistEntryDto>> UpdateAsync(
        Guid id, UpdateWaitlistEntryRequest request, string? adminName, CancellationToken cancellationToken = default)
    {
        var entry = await _db.ExpansionWaitlistEntries.FirstOrDefaultAsync(e => e.Id == id, cancellationToken);
        if (entry is null)
            return Result<WaitlistEntryDto>.Failure("That person is not on the list.");

        // The note is trimmed before its length is checked, so surrounding whitespace does not
        // count, and a blank note becomes null, which clears it.
        string? note = Clean(request.InternalNote);
        if (note is not null && note.Length > 1000)
            return Result<WaitlistEntryDto>.Failure("The note is too long (1000 characters at most).");

        // Contacted is set when someone logs it: stamp who and when, and keep the original
        // values if it is already marked, so re-saving a note does not overwrite that record.
        if (request.Contacted)
        {
            if (entry.ContactedAt is null)
            {
                entry.ContactedAt = DateTimeOffset.UtcNow;
                entry.ContactedBy = adminName;
            }
        }
        else
        {
            // Unmarking drops both the time and the person, so a later re-mark records fresh
            // values.
            entry.ContactedAt = null;
            entry.ContactedBy = null;
        }

        entry.InternalNote = note;
        // This is stamped on every save, even when neither field changed.
        entry.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);
        return Result<WaitlistEntryDto>.Success(Map(entry));
    }

    /// <summary>Detach whatever a failed save left in the change tracker, then look up the row.</summary>
    private async Task<bool> AlreadyThereAsync(string email, CancellationToken cancellationToken)
    {
        // The context is scoped, so the failed insert is still tracked; drop it before querying.
        foreach (var tracked in _db.ExpansionWaitlistEntries.Local.Where(x => x.Email == email).ToList())
            _db.ExpansionWaitlistEntries.Remove(tracked);

        // AsNoTracking reads the database rather than anything still held locally.
        return await _db.ExpansionWaitlistEntries.AsNoTracking()
            .AnyAsync(e => e.Email == email, cancellationToken);
    }

    /// <summary>
    /// Normalises and checks a signup. Returns a user-facing message, or null when the request is good.
    /// On success country holds the validated code, upper-cased and trimmed.
    /// </summary>
    internal static string? Validate(JoinWaitlistRequest r, out string email, out string? country)
    {
        // Both out values are assigned before any return, so callers always receive them, even
        // when validation fails.
        email = (r.Email ?? string.Empty).Trim().ToLowerInvariant();
        country = WaitlistCountries.Normalise(r.Country);

        // A name must be 2 to 100 characters after trimming; a missing name counts as length 0 and
        // fails.
        int nameLength = (r.Name ?? string.Empty).Trim().Length;
        if (nameLength is < 2 or > 100)
            return "Please tell us your name.";

        if (!IsEmail(email))
            return "Please enter a valid email address.";

        if (country is null)
            return "Please choose your country.";

        // These limits are measured after trimming, which matches what Clean will store.
        if ((r.Organisation?.Trim().Length ?? 0) > 200)
            return "The school or organisation name is too long (200 characters at most).";
        if ((r.Role?.Trim().Length ?? 0) > 60)
            return "Your role is too long (60 characters at most).";
        if ((r.Phone?.Trim().Length ?? 0) > 30)
            return "That phone number is too long.";
        if ((r.Notes?.Trim().Length ?? 0) > 500)
            return "Your message is too long (500 characters at most).";

        return null;
    }

    /// <summary>Basic syntactic check, then a parse that mail systems will agree with.</summary>
    private static bool IsEmail(string email)
    {
        if (email.Length < 5 || email.Length > 254)
            return false;

        try
        {
            // Comparing Address with the input rejects inputs that parse to a different address,
            // such as a display name wrapped around one.
            var address = new MailAddress(email);
            // MailAddress accepts a bare host ("a@b"); we want a dotted domain.
            return address.Address == email && address.Host.Contains('.');
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>Trim a free-text field, and turn an empty one into null.</summary>
    private static string? Clean(string? value)
    {
        string? trimmed = value?.Trim();
        return string.IsNullOrEmpty(trimmed) ? null : trimmed;
    }

    private static WaitlistEntryDto Map(ExpansionWaitlistEntry e) => new(
        e.Id, e.Name, e.Email, e.Country, WaitlistCountries.NameOf(e.Country),
        e.Organisation, e.Role, e.Phone, e.Notes, e.Source,
        e.CreatedAt, e.ContactedAt, e.ContactedBy, e.InternalNote);
}
