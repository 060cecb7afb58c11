/*
 * FluentValidation rules for CreateAlertRequest: a bounded title and message, a defined target
 * type, and at least one delivery channel.
 */
using FluentValidation;

namespace RalleTo.Application.Alerts;

public class CreateAlertRequestValidator : AbstractValidator<CreateAlertRequest>
{
    public CreateAlertRequestValidator()
    {
        // A null title passes; only a length over 100 fails.
        RuleFor(x => x.Title).MaximumLength(100);
        RuleFor(x => x.Message).NotEmpty().MaximumLength(500);
        RuleFor(x => x.TargetType).IsInEnum();

        RuleFor(x => x)
            .Must(x => x.SendPush || x.SendSms || x.SendEmail)
            .WithMessage("Choose at least one channel: push, SMS, or email.");
    }
}
