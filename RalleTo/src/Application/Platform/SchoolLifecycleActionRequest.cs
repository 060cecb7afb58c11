namespace RalleTo.Application.Platform;

/// <summary>
/// Payload for destructive school lifecycle actions.
/// </summary>
public record SchoolLifecycleActionRequest
{
    /// <summary>
    /// All three fields are required, so a request missing any of them cannot be created.
    /// </summary>
    public required string Password         { get; init; }
    public required string Code             { get; init; }
    public required string VerificationNote { get; init; }
}
