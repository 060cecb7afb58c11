namespace RalleTo.Domain.Entities;

/// <summary>
/// An answer to one of the event's questions, with the question's label as it stood on sale day.
/// </summary>
public class AssessEventRegistrationAnswer : BaseEntity
{
    public Guid RegistrationId { get; set; }
    public AssessEventRegistration Registration { get; set; } = default!;
    public int SortOrder { get; set; }
    public string Label { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
