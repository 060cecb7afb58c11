/*
 * Defines the FluentValidation rules for the assessment sign-in, password-change, password-reset
 * and handoff-code requests, with one validator class per request type whose constructor registers
 * its rules.
 */
using FluentValidation;

namespace RalleTo.Application.Assess;

public class AssessLoginRequestValidator : AbstractValidator<AssessLoginRequest>
{
    public AssessLoginRequestValidator()
    {
        // Login checks the email only for presence and length, not for address format; NotEmpty
        // also rejects null and whitespace-only values.
        RuleFor(x => x.Email).NotEmpty().MaximumLength(256);
        RuleFor(x => x.Password).NotEmpty().MaximumLength(200);
    }
}

public class AssessChangePasswordRequestValidator : AbstractValidator<AssessChangePasswordRequest>
{
    public AssessChangePasswordRequestValidator()
    {
        RuleFor(x => x.CurrentPassword).NotEmpty();
        // New passwords must be 8 to 200 characters long, so a seven-character value fails
        // MinimumLength and an eight-character one passes.
        RuleFor(x => x.NewPassword).NotEmpty().MinimumLength(8).MaximumLength(200);
    }
}

public class AssessForgotPasswordRequestValidator : AbstractValidator<AssessForgotPasswordRequest>
{
    public AssessForgotPasswordRequestValidator()
    {
        RuleFor(x => x.Email).NotEmpty().EmailAddress().MaximumLength(256);
    }
}

public class AssessResetPasswordRequestValidator : AbstractValidator<AssessResetPasswordRequest>
{
    public AssessResetPasswordRequestValidator()
    {
        RuleFor(x => x.Token).NotEmpty().MaximumLength(200);
        RuleFor(x => x.NewPassword).NotEmpty().MinimumLength(8).MaximumLength(200);
        // Equal compares with NewPassword on the same request, so "secret12" against "secret13"
        // fails with the custom message.
        RuleFor(x => x.ConfirmPassword).NotEmpty().Equal(x => x.NewPassword)
            .WithMessage("'Confirm password' must match 'New password'.");
    }
}

public class AssessHandoffExchangeRequestValidator : AbstractValidator<AssessHandoffExchangeRequest>
{
    public AssessHandoffExchangeRequestValidator()
    {
        RuleFor(x => x.Code).NotEmpty().MaximumLength(100);
    }
}
