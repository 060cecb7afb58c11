/*
 * Applies the create-student field checks to an update request. Names and contact fields are
 * required, optional text is length-limited only when it has non-whitespace content, and photo
 * type and size are checked only when a new photo is attached. There is no rule for CurrentClassId
 * here. The WhatsApp check calls the create validator's digit-stripping helper, so both validators
 * accept the same number formats.
 */
using FluentValidation;

namespace RalleTo.Application.Students;

public class UpdateStudentRequestValidator : AbstractValidator<UpdateStudentRequest>
{
    private static readonly string[] AllowedPhotoTypes = ["image/jpeg", "image/png", "image/webp"];
    /// <summary>
    /// 5,242,880 bytes, inclusive.
    /// </summary>
    private const long MaxPhotoSizeBytes = 5 * 1024 * 1024; // 5MB

    public UpdateStudentRequestValidator()
    {
        RuleFor(x => x.FirstName).NotEmpty().MaximumLength(100);
        RuleFor(x => x.LastName).NotEmpty().MaximumLength(100);

        // Guarding both rules keeps an update without a new photo valid and stops Photo! from
        // being dereferenced when it is null.
        When(x => x.Photo is not null, () =>
        {
            RuleFor(x => x.Photo!)
                .Must(f => AllowedPhotoTypes.Contains(f.ContentType.ToLowerInvariant()))
                .WithMessage("Photo must be a JPEG, PNG, or WebP image.");

            RuleFor(x => x.Photo!)
                .Must(f => f.Length <= MaxPhotoSizeBytes)
                .WithMessage("Photo must be 5MB or smaller.");
        });
        RuleFor(x => x.OtherNames).MaximumLength(100)
            .When(x => !string.IsNullOrWhiteSpace(x.OtherNames));
        // DateTime.UtcNow is read on each validation, so a birth date set to any moment after the
        // current instant fails.
        RuleFor(x => x.DateOfBirth).NotEmpty().LessThan(_ => DateTime.UtcNow)
            .WithMessage("'Date of birth' must be in the past.");
        RuleFor(x => x.Gender).NotEmpty().MaximumLength(20);
        RuleFor(x => x.Religion).MaximumLength(50)
            .When(x => !string.IsNullOrWhiteSpace(x.Religion));
        RuleFor(x => x.PreviousSchool).MaximumLength(200)
            .When(x => !string.IsNullOrWhiteSpace(x.PreviousSchool));
        RuleFor(x => x.BloodGroup).MaximumLength(10)
            .When(x => !string.IsNullOrWhiteSpace(x.BloodGroup));
        RuleFor(x => x.MotherNumber).Length(10)
            .WithMessage("'Mother number' must be exactly 10 digits.")
            .When(x => !string.IsNullOrWhiteSpace(x.MotherNumber));
        RuleFor(x => x.FatherNumber).Length(10)
            .WithMessage("'Father number' must be exactly 10 digits.")
            .When(x => !string.IsNullOrWhiteSpace(x.FatherNumber));
        RuleFor(x => x.Address).NotEmpty();
        RuleFor(x => x.EmergencyName).NotEmpty();
        // NotEmpty reports a missing number first; Length then counts raw characters, separators
        // included, unlike the WhatsApp rule below.
        RuleFor(x => x.EmergencyNumber).NotEmpty().Length(10)
            .WithMessage("'Emergency number' must be exactly 10 digits.");
        RuleFor(x => x.EmergencyRelationship).NotEmpty();
        // The When clause guards the whole chain, so StripToDigits never receives null here.
        RuleFor(x => x.WhatsAppNumber).Must(v => CreateStudentRequestValidator.StripToDigits(v).Length == 10)
            .WithMessage("'WhatsApp number' must be 10 digits.")
            .When(x => !string.IsNullOrWhiteSpace(x.WhatsAppNumber));
    }
}
