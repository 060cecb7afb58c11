/*
 * Declares FluentValidation rules for the start, complete and Enterprise-inquiry signup requests:
 * required fields, email format, a 200-character cap on school names and ten-digit phone numbers.
 */
using FluentValidation;

namespace RalleTo.Application.SchoolSignup;

public class StartSchoolSignupRequestValidator : AbstractValidator<StartSchoolSignupRequest>
{
    public StartSchoolSignupRequestValidator()
    {
        RuleFor(x => x.SchoolName).NotEmpty().MaximumLength(200);
        RuleFor(x => x.Email).NotEmpty().EmailAddress();
        // The anchored pattern allows no spaces, dashes or leading "+", so "555-123-4567" fails;
        // the service only trims these values and does not strip such characters.
        RuleFor(x => x.Phone).NotEmpty().Matches(@"^\d{10}$").WithMessage("'Phone' must be exactly 10 digits.");
        RuleFor(x => x.AdminEmail).NotEmpty().EmailAddress();
        RuleFor(x => x.AdminPhone).NotEmpty().Matches(@"^\d{10}$").WithMessage("'Admin Phone' must be exactly 10 digits.");
    }
}

public class CompleteSchoolSignupRequestValidator : AbstractValidator<CompleteSchoolSignupRequest>
{
    public CompleteSchoolSignupRequestValidator()
    {
        // NotEmpty on a Guid rejects Guid.Empty, which is what an omitted id binds to.
        RuleFor(x => x.OnboardingRequestId).NotEmpty();
        RuleFor(x => x.PlanId).NotEmpty();
    }
}

public class EnterpriseInquiryRequestValidator : AbstractValidator<EnterpriseInquiryRequest>
{
    public EnterpriseInquiryRequestValidator()
    {
        RuleFor(x => x.SchoolName).NotEmpty().MaximumLength(200);
        RuleFor(x => x.AdminEmail).NotEmpty().EmailAddress();
        // Notes has no rule, so it may be null or of any length.
        RuleFor(x => x.AdminPhone).NotEmpty().Matches(@"^\d{10}$").WithMessage("'Admin Phone' must be exactly 10 digits.");
    }
}
