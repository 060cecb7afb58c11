/*
 * Maps a slug to an owner id, with Kind telling which type of owner it belongs to.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class TenantSlug : BaseEntity
{
    public required string Slug { get; set; }
    public TenantSlugKind Kind { get; set; }
    public Guid OwnerId { get; set; }
}
