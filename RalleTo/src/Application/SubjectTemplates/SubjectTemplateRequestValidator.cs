/*
 * Validates create and update subject template requests with the same rules: the name must be
 * non-empty and at most 100 characters, and the code at most 20.
 */
using FluentValidation;


namespace RalleTo.Application.SubjectTemplates;

public class CreateSubjectTemplateRequestValidator : AbstractValidator<CreateSubjectTemplateRequest>
{
    public CreateSubjectTemplateRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(100);
        // A null code passes, because the length rule skips null values.
        RuleFor(x => x.Code).MaximumLength(20);
    }
}

public class UpdateSubjectTemplateRequestValidator : AbstractValidator<UpdateSubjectTemplateRequest>
{
    public UpdateSubjectTemplateRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(100);
        RuleFor(x => x.Code).MaximumLength(20);
    }
}
