/*
 * Defines FluentValidation rules for updating a staff member. Names, gender, email, phone, address
 * and emergency contact are required, and phone-type numbers must be exactly 10 characters. A
 * photo is optional but is checked for type and size.
 */
using FluentValidation;

namespace RalleTo.Application.StaffMembers;

public class UpdateStaffRequestValidator : AbstractValidator<UpdateStaffRequest>
{
    private static readonly string[] AllowedPhotoTypes = ["image/jpeg", "image/png", "image/webp"];
    /// <summary>
    /// This is 5 MiB (5,242,880 bytes), and the comparison below is inclusive.
    /// </summary>
    private const long MaxPhotoSizeBytes = 5 * 1024 * 1024;

    public UpdateStaffRequestValidator()
    {
        RuleFor(x => x.FirstName).NotEmpty().MaximumLength(100);
        RuleFor(x => x.LastName).NotEmpty().MaximumLength(100);
        // Both photo rules run only when a photo is supplied, so leaving it null keeps the photo
        // check out of validation.
        RuleFor(x => x.Photo)
            .Must(f => AllowedPhotoTypes.Contains(f!.ContentType.ToLowerInvariant()))
            .WithMessage("Photo must be a JPEG, PNG, or WebP image.")
            .When(x => x.Photo is not null);
        RuleFor(x => x.Photo)
            .Must(f => f!.Length <= MaxPhotoSizeBytes)
            .WithMessage("Photo must be 5MB or smaller.")
            .When(x => x.Photo is not null);
        RuleFor(x => x.Gender).NotEmpty().MaximumLength(20);
        RuleFor(x => x.Email).NotEmpty().EmailAddress();
        // Length(10) counts characters, not digits. NotEmpty reports blank input separately before
        // the length error.
        RuleFor(x => x.PhoneNumber).NotEmpty().Length(10).WithMessage("'Phone number' must be exactly 10 digits.");
        RuleFor(x => x.WhatsAppNumber).Length(10).WithMessage("'WhatsApp number' must be exactly 10 digits.").When(x => !string.IsNullOrWhiteSpace(x.WhatsAppNumber));
        RuleFor(x => x.Address).NotEmpty();
        RuleFor(x => x.EmergencyName).NotEmpty();
        RuleFor(x => x.EmergencyNumber).NotEmpty().Length(10).WithMessage("'Emergency number' must be exactly 10 digits.");
        // There is no NotEmpty here, so a null or empty qualification passes.
        RuleFor(x => x.HighestQualification).MaximumLength(100);
    }
}
