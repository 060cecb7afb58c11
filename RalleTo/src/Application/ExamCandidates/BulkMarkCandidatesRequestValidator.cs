/*
 * Rejects bulk-mark requests unless both the class id and the academic year id are set, since
 * NotEmpty fails on Guid.Empty.
 */
using FluentValidation;

namespace RalleTo.Application.ExamCandidates;

public class BulkMarkCandidatesRequestValidator : AbstractValidator<BulkMarkCandidatesRequest>
{
    public BulkMarkCandidatesRequestValidator()
    {
        RuleFor(x => x.ClassRoomId).NotEmpty().WithMessage("Choose a class.");
        RuleFor(x => x.AcademicYearId).NotEmpty().WithMessage("Choose an academic year.");
    }
}
