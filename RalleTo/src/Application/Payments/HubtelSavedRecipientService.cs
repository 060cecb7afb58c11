/*
 * Keeps named payout destinations for each school and returns them as flat DTOs, with the kind
 * given as its enum name. GetAllAsync reads them untracked, can narrow them to one kind, and
 * orders them by label. CreateAsync validates the request, trims the text fields and saves a new
 * row. DeleteAsync removes a row only when both its id and its school match. Every query is scoped
 * by school id, and Map is the one entity-to-DTO conversion used by both listing and creating.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payments;

/// <summary>
/// Kind carries the enum member's name as text, as produced by Map, rather than its numeric value.
/// </summary>
public record HubtelSavedRecipientDto
{
    public Guid Id { get; init; }
    public string Kind { get; init; } = string.Empty;
    public string Label { get; init; } = string.Empty;
    public string Channel { get; init; } = string.Empty;
    public string ChannelName { get; init; } = string.Empty;
    public string AccountNumber { get; init; } = string.Empty;
    public string? AccountName { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

/// <summary>
/// Kind must name a HubtelRecipientKind member. AccountName is optional, and a blank value is
/// stored as null.
/// </summary>
public record CreateHubtelSavedRecipientRequest
{
    public required string Kind { get; init; }
    public required string Label { get; init; }
    public required string Channel { get; init; }
    public required string ChannelName { get; init; }
    public required string AccountNumber { get; init; }
    public string? AccountName { get; init; }
}

/// <summary>Lists, creates and deletes named, reusable payout destinations for a school.</summary>
public class HubtelSavedRecipientService : IHubtelSavedRecipientService
{
    private readonly IApplicationDbContext _db;

    public HubtelSavedRecipientService(IApplicationDbContext db)
    {
        _db = db;
    }

    public async Task<List<HubtelSavedRecipientDto>> GetAllAsync(
        Guid schoolId, HubtelRecipientKind? kind, CancellationToken cancellationToken = default)
    {
        IQueryable<HubtelSavedRecipient> query = _db.HubtelSavedRecipients.AsNoTracking()
            .Where(r => r.SchoolId == schoolId);

        // A null kind returns every recipient of the school; a value limits the list to that kind.
        if (kind.HasValue)
        {
            query = query.Where(r => r.Kind == kind.Value);
        }

        // Sorting happens in the query before mapping, so the list comes back ordered by the
        // stored, already-trimmed label.
        return await query.OrderBy(r => r.Label).Select(r => Map(r)).ToListAsync(cancellationToken);
    }

    public async Task<Result<HubtelSavedRecipientDto>> CreateAsync(
        Guid schoolId, CreateHubtelSavedRecipientRequest request, string actor, CancellationToken cancellationToken = default)
    {
        // Enum.TryParse without the ignoreCase flag is case-sensitive, so the text must match a
        // member name including its letter case.
        if (!Enum.TryParse<HubtelRecipientKind>(request.Kind, out HubtelRecipientKind kind))
        {
            return Result<HubtelSavedRecipientDto>.Failure(new[] { "Unrecognized recipient kind." });
        }

        // The checks run in order and the first failure returns at once. A request with both a bad
        // kind and an empty label reports only the kind error.
        if (string.IsNullOrWhiteSpace(request.Label))
        {
            return Result<HubtelSavedRecipientDto>.Failure(new[] { "Enter a label for this recipient." });
        }

        if (string.IsNullOrWhiteSpace(request.AccountNumber))
        {
            return Result<HubtelSavedRecipientDto>.Failure(new[] { "Enter an account or mobile money number." });
        }

        // Label, account number and account name are trimmed, while Channel and ChannelName are
        // copied exactly as given.
        var recipient = new HubtelSavedRecipient
        {
            SchoolId = schoolId,
            Kind = kind,
            Label = request.Label.Trim(),
            Channel = request.Channel,
            ChannelName = request.ChannelName,
            AccountNumber = request.AccountNumber.Trim(),
            AccountName = string.IsNullOrWhiteSpace(request.AccountName) ? null : request.AccountName.Trim(),
            CreatedByActor = actor
        };

        _db.HubtelSavedRecipients.Add(recipient);
        await _db.SaveChangesAsync(cancellationToken);

        // Mapping happens after SaveChangesAsync, so the DTO reflects the entity as it stands once
        // the save has completed.
        return Result<HubtelSavedRecipientDto>.Success(Map(recipient));
    }

    public async Task<Result> DeleteAsync(Guid schoolId, Guid recipientId, CancellationToken cancellationToken = default)
    {
        // Matching on both the id and the school means an id that belongs to another school is
        // reported as not found instead of being deleted.
        HubtelSavedRecipient? recipient = await _db.HubtelSavedRecipients
            .FirstOrDefaultAsync(r => r.Id == recipientId && r.SchoolId == schoolId, cancellationToken);

        if (recipient is null)
        {
            return Result.Failure(new[] { "Saved recipient not found." });
        }

        _db.HubtelSavedRecipients.Remove(recipient);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    private static HubtelSavedRecipientDto Map(HubtelSavedRecipient r) => new HubtelSavedRecipientDto
    {
        Id = r.Id,
        Kind = r.Kind.ToString(),
        Label = r.Label,
        Channel = r.Channel,
        ChannelName = r.ChannelName,
        AccountNumber = r.AccountNumber,
        AccountName = r.AccountName,
        CreatedAt = r.CreatedAt
    };
}
