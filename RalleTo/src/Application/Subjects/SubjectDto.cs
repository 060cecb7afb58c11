/*
 * Immutable record of a subject's full state; every property is init-only, so it can be set only
 * during object initialization.
 */
namespace RalleTo.Application.Subjects
{
    public record SubjectDto
    {
        public Guid Id { get; init; }
        public string SubjectName { get; init; } = string.Empty;
        public string SubjectCode { get; init; } = string.Empty;
        public bool IsCore { get; init; } = false;
        public bool IsActive { get; init; } = false;
        public DateTimeOffset CreatedAt { get; init; }
        /// <summary>
        /// Nullable, unlike CreatedAt, so it can be absent.
        /// </summary>
        public DateTimeOffset? UpdatedAt { get; init; }
    }


}
