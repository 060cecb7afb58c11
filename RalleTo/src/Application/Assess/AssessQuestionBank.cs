using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using System.Text.Json;

namespace RalleTo.Application.Assess;

/// <summary>A stored question as the planner sees it (the question payload re-hydrated from JSON).</summary>
public class AssessBankQuestionDto
{
    public Guid Id { get; init; }
    public string Kind { get; init; } = "Quiz";
    public string Type { get; init; } = string.Empty;
    public string Text { get; init; } = string.Empty;
    public string? Category { get; init; }
    public AssessQuestionDto Question { get; init; } = new();
    public DateTimeOffset CreatedAt { get; init; }
}

public class AssessBankListDto
{
    public IReadOnlyList<AssessBankQuestionDto> Questions { get; init; } = Array.Empty<AssessBankQuestionDto>();
    /// <summary>Distinct non-empty categories in this org's bank (for the category filter).</summary>
    public IReadOnlyList<string> Categories { get; init; } = Array.Empty<string>();
    /// <summary>The cap, so the UI can show "N of 1000".</summary>
    public int Max { get; init; }
}

public class SaveBankQuestionRequest
{
    /// <summary>"Quiz" or "Survey" — which form's built-in question types apply (a bank question lives
    /// in one form or the other, by design).</summary>
    public string Kind { get; init; } = "Quiz";
    public AssessQuestionDto Question { get; init; } = new();
}

public class SaveBankQuestionRequestValidator : AbstractValidator<SaveBankQuestionRequest>
{
    /// <summary>
    /// Kind is compared case-sensitively, so "quiz" is rejected.
    /// </summary>
    public SaveBankQuestionRequestValidator()
    {
        RuleFor(x => x.Kind).Must(k => k == "Quiz" || k == "Survey").WithMessage("Kind must be Quiz or Survey.");
        RuleFor(x => x.Question).NotNull();
    }
}

/// <summary>The org's reusable question bank — one place to save a question (from a quiz, a survey, or
/// cold) and pull it into any form.</summary>
public class AssessQuestionBankService(IApplicationDbContext db) : IAssessQuestionBankService
{
    /// <summary>The most questions one organization may hold in its bank.</summary>
    public const int MaxQuestions = 1000;

    /// <summary>
    /// Web defaults use camelCase names and case-insensitive reading; stored JSON must be read back
    /// with these same options.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public async Task<AssessBankListDto> ListAsync(
        Guid organizationId, string? kind, string? search, string? category,
        CancellationToken cancellationToken = default)
    {
        var query = db.AssessBankQuestions.AsNoTracking().Where(b => b.OrganizationId == organizationId);

        // Distinct, non-empty categories — for the category filter (computed off the org-scoped base
        // query, before the kind/category/search narrowing).
        var categories = await query.Where(b => b.Category != null).Select(b => b.Category!).Distinct()
            .OrderBy(c => c).ToListAsync(cancellationToken);
        // A null, empty or unrecognised kind fails to parse and leaves the list unfiltered by
        // kind, rather than returning nothing.
        if (Enum.TryParse<AssessFormKind>(kind, ignoreCase: true, out var parsedKind)) query = query.Where(b => b.Kind == parsedKind);
        if (!string.IsNullOrWhiteSpace(category)) query = query.Where(b => b.Category == category);
        if (!string.IsNullOrWhiteSpace(search))
        {
            // Both sides are lower-cased, so the match ignores case. For example, " Photo "
            // becomes "photo" and matches "Photosynthesis".
            var term = search.Trim().ToLower();
            query = query.Where(b => b.Text.ToLower().Contains(term));
        }

        // Newest first; the returned list is capped here.
        var rows = await query.OrderByDescending(b => b.CreatedAt).Take(200).ToListAsync(cancellationToken);
        return new AssessBankListDto { Questions = rows.Select(ToDto).ToList(), Categories = categories, Max = MaxQuestions };
    }

    public async Task<Result<AssessBankQuestionDto>> AddAsync(
        Guid organizationId, Guid userId, SaveBankQuestionRequest request,
        CancellationToken cancellationToken = default)
    {
        // Any Kind other than the exact string "Survey" is treated as a quiz here; the validator
        // limits Kind to "Quiz" or "Survey" before this runs.
        var survey = request.Kind == "Survey";
        var detached = request.Question.Detached(keepPlacement: false); // a bank question gets its own identity
        // The question is validated as the only question at index 0, so any error comes back
        // prefixed "Question 1: "; the next line strips that prefix because a bank question has no
        // position.
        var error = AssessQuestionRules.Validate(detached, 0, [detached], survey, out var cleaned);
        if (error != null) return Result<AssessBankQuestionDto>.Failure([error.Replace("Question 1: ", string.Empty)]);

        // The cap is checked after validation, so an invalid question reports its own error even
        // when the bank is full. Count and insert are separate steps, so two concurrent adds at
        // 999 can both pass.
        var count = await db.AssessBankQuestions.CountAsync(b => b.OrganizationId == organizationId, cancellationToken);
        if (count >= MaxQuestions)
            return Result<AssessBankQuestionDto>.Failure([$"The question bank holds up to {MaxQuestions} questions. Delete some first."]);

        // Store the cleaned projection (valid type names, trimmed text) — the form view stays the same DTO.
        detached = new AssessQuestionDto
        {
            Type = cleaned.Type.ToString(), Text = cleaned.Text, Marks = cleaned.Marks, IsRequired = cleaned.IsRequired,
            Options = cleaned.Options, CorrectOptionIndex = cleaned.CorrectOptionIndex,
            AcceptedAnswers = cleaned.AcceptedAnswers, Explanation = cleaned.Explanation,
            CorrectIndexes = cleaned.CorrectIndexes, MatchTargets = cleaned.MatchTargets,
            NumberAnswer = cleaned.NumberAnswer, NumberTolerance = cleaned.NumberTolerance,
            PenaltyMarks = cleaned.PenaltyMarks, CorrectFeedback = cleaned.CorrectFeedback, IncorrectFeedback = cleaned.IncorrectFeedback,
            ImageUrl = cleaned.ImageUrl, Category = cleaned.Category,
        };
        var entity = new AssessBankQuestion
        {
            OrganizationId = organizationId,
            CreatedByUserId = userId,
            Kind = survey ? AssessFormKind.Survey : AssessFormKind.Quiz,
            Type = detached.Type,
            Text = RichText.Plain(detached.Text),
            Category = detached.Category,
            QuestionJson = JsonSerializer.Serialize(detached, Json),
        };
        db.AssessBankQuestions.Add(entity);
        await db.SaveChangesAsync(cancellationToken);
        return Result<AssessBankQuestionDto>.Success(ToDto(entity));
    }

    public async Task<Result> DeleteAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        // Filtering by organization as well as id means another organization's question reads as
        // not found.
        var entity = await db.AssessBankQuestions.FirstOrDefaultAsync(
            b => b.Id == id && b.OrganizationId == organizationId, cancellationToken);
        if (entity == null) return Result.Failure(["Question not found."]);
        db.AssessBankQuestions.Remove(entity);
        await db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Kind is returned as the enum name, so it matches the "Quiz" and "Survey" strings used in
    /// requests.
    /// </summary>
    private static AssessBankQuestionDto ToDto(AssessBankQuestion b) => new()
    {
        Id = b.Id,
        Kind = b.Kind.ToString(),
        Type = b.Type,
        Text = b.Text,
        Category = b.Category,
        Question = JsonSerializer.Deserialize<AssessQuestionDto>(b.QuestionJson, Json) ?? new AssessQuestionDto(),
        CreatedAt = b.CreatedAt,
    };
}
