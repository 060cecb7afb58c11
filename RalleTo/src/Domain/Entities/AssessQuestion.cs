using System.Text.Json.Serialization;
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// One question on a paper — its text, options, grading fields and display rules.
/// </summary>
public class AssessQuestion : BaseEntity
{
    /// <summary>
    /// Each question belongs to one paper.
    /// </summary>
    public Guid PaperId { get; set; }
    public AssessPaper Paper { get; set; } = null!;

    /// <summary>Position within the paper.</summary>
    public int SortOrder { get; set; }

    /// <summary>
    /// The type decides which grading fields below are read.
    /// </summary>
    public AssessQuestionType Type { get; set; }
    public string Text { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to one mark.
    /// </summary>
    public decimal Marks { get; set; } = 1m;
    public bool IsRequired { get; set; }

    /// <summary>
    /// Choice text; CorrectOptionIndex and CorrectIndexes point into this array.
    /// </summary>
    public string[] Options { get; set; } = System.Array.Empty<string>();

    // ── Grading fields ──────────────────────────────────────────────────────
    // All nullable: a question is only required to carry the ones its type reads.

    /// <summary>A multiple-choice key.</summary>
    public int? CorrectOptionIndex { get; set; }

    /// <summary>A text-answer key.</summary>
    public string[] AcceptedAnswers { get; set; } = System.Array.Empty<string>();

    /// <summary>
    /// Shown after the answer is given; optional.
    /// </summary>
    public string? Explanation { get; set; }

    /// <summary>A checkbox key.</summary>
    public int[] CorrectIndexes { get; set; } = System.Array.Empty<int>();

    /// <summary>A match-columns key.</summary>
    public string[] MatchTargets { get; set; } = System.Array.Empty<string>();

    /// <summary>A numeric-answer key.</summary>
    public decimal? NumberAnswer { get; set; }
    /// <summary>
    /// Answers within NumberAnswer plus or minus this count as correct; null requires an exact
    /// match.
    /// </summary>
    public decimal? NumberTolerance { get; set; }

    /// <summary>Deducted for an incorrect attempt.</summary>
    public decimal PenaltyMarks { get; set; }

    public string? CorrectFeedback { get; set; }
    public string? IncorrectFeedback { get; set; }

    /// <summary>A heading drawn above this question.</summary>
    public string? SectionTitle { get; set; }

    // ── Grouping ──
    // A passage shared by consecutive questions. Null = no group.
    public Guid? GroupId { get; set; }
    public string? GroupTitle { get; set; }
    public string? GroupInstructions { get; set; }

    /// <summary>A picture shown above this question.</summary>
    public string? ImageUrl { get; set; }

    /// <summary>Groups questions into a pool. Null = not in any pool.</summary>
    public string? Category { get; set; }

    // ── Answer-driven visibility ──────────────────────────────────────────

    public int? ShowIfPosition { get; set; }
    public int? ShowIfOptionIndex { get; set; }

    /// <summary>Any-of alternative to <see cref="ShowIfOptionIndex"/>.</summary>
    public string? ShowIfOptionIndexes { get; set; }

    /// <summary>
    /// Draws the options as a dropdown instead of a list.
    /// </summary>
    public bool AsDropdown { get; set; }

    /// <summary>Option indexes that end the form.</summary>
    public string? EndsFormOnOptionIndexes { get; set; }

    /// <summary>
    /// Copies the question's content, options and grading fields onto a fresh, unsaved row at
    /// <paramref name="sortOrder"/>.
    /// </summary>
    public AssessQuestion Clone(int sortOrder) => new()
    {
        SortOrder = sortOrder,
        Type = Type,
        Text = Text,
        Marks = Marks,
        IsRequired = IsRequired,
        Options = System.Linq.Enumerable.ToArray(Options),
        CorrectOptionIndex = CorrectOptionIndex,
        AcceptedAnswers = System.Linq.Enumerable.ToArray(AcceptedAnswers),
        Explanation = Explanation,
        CorrectIndexes = System.Linq.Enumerable.ToArray(CorrectIndexes),
        MatchTargets = System.Linq.Enumerable.ToArray(MatchTargets),
        NumberAnswer = NumberAnswer,
        NumberTolerance = NumberTolerance,
        PenaltyMarks = PenaltyMarks,
        CorrectFeedback = CorrectFeedback,
        IncorrectFeedback = IncorrectFeedback,
        SectionTitle = SectionTitle,
        GroupId = GroupId,
        GroupTitle = GroupTitle,
        GroupInstructions = GroupInstructions,
        ImageUrl = ImageUrl,
        Category = Category,
        ShowIfPosition = ShowIfPosition,
        ShowIfOptionIndex = ShowIfOptionIndex,
        ShowIfOptionIndexes = ShowIfOptionIndexes,
        AsDropdown = AsDropdown,
        EndsFormOnOptionIndexes = EndsFormOnOptionIndexes,
    };
}
