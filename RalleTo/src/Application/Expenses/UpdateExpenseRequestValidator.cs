/*
 * Applies the same rules as the create-expense validator to an update-expense request. Category
 * and date must be set, the description is required and capped at 200 characters, the amount must
 * be positive, and vendor and notes have length limits. The payment method must be a defined enum
 * value, and a receipt, when present, must be JPEG, PNG, WebP or PDF and at most 10MB.
 */
using FluentValidation;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Expenses;

public class UpdateExpenseRequestValidator : AbstractValidator<UpdateExpenseRequest>
{
    /// <summary>
    /// 10 * 1024 * 1024 = 10,485,760 bytes; a file of exactly that length still passes.
    /// </summary>
    private const long MaxReceiptSizeBytes = 10 * 1024 * 1024;

    private static readonly string[] AllowedReceiptTypes =
    [
        "image/jpeg", "image/png", "image/webp", "application/pdf"
    ];

    public UpdateExpenseRequestValidator()
    {
        RuleFor(x => x.ExpenseCategoryId)
            .NotEmpty();

        RuleFor(x => x.Description)
            .NotEmpty()
            .MaximumLength(200);

        RuleFor(x => x.AmountMajor)
            .GreaterThan(0);

        RuleFor(x => x.ExpenseDate)
            .NotEmpty();

        RuleFor(x => x.Vendor)
            .MaximumLength(150);

        RuleFor(x => x.PaymentMethod)
            .IsInEnum();

        RuleFor(x => x.Notes)
            .MaximumLength(1000);

        // When no new receipt is sent, these rules are skipped, so the update is not rejected for
        // lacking one.
        When(x => x.Receipt is not null, () =>
        {
            RuleFor(x => x.Receipt!)
                .Must(f => AllowedReceiptTypes.Contains(f.ContentType.ToLowerInvariant()))
                .WithMessage("Receipt must be a JPEG, PNG, WebP, or PDF file.");

            RuleFor(x => x.Receipt!)
                .Must(f => f.Length <= MaxReceiptSizeBytes)
                .WithMessage("Receipt must be 10MB or smaller.");
        });
    }
}
