/*
 * Pairs a class id with its display name as one selectable option.
 */
namespace RalleTo.Application.Admissions
{
    public record AdmissionClassOptionDto
    {
        public Guid Id { get; init; }
        public string ClassName { get; init; } = string.Empty;
    }
}
