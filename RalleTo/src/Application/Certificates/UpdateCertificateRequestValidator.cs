/*
 * Update rules mirror creation: student and year are required, title is capped at 200 and
 * achievement at 1000, and the optional signatory fields are capped at 200 for names and 100 for
 * titles.
 */
using FluentValidation;

namespace RalleTo.Application.Certificates;

public class UpdateCertificateRequestValidator : AbstractValidator<UpdateCertificateRequest>
{
    public UpdateCertificateRequestValidator()
    {
        RuleFor(x => x.StudentId).NotEmpty();
        RuleFor(x => x.AcademicYearId).NotEmpty();
        RuleFor(x => x.Title).NotEmpty().MaximumLength(200);
        RuleFor(x => x.AchievementText).NotEmpty().MaximumLength(1000);
        RuleFor(x => x.Signatory1Name).MaximumLength(200);
        RuleFor(x => x.Signatory1Title).MaximumLength(100);
        RuleFor(x => x.Signatory2Name).MaximumLength(200);
        RuleFor(x => x.Signatory2Title).MaximumLength(100);
    }
}
