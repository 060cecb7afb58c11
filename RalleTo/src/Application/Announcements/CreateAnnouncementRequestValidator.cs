/*
 * Checks announcement creation requests with FluentValidation, choosing rules by target type.
 * Non-staff targets need at least one of SMS, WhatsApp or portal. Staff targets need SMS or
 * WhatsApp, must leave portal off and must list at least one staff id. Homework also needs a due
 * date.
 */
using FluentValidation;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Announcements;

public class CreateAnnouncementRequestValidator : AbstractValidator<CreateAnnouncementRequest>
{
    public CreateAnnouncementRequestValidator()
    {
        // Parents get the delivery channels (SMS / WhatsApp / in-app)...
        When(x => x.TargetType != AnnouncementTargetType.SpecificStaff, () =>
            RuleFor(x => x).Must(x => x.NotifyBySms || x.NotifyByWhatsApp || x.NotifyByPortal)
                .WithMessage("Choose at least one way to notify parents: SMS, WhatsApp or Parent Portal."));
        // ...staff get only SMS / WhatsApp.
        When(x => x.TargetType == AnnouncementTargetType.SpecificStaff, () =>
            RuleFor(x => x).Must(x => x.NotifyBySms || x.NotifyByWhatsApp)
                .WithMessage("Choose at least one way to notify staff: SMS or WhatsApp."));
        // Rules run independently. A staff request with only portal on gets two errors: this one
        // and the missing SMS/WhatsApp message.
        When(x => x.TargetType == AnnouncementTargetType.SpecificStaff, () =>
            RuleFor(x => x.NotifyByPortal)
                .Equal(false).WithMessage("Parent Portal doesn't apply to staff announcements."));
        // Null and empty lists both fail; only the count is checked, not the ids themselves.
        When(x => x.TargetType == AnnouncementTargetType.SpecificStaff, () =>
            RuleFor(x => x.StaffIds)
                .Must(ids => ids != null && ids.Count > 0)
                .WithMessage("Choose at least one staff member."));
        // Homework must say when it's due.
        When(x => x.Category == AnnouncementCategory.Homework, () =>
            RuleFor<DateOnly?>(x => x.DueDate)
                .NotNull().WithMessage("Choose a due date for this homework."));
    }
}
