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
