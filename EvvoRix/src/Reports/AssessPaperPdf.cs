namespace EvvoRix.Reports;

/// <summary>
/// API-to-API model for the assessment paper PDF: flat, tenant-shape-free.
/// The API maps its internal assessment projection into this before calling
/// <see cref="AssessPaperPdfDocument"/>. Not serialized over HTTP.
/// </summary>
public record AssessPaperPdfModel
{
    public required string OrganisationName { get; init; }
    public required string Title { get; init; }
    public string? Instructions { get; init; }
    public bool IsSurvey { get; init; }
    /// <summary>
    /// Text rather than a number; null means no total is given.
    /// </summary>
    public string? TotalMarks { get; init; }
    /// <summary>Teacher "include answer key" — anchor correct options and explanations.</summary>
    public bool AnswerKey { get; init; }
    /// <summary>
    /// Order is the printing order. Number is carried on each question rather than derived from
    /// position, so it can differ from position.
    /// </summary>
    public IReadOnlyList<AssessPaperPdfQuestion> Questions { get; init; } = [];
}

/// <summary>
/// One numbered question, flat. Fields that don't apply to its Type stay at their empty defaults
/// rather than null.
/// </summary>
public record AssessPaperPdfQuestion
{
    public int Number { get; init; }
    public required string Text { get; init; }
    /// <summary>MultipleChoice | MultiSelect | TrueFalse | Essay | Matching | Survey | MultiSelectSurvey.</summary>
    public required string Type { get; init; }
    /// <summary>
    /// Marks is text, not a number, and defaults to empty rather than null.
    /// </summary>
    public string Marks { get; init; } = string.Empty;
    public IReadOnlyList<string> Options { get; init; } = [];
    /// <summary>
    /// Indices of the correct options. Answer-key only — never populated
    /// on a question paper (no answer leakage).
    /// </summary>
    public IReadOnlyList<int> CorrectOptions { get; init; } = [];
    public IReadOnlyList<string> AcceptedAnswers { get; init; } = [];
    /// <summary>Matching only: targets in display order.</summary>
    public IReadOnlyList<string> MatchTargets { get; init; } = [];
    public string? CorrectText { get; init; }
    public string? Explanation { get; init; }
    /// <summary>
    /// SectionTitle and GroupTitle are carried on each question instead of on separate section or
    /// group records.
    /// </summary>
    public string? SectionTitle { get; init; }
    public string? GroupTitle { get; init; }
    public string? GroupInstructions { get; init; }
    /// <summary>Image bytes for the question's section image, or null.</summary>
    public byte[]? Image { get; init; }
}
