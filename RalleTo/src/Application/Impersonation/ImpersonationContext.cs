using System.Security.Claims;

namespace RalleTo.Application.Impersonation;

/// <summary>
/// Everything needed to start an impersonated session: the principal to sign in with plus the
/// school and account details of the impersonated session.
/// </summary>
public record ImpersonationContext
{
    /// <summary>Pre-built principal for the impersonated session.</summary>
    public required ClaimsPrincipal Principal { get; init; }

    /// <summary>
    /// School the impersonated account belongs to; the session is scoped to this tenant.
    /// </summary>
    public required Guid SchoolId { get; init; }

    /// <summary>The <c>SchoolUser</c> that was impersonated.</summary>
    public required Guid SchoolUserId { get; init; }

    /// <summary>
    /// Taken from the impersonated account, not the platform admin.
    /// </summary>
    public required string Email { get; init; }

    public required string Name { get; init; }

    public required string SchoolName { get; init; }

    /// <summary>
    /// Copied from the school with a null-forgiving read, so a school without a slug yields null
    /// here despite the type.
    /// </summary>
    public required string Slug { get; init; }

    /// <summary>Custom domain of the school, or <c>null</c>.</summary>
    public string? Domain { get; init; }
}
