/*
 * Carries the fields for creating a platform admin; Role falls back to Member when the caller
 * omits it.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.PlatformAdmins;

public record CreatePlatformAdminRequest
{
    public string Email { get; init; } = string.Empty;
    public string Password { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public PlatformAdminRole Role { get; init; } = PlatformAdminRole.Member;
}
