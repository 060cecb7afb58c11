/*
 * Defines FluentValidation rules for creating a staff member. Names, gender, email, phone, address
 * and emergency contact are required, and phone-type numbers must be exactly 10 characters. A
 * photo is optional but is checked for type and size.
 */
using FluentValidation;

namespace RalleTo.Application.StaffMembers;

public class CreateStaffRequestValidator : AbstractValidator<CreateStaffRequest>
{
    private static readonly string[] AllowedPhotoTypes = ["image/jpeg", "image/png", "image/webp"];
    /// <summary>
    /// This is 5,242,880 bytes, and a photo of exactly that size passes because the rule uses
    /// &lt;=.
    /// </summary>
    private const long MaxPhotoSizeBytes = 5 * 1024 * 1024;

    public CreateStaffRequestValidator()
    {
        RuleFor(x => x.FirstName).NotEmpty().MaximumLength(100);
        RuleFor(x => x.LastName).NotEmpty().MaximumLength(100);
        // The When guard skips null photos, so f! is only reached with a file. Lowercasing lets
        // 'IMAGE/PNG' match.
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
        RuleFor(x => x.PhoneNumber).NotEmpty().Length(10).WithMessage("'Phone number' must be exactly 10 digits.");
        // Blank or whitespace-only WhatsApp numbers skip the length rule, which makes the field
        // optional.
        RuleFor(x => x.WhatsAppNumber).Length(10).WithMessage("'WhatsApp number' must be exactly 10 digits.").When(x => !string.IsNullOrWhiteSpace(x.WhatsAppNumber));
        RuleFor(x => x.Address).NotEmpty();
        RuleFor(x => x.EmergencyName).NotEmpty();
        RuleFor(x => x.EmergencyNumber).NotEmpty().Length(10).WithMessage("'Emergency number' must be exactly 10 digits.");
        RuleFor(x => x.HighestQualification).MaximumLength(100);
    }
}
