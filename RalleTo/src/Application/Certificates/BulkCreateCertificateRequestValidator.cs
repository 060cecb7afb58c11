/*
 * FluentValidation rules for bulk certificate creation: at least one student id, a required year
 * id, a title of at most 200 characters and achievement text of at most 1000.
 */
using FluentValidation;

namespace RalleTo.Application.Certificates;

public class BulkCreateCertificateRequestValidator : AbstractValidator<BulkCreateCertificateRequest>
{
    public BulkCreateCertificateRequestValidator()
    {
        RuleFor(x => x.StudentIds).NotEmpty();
        RuleFor(x => x.AcademicYearId).NotEmpty();
        RuleFor(x => x.Title).NotEmpty().MaximumLength(200);
        RuleFor(x => x.AchievementText).NotEmpty().MaximumLength(1000);
    }
}
