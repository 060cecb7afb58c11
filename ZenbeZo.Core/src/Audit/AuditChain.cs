using System.Security.Cryptography;
using System.Text;
using Microsoft.EntityFrameworkCore;
using ZenbeZo.Core.Data;

namespace ZenbeZo.Core.Audit;

/// <summary>What a walk of the audit chain found.</summary>
public sealed record AuditVerification(bool Intact, long Entries, long? BrokenAtSequence, string Reason);

/// <summary>
/// The local audit log as a hash chain: every entry carries the hash of the one before it, so an
/// entry changed or taken out shows.
/// </summary>
public static class AuditChain
{
    /// <summary>
    /// Adds the next entry to the context. Nothing is written until the caller saves, so the entry
    /// goes in with the change it records.
    /// </summary>
    public static async Task AppendAsync(LiteDbContext db, string action, string? detail, Guid? actorId,
        string actorName, DateTimeOffset when, CancellationToken cancellationToken = default)
    {
        var pending = db.LiteAuditEntries.Local.Where(e => db.Entry(e).State == EntityState.Added)
            .OrderByDescending(e => e.Sequence).FirstOrDefault();
        var previous = pending ?? await db.LiteAuditEntries.AsNoTracking()
            .OrderByDescending(e => e.Sequence).FirstOrDefaultAsync(cancellationToken);

        var entry = new LiteAuditEntry
        {
            Sequence = (previous?.Sequence ?? 0) + 1,
            At = when,
            ActorUserId = actorId,
            ActorName = actorName,
            Action = action,
            Detail = detail,
            PreviousHash = previous?.Hash ?? "",
            Hash = "",
        };
        entry.Hash = HashOf(entry);

        db.LiteAuditEntries.Add(entry);
    }

    /// <summary>Walks the chain from the first entry and stops at the first one that does not fit.</summary>
    public static async Task<AuditVerification> VerifyAsync(LiteDbContext db, CancellationToken cancellationToken = default)
    {
        var entries = await db.LiteAuditEntries.AsNoTracking().OrderBy(e => e.Sequence).ToListAsync(cancellationToken);

        long expected = 1;
        var previousHash = "";
        foreach (var entry in entries)
        {
            if (entry.Sequence != expected)
            {
                return new AuditVerification(false, entries.Count, expected, $"Entry {expected} is missing.");
            }

            if (entry.PreviousHash != previousHash || entry.Hash != HashOf(entry))
            {
                return new AuditVerification(false, entries.Count, entry.Sequence, $"Entry {entry.Sequence} has been changed.");
            }

            previousHash = entry.Hash;
            expected++;
        }

        return new AuditVerification(true, entries.Count, null, "");
    }

    private static string HashOf(LiteAuditEntry e) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("\n",
            e.Sequence, e.At.UtcTicks, e.ActorUserId?.ToString() ?? "", e.ActorName, e.Action, e.Detail ?? "", e.PreviousHash))));
}
