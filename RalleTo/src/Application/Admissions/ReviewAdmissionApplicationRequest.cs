namespace RalleTo.Application.Admissions;

/// <summary>Optional notes attached when accepting or rejecting an application.</summary>
public record ReviewAdmissionApplicationRequest
{
    /// <summary>Free-text review notes.</summary>
    public string? Notes { get; init; }
}
