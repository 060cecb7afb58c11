/*
 * Carries one required authorization token, set only at initialization.
 */
namespace RalleTo.Application.Schools;

public record AdminContactAuthorizationDto
{
    public required string AuthorizationToken { get; init; }
}
