/*
 * Holds only the id of the school user this subscription belongs to.
 */
namespace RalleTo.Domain.Entities;

public class StatusSubscription : BaseEntity
{
    public Guid SchoolUserId { get; set; }
}
