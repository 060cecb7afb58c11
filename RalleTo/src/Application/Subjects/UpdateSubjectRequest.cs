/*
 * Carries a subject's four editable fields, without id or timestamps; unset strings stay empty and
 * flags stay false.
 */
namespace RalleTo.Application.Subjects
{
    public record UpdateSubjectRequest
    {
        public string SubjectName { get; init; } = string.Empty;
        public string SubjectCode { get; init; } = string.Empty;
        public bool IsCore { get; init; } = false;
        public bool IsActive { get; init; } = false;
    }

}
