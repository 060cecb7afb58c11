namespace RalleTo.Application.Waitlist;

/// <summary>What an admin can change on one waitlist row.</summary>
public record UpdateWaitlistEntryRequest
{
    /// <summary>true marks the person as contacted; false clears that.</summary>
    public bool Contacted { get; init; }

    /// <summary>A private note kept with the row for the team; blank clears it.</summary>
    public string? InternalNote { get; init; }
}
