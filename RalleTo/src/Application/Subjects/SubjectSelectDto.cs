/*
 * Trimmed subject record with only id, name and core flag, and no code, active flag or timestamps.
 */
namespace RalleTo.Application.Subjects
{
    public record SubjectSelectDto
    {
        public Guid Id { get; init; }
        public string SubjectName { get; init; } = string.Empty;
        public bool IsCore { get; init; } = false;
    }

}
