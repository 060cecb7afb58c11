/*
 * Checks a new classroom request: a required name of up to 100 characters and an optional code of
 * up to 20.
 */
using FluentValidation;

namespace RalleTo.Application.ClassRooms;

/// <summary>
/// Validates the create-classroom request.
/// </summary>
public class CreateClassRoomRequestValidator : AbstractValidator<CreateClassRoomRequest>
{
    public CreateClassRoomRequestValidator()
    {
        RuleFor(x => x.ClassName).NotEmpty().MaximumLength(100);
        When(x => !string.IsNullOrWhiteSpace(x.ClassCode), () =>
            RuleFor(x => x.ClassCode).MaximumLength(20));
        // Each subject id must be a non-default Guid; an empty list passes this rule.
        RuleForEach(x => x.SubjectIds).NotEmpty();
    }
}
