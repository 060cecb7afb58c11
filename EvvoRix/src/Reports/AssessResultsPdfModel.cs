namespace EvvoRix.Reports;

/// <summary>
/// One row of the per-response table.
/// </summary>
public record AssessResultsPdfRow
{
    public required string Name { get; init; }
    /// <summary>
    /// Contact, Percent and Submitted have no initialiser and are not required, so they stay null
    /// unless set.
    /// </summary>
    public string Contact { get; init; }
    public required string Score { get; init; }
    public string Percent { get; init; }
    public required string Status { get; init; }
    public string Submitted { get; init; }
}

/// <summary>One question's aggregate stats.</summary>
public record AssessResultsPdfQuestion
{
    public int Number { get; init; }
    public required string Text { get; init; }
    public int Answered { get; init; }
    public int Skipped { get; init; }
    /// <summary>
    /// These stats arrive as pre-formatted text, so the report only prints them and does no
    /// arithmetic.
    /// </summary>
    public string MarksEarned { get; init; } = string.Empty;
    public string MostPickedWrong { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to an empty array, so the list is never null even when no breakdown is supplied.
    /// </summary>
    public IReadOnlyList<string> Breakdown { get; init; } = Array.Empty<string>();
}

/// <summary>
/// One person's raw answers.
/// </summary>
public record AssessResultsPdfResponse
{
    public required string Who { get; init; }
    public string Submitted { get; init; } = string.Empty;
    /// <summary>Pre-formatted answer text per question.</summary>
    public IReadOnlyList<string> Answers { get; init; } = Array.Empty<string>();
}

/// <summary>
/// Data model for the institution-style assessment/survey results PDF export: a
/// stat strip, a responses table, and — for assessments — per-question item analysis.
/// </summary>
public record AssessResultsPdfModel
{
    /// <summary>Organisation display name for the branded header.</summary>
    public required string OrganisationName { get; init; }

    /// <summary>Sitting title shown beneath the report heading.</summary>
    public required string SittingTitle { get; init; }

    /// <summary>The form's title.</summary>
    public required string FormTitle { get; init; }

    /// <summary>True for a survey (factual counts, no scores); false for an assessment.</summary>
    public bool IsSurvey { get; init; }

    /// <summary>The form's total marks — the denominator for each response's score. Assessments only.</summary>
    public decimal TotalMarks { get; init; }

    /// <summary>Stat-strip values.</summary>
    public int Submitted { get; init; }
    /// <summary>
    /// Counted separately from Submitted, so a sitting can show in-progress responses that have no
    /// row score yet.
    /// </summary>
    public int InProgress { get; init; }
    /// <summary>
    /// Average, Highest and Lowest are preformatted strings rather than numbers, so rounding and
    /// the empty-set text are decided by whoever builds the model, not by the renderer.
    /// </summary>
    public string Average { get; init; }
    public string Highest { get; init; }
    public string Lowest { get; init; }

    /// <summary>One row per response in the "Responses" table.</summary>
    public IReadOnlyList<AssessResultsPdfRow> Rows { get; init; } = [];

    /// <summary>
    /// Per (choice/score) question item analysis, in form order. Empty for a survey or
    /// when the form carries no choice/score questions.
    /// </summary>
    public IReadOnlyList<AssessResultsPdfQuestion> Questions { get; init; } = [];

    // ---------- Per-person detail — one section per capped response ----------

    /// <summary>
    /// The per-person detail section — one block per capped response: a name header
    /// followed by the question/answer (and, for assessments, correctness) table.
    /// Empty body-wise when there are no responses.
    /// </summary>
    public IReadOnlyList<AssessResultsPdfResponse> Responses { get; init; } = [];

    /// <summary>
    /// Responses shown in the detail section (after the rendering cap), or <c>null</c>
    /// when the full set fits — a footnote makes a capped slice explicit.
    /// </summary>
    public int? ResponsesShown { get; init; }
}
