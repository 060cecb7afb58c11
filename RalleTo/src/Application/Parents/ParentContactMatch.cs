namespace RalleTo.Application.Parents;

/// <summary>
/// One student-contact pairing.
/// </summary>
public record ParentContactMatch(
    Guid StudentId,
    Guid SchoolId,
    string ContactName,
    string Relationship);
