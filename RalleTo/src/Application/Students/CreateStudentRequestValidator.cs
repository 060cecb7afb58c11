/*
 * Checks a create-student request with FluentValidation rules built once in the constructor.
 * Names, gender, date of birth, address, emergency contact and class must be present. Optional
 * text fields are length-checked only when they hold non-whitespace text. An uploaded photo is
 * checked for type and size only when one is supplied. The digit-stripping helper at the bottom is
 * also called by the update validator.
 */
using FluentValidation;

namespace RalleTo.Application.Students;

public class CreateStudentRequestValidator : AbstractValidator<CreateStudentRequest>
{
    /// <summary>
    /// Matched against the lower-cased upload content type, so "image/PNG" passes.
    /// </summary>
    private static readonly string[] AllowedPhotoTypes = ["image/jpeg", "image/png", "image/webp"];
    /// <summary>
    /// 5 * 1024 * 1024 = 5,242,880 bytes, and a file of exactly that length passes because the
    /// check uses &lt;=.
    /// </summary>
    private const long MaxPhotoSizeBytes = 5 * 1024 * 1024; // 5MB

    public CreateStudentRequestValidator()
    {
        RuleFor(x => x.FirstName).NotEmpty().MaximumLength(100);
        RuleFor(x => x.LastName).NotEmpty().MaximumLength(100);

        // Both photo rules sit inside this block, so a request with no photo never runs them, and
        // the null-forgiving Photo! is never dereferenced as null.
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
        // The limit is a lambda, so the current UTC time is read on each validation rather than
        // once when the validator is built.
        RuleFor(x => x.DateOfBirth).NotEmpty().LessThan(_ => DateTime.UtcNow)
            .WithMessage("'Date of birth' must be in the past.");
        RuleFor(x => x.Gender).NotEmpty().MaximumLength(20);
        RuleFor(x => x.Religion).MaximumLength(50)
            .When(x => !string.IsNullOrWhiteSpace(x.Religion));
        RuleFor(x => x.PreviousSchool).MaximumLength(200)
            .When(x => !string.IsNullOrWhiteSpace(x.PreviousSchool));
        RuleFor(x => x.BloodGroup).MaximumLength(10)
            .When(x => !string.IsNullOrWhiteSpace(x.BloodGroup));
        // Length(10) counts raw characters, so "98765 43210" fails at 11; only the WhatsApp rule
        // strips separators before counting.
        RuleFor(x => x.MotherNumber).Length(10)
            .WithMessage("'Mother number' must be exactly 10 digits.")
            .When(x => !string.IsNullOrWhiteSpace(x.MotherNumber));
        RuleFor(x => x.FatherNumber).Length(10)
            .WithMessage("'Father number' must be exactly 10 digits.")
            .When(x => !string.IsNullOrWhiteSpace(x.FatherNumber));
        RuleFor(x => x.Address).NotEmpty();
        RuleFor(x => x.EmergencyName).NotEmpty();
        RuleFor(x => x.EmergencyNumber).NotEmpty().Length(10)
            .WithMessage("'Emergency number' must be exactly 10 digits.");
        RuleFor(x => x.EmergencyRelationship).NotEmpty();
        // The trailing When guards the Must as well, so a null or blank number is skipped before
        // StripToDigits sees it; "(555) 123-4567" strips to "5551234567" and passes.
        RuleFor(x => x.WhatsAppNumber).Must(v => StripToDigits(v).Length == 10)
            .WithMessage("'WhatsApp number' must be 10 digits.")
            .When(x => !string.IsNullOrWhiteSpace(x.WhatsAppNumber));
        RuleFor(x => x.CurrentClassId).NotEmpty();
    }

    /// <summary>
    /// Removes every character outside 0-9 and returns an empty string when there are no digits.
    /// </summary>
    internal static string StripToDigits(string value)
        => System.Text.RegularExpressions.Regex.Replace(value, @"[^0-9]", "");
}
