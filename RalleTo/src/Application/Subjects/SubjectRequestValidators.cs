/*
 * FluentValidation rules for subject create and update requests: the name is required and at most
 * 100 characters, and the code is length-checked only when it holds non-whitespace text.
 */
using FluentValidation;

namespace RalleTo.Application.Subjects;

public class CreateSubjectRequestValidator : AbstractValidator<CreateSubjectRequest>
{
    public CreateSubjectRequestValidator()
    {
        RuleFor(x => x.SubjectName).NotEmpty().MaximumLength(100);
        // The limit applies to the untrimmed code, so surrounding spaces count toward 20 even
        // though SubjectService trims them.
        When(x => !string.IsNullOrWhiteSpace(x.SubjectCode), () =>
        {
            RuleFor(x => x.SubjectCode).MaximumLength(20);
        });
    }
}

public class UpdateSubjectRequestValidator : AbstractValidator<UpdateSubjectRequest>
{
    public UpdateSubjectRequestValidator()
    {
        RuleFor(x => x.SubjectName).NotEmpty().MaximumLength(100);
        When(x => !string.IsNullOrWhiteSpace(x.SubjectCode), () =>
        {
            RuleFor(x => x.SubjectCode).MaximumLength(20);
        });
    }
}
