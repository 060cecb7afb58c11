/*
 * FluentValidation rule sets for the account request DTOs: login, school-admin creation, staff and
 * user invites, permission changes, and password and email changes. Each validator only registers
 * rules in its constructor, and FluentValidation runs them when the request is validated. Across
 * these validators, new passwords need at least 8 characters and e-mails must be well formed.
 */
using FluentValidation;

namespace RalleTo.Application.Accounts;

public class LoginRequestValidator : AbstractValidator<LoginRequest>
{
    public LoginRequestValidator()
    {
        RuleFor(x => x.Email).NotEmpty().EmailAddress();
        RuleFor(x => x.Password).NotEmpty();
    }
}

public class CreateSchoolAdminRequestValidator : AbstractValidator<CreateSchoolAdminRequest>
{
    public CreateSchoolAdminRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty();
        RuleFor(x => x.Email).NotEmpty().EmailAddress();
        RuleFor(x => x.Password).NotEmpty().MinimumLength(8);
        // The phone number is optional here: a null, empty or whitespace value skips the length
        // rule. Otherwise Length(10) counts characters, so "0241234567" passes and "024 123 4567"
        // (12 characters) fails.
        RuleFor(x => x.PhoneNumber).Length(10).WithMessage("'Phone number' must be exactly 10 digits.")
            .When(x => !string.IsNullOrWhiteSpace(x.PhoneNumber));
    }
}

public class InviteStaffAsUserRequestValidator : AbstractValidator<InviteStaffAsUserRequest>
{
    public InviteStaffAsUserRequestValidator()
    {
        // A permission list is required only when the role is Member; other roles may send an
        // empty list.
        RuleFor(x => x.Permissions).NotEmpty().WithMessage("At least one permission is required for a Member.")
            .When(x => x.Role == Domain.Enums.SchoolUserRole.Member);
        // This rule applies whatever the role, so any entry that is present must be a non-empty
        // string.
        RuleForEach(x => x.Permissions).NotEmpty();
    }
}

public class InviteUserRequestValidator : AbstractValidator<InviteUserRequest>
{
    public InviteUserRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(150);
        RuleFor(x => x.Email).NotEmpty().EmailAddress();
        // Unlike admin creation, the phone number is required. WithMessage replaces only the
        // Length message, so an empty value reports NotEmpty's default message.
        RuleFor(x => x.PhoneNumber).NotEmpty().Length(10).WithMessage("'Phone number' must be exactly 10 digits.");
        RuleFor(x => x.Permissions).NotEmpty().WithMessage("At least one permission is required for a Member.")
            .When(x => x.Role == Domain.Enums.SchoolUserRole.Member);
        RuleForEach(x => x.Permissions).NotEmpty();
    }
}

public class SetUserPermissionsRequestValidator : AbstractValidator<SetUserPermissionsRequest>
{
    public SetUserPermissionsRequestValidator()
    {
        RuleFor(x => x.Permissions).NotEmpty().WithMessage("At least one permission is required for a Member.")
            .When(x => x.Role == Domain.Enums.SchoolUserRole.Member);
        RuleForEach(x => x.Permissions).NotEmpty();
    }
}

public class ChangePasswordRequestValidator : AbstractValidator<ChangePasswordRequest>
{
    public ChangePasswordRequestValidator()
    {
        RuleFor(x => x.CurrentPassword).NotEmpty();
        RuleFor(x => x.NewPassword).NotEmpty().MinimumLength(8);
        // Equal compares against NewPassword on the same request. The custom message applies only
        // to a mismatch, not to an empty value.
        RuleFor(x => x.ConfirmPassword).NotEmpty().Equal(x => x.NewPassword).WithMessage("'Confirm password' must match 'New password'.");
    }
}

public class RequestEmailChangeRequestValidator : AbstractValidator<RequestEmailChangeRequest>
{
    public RequestEmailChangeRequestValidator()
    {
        RuleFor(x => x.CurrentPassword).NotEmpty();
        RuleFor(x => x.NewEmail).NotEmpty().EmailAddress();
    }
}

public class ConfirmEmailChangeRequestValidator : AbstractValidator<ConfirmEmailChangeRequest>
{
    public ConfirmEmailChangeRequestValidator()
    {
        // The value must be exactly six ASCII digits: "012345" passes, while "12345" or "12 345"
        // fail.
        RuleFor(x => x.Code).NotEmpty().Matches(@"^[0-9]{6}$").WithMessage("'Code' must be a 6-digit number.");
    }
}

public class ForgotPasswordRequestValidator : AbstractValidator<ForgotPasswordRequest>
{
    public ForgotPasswordRequestValidator()
    {
        RuleFor(x => x.Email).NotEmpty().EmailAddress();
    }
}

public class ResetPasswordRequestValidator : AbstractValidator<ResetPasswordRequest>
{
    public ResetPasswordRequestValidator()
    {
        RuleFor(x => x.Token).NotEmpty();
        RuleFor(x => x.NewPassword).NotEmpty().MinimumLength(8);
        // These are the same confirm-password rules as the change-password validator, so the two
        // should be kept alike.
        RuleFor(x => x.ConfirmPassword).NotEmpty().Equal(x => x.NewPassword).WithMessage("'Confirm password' must match 'New password'.");
    }
}
