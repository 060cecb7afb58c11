/*
 * FluentValidation rules for remark requests: a save needs academic year, classroom, term and a
 * non-empty entry list, and each entry is then checked on its own.
 */
using FluentValidation;

namespace RalleTo.Application.Remarks;

public class SaveRemarksRequestValidator : AbstractValidator<SaveRemarksRequest>
{
    public SaveRemarksRequestValidator()
    {
        RuleFor(x => x.AcademicYearId).NotEmpty();
        RuleFor(x => x.ClassRoomId).NotEmpty();
        RuleFor(x => x.TermId).NotEmpty();
        RuleFor(x => x.Entries).NotEmpty();
        RuleForEach(x => x.Entries).ChildRules(entry =>
        {
            entry.RuleFor(e => e.EnrollmentId).NotEmpty();
            // Text fields only have length caps, so null or empty text passes.
            entry.RuleFor(e => e.Conduct).MaximumLength(500);
            entry.RuleFor(e => e.Interest).MaximumLength(500);
            entry.RuleFor(e => e.Attitude).MaximumLength(500);
            entry.RuleFor(e => e.TeachersRemarks).MaximumLength(1000);
            // DaysPresent is optional: the non-negative rule runs only when a value is present, so
            // null passes, 0 passes and -1 fails.
            entry.When(e => e.DaysPresent.HasValue,
                       () => entry.RuleFor(e => e.DaysPresent!.Value).GreaterThanOrEqualTo(0));
        });
    }
}

public class RemarkActionRequestValidator : AbstractValidator<RemarkActionRequest>
{
    public RemarkActionRequestValidator()
        => RuleFor(x => x.RemarkIds).NotEmpty();
}
