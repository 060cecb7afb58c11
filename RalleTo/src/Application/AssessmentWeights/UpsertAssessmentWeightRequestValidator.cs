/*
 * Limits each weight to above 0 and at most 1000, with its own message for each bound.
 */
using FluentValidation;

namespace RalleTo.Application.AssessmentWeights;

public class UpsertAssessmentWeightRequestValidator : AbstractValidator<UpsertAssessmentWeightRequest>
{
    public UpsertAssessmentWeightRequestValidator()
    {
        // Bounds apply to each field on its own: 0.5 passes, 0 fails, 1000 passes and 1000.01
        // fails.
        RuleFor(x => x.ClassScore)
            .GreaterThan(0).WithMessage("Class score must be greater than 0.")
            .LessThanOrEqualTo(1000).WithMessage("Class score cannot exceed 1000.");

        RuleFor(x => x.ExamScore)
            .GreaterThan(0).WithMessage("Exam score must be greater than 0.")
            .LessThanOrEqualTo(1000).WithMessage("Exam score cannot exceed 1000.");
    }
}
