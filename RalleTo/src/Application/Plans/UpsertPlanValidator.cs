/*
 * Checks an incoming plan's code and name for presence, length and, for the code, allowed
 * characters.
 */
namespace RalleTo.Application.Plans
{
    using FluentValidation;

    public sealed class UpsertPlanValidator : AbstractValidator<UpsertPlanDto>
    {
        public UpsertPlanValidator()
        {
            RuleFor(x => x.Code)
                .NotEmpty().WithMessage("Plan code is required.")
                .MaximumLength(64).WithMessage("Plan code is too long (max 64 characters).")
                .Matches(@"^[a-zA-Z0-9_-]+$").WithMessage("Plan code can only contain letters, numbers, hyphens and underscores.");

            RuleFor(x => x.Name)
                .NotEmpty().WithMessage("Plan name is required.")
                .MaximumLength(128).WithMessage("Plan name is too long (max 128 characters).");
        }
    }
}
