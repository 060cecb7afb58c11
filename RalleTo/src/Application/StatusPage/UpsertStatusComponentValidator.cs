/*
 * FluentValidation rules for the status page's write requests, covering component upserts, manual
 * overrides, opening incidents and posting incident updates. Each validator checks required text
 * and length caps, and each message states its limit.
 */
using FluentValidation;

namespace RalleTo.Application.StatusPage;

public sealed class UpsertStatusComponentValidator : AbstractValidator<UpsertStatusComponentDto>
{
    public UpsertStatusComponentValidator()
    {
        // NotEmpty rejects null, empty and whitespace-only names; at 100 characters a name passes,
        // at 101 it fails.
        RuleFor(x => x.Name).NotEmpty().WithMessage("Component name is required.")
            .MaximumLength(100).WithMessage("Component name is too long (max 100 characters).");
        // Description and the key have no NotEmpty, so null passes because MaximumLength ignores
        // null.
        RuleFor(x => x.Description).MaximumLength(500).WithMessage("Description is too long (max 500 characters).");
        RuleFor(x => x.ComputedStatusKey).MaximumLength(100).WithMessage("Computed status key is too long (max 100 characters).");
        // Null passes; a set value must be at least 1, so 0 or -5 fails.
        RuleFor(x => x.StaleAfterMinutes).GreaterThan(0)
            .When(x => x.StaleAfterMinutes.HasValue)
            .WithMessage("Stale-after minutes must be greater than zero when set.");
    }
}

/// <summary>
/// Only ExpiresAt is checked here.
/// </summary>
public sealed class SetManualOverrideValidator : AbstractValidator<SetManualOverrideDto>
{
    public SetManualOverrideValidator()
    {
        RuleFor(x => x.ExpiresAt).GreaterThan(DateTimeOffset.UtcNow)
            .WithMessage("Override expiry must be in the future.");
    }
}

public sealed class OpenIncidentValidator : AbstractValidator<OpenIncidentDto>
{
    public OpenIncidentValidator()
    {
        RuleFor(x => x.Title).NotEmpty().WithMessage("Incident title is required.")
            .MaximumLength(200).WithMessage("Incident title is too long (max 200 characters).");
        RuleFor(x => x.InitialMessage).NotEmpty().WithMessage("An initial update message is required.")
            .MaximumLength(2000).WithMessage("Update message is too long (max 2000 characters).");
        // Rejects a null or empty list; whether the ids exist is not checked here.
        RuleFor(x => x.ComponentIds).NotEmpty().WithMessage("At least one affected component is required.");
    }
}

public sealed class PostIncidentUpdateValidator : AbstractValidator<PostIncidentUpdateDto>
{
    public PostIncidentUpdateValidator()
    {
        // Uses the same 2000 cap as InitialMessage, so text accepted there is accepted here.
        RuleFor(x => x.Body).NotEmpty().WithMessage("Update message is required.")
            .MaximumLength(2000).WithMessage("Update message is too long (max 2000 characters).");
    }
}
