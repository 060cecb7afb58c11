/*
 * Tenant slug kinds, numbered 0 to 3 with Reserved last.
 */
namespace RalleTo.Domain.Enums;

public enum TenantSlugKind
{
    School = 0,
    AssessOrganization = 1,
    AssessSitting = 2,
    Reserved = 3
}
