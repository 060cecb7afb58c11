/*
 * Validates a single certificate request: student, year, title and achievement text are required
 * and length-capped, while the signatory name and title fields are only capped.
 */
using FluentValidation;

namespace RalleTo.Application.Certificates;

public class CreateCertificateRequestValidator : AbstractValidator<CreateCertificateRequest>
{
    public CreateCertificateRequestValidator()
    {
        RuleFor(x => x.StudentId).NotEmpty();
        RuleFor(x => x.AcademicYearId).NotEmpty();
        RuleFor(x => x.Title).NotEmpty().MaximumLength(200);
        RuleFor(x => x.AchievementText).NotEmpty().MaximumLength(1000);
        // MaximumLength lets null through, so certificates with no signatories still pass.
        RuleFor(x => x.Signatory1Name).MaximumLength(200);
        RuleFor(x => x.Signatory1Title).MaximumLength(100);
        RuleFor(x => x.Signatory2Name).MaximumLength(200);
        RuleFor(x => x.Signatory2Title).MaximumLength(100);
    }
}
