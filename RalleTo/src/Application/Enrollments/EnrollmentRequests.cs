/*
 * FluentValidation rules for three enrollment requests; each validator only checks that the
 * identifiers it names are non-empty and does no lookups, range checks or cross-field checks.
 */
using FluentValidation;

namespace RalleTo.Application.Enrollments;

public class EnrollStudentRequestValidator : AbstractValidator<EnrollStudentRequest>
{
    public EnrollStudentRequestValidator()
    {
        RuleFor(x => x.StudentId).NotEmpty();
        RuleFor(x => x.ClassRoomId).NotEmpty();
        RuleFor(x => x.AcademicYearId).NotEmpty();
    }
}

public class BulkPromoteRequestValidator : AbstractValidator<BulkPromoteRequest>
{
    public BulkPromoteRequestValidator()
    {
        // A null or empty list fails here with this custom message, while the per-item rule below
        // rejects any empty ID inside a non-empty list.
        RuleFor(x => x.EnrollmentIds).NotEmpty()
            .WithMessage("No enrollment IDs provided.");
        RuleForEach(x => x.EnrollmentIds).NotEmpty();
        RuleFor(x => x.TargetClassRoomId).NotEmpty();
        RuleFor(x => x.TargetAcademicYearId).NotEmpty();
    }
}

public class ChangeClassRequestValidator : AbstractValidator<ChangeClassRequest>
{
    public ChangeClassRequestValidator()
    {
        RuleFor(x => x.StudentId).NotEmpty();
        RuleFor(x => x.NewClassRoomId).NotEmpty();
    }
}
