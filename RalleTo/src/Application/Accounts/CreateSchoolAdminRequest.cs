/*
 * Holds the name, email, optional phone number and password for a new school admin; the other
 * strings default to empty, not null.
 */
using RalleTo.Application.Accounts;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Accounts;

public record CreateSchoolAdminRequest
{
    public string Name { get; init; } = string.Empty;

    public string Email { get; init; } = string.Empty;

    public string? PhoneNumber { get; init; }

    public string Password { get; init; } = string.Empty;
}
