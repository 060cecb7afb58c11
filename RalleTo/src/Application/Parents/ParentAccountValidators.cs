/*
 * Defines the request records for setting and changing a parent password, with FluentValidation
 * rules for each. Both validators need a new password of at least 8 characters and a confirmation
 * that is filled in and equal to it. The change validator also needs the current password to be
 * filled in.
 */
using FluentValidation;

namespace RalleTo.Application.Parents;

public record ParentSetPasswordRequest
{
    public string NewPassword { get; init; } = string.Empty;
    public string ConfirmPassword { get; init; } = string.Empty;
}

public record ParentChangePasswordRequest
{
    public string CurrentPassword { get; init; } = string.Empty;
    public string NewPassword { get; init; } = string.Empty;
    public string ConfirmPassword { get; init; } = string.Empty;
}

public class ParentSetPasswordRequestValidator : AbstractValidator<ParentSetPasswordRequest>
{
    public ParentSetPasswordRequestValidator()
    {
        RuleFor(x => x.NewPassword).NotEmpty().MinimumLength(8);
        // The match is an exact string comparison, so "Password1" against "password1" fails with
        // the custom message.
        RuleFor(x => x.ConfirmPassword)
            .NotEmpty()
            .Equal(x => x.NewPassword)
            .WithMessage("'Confirm password' must match 'New password'.");
    }
}

public class ParentChangePasswordRequestValidator : AbstractValidator<ParentChangePasswordRequest>
{
    public ParentChangePasswordRequestValidator()
    {
        // Only presence is checked here; ParentAccountService compares the value against the
        // stored hash.
        RuleFor(x => x.CurrentPassword).NotEmpty();
        RuleFor(x => x.NewPassword).NotEmpty().MinimumLength(8);
        RuleFor(x => x.ConfirmPassword)
            .NotEmpty()
            .Equal(x => x.NewPassword)
            .WithMessage("'Confirm password' must match 'New password'.");
    }
}
