/*
 * Holds one school's running wallet balance and the time of its latest entry.
 */
namespace RalleTo.Domain.Entities;

public class SchoolWallet : BaseEntity
{
    public Guid SchoolId { get; set; }
    public School School { get; set; } = null!;

    // Whole pesewas.
    public long BalanceMinor { get; set; }

    public DateTimeOffset? LastEntryAt { get; set; }
}
