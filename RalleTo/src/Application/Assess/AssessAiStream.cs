namespace RalleTo.Application.Assess;

/// <summary>
/// One event of the Assess authoring assistant's streaming reply.
/// </summary>
public class AssessAiEvent
{
    /// <summary>
    /// Tells which of the optional fields this event carries; any of them may be null.
    /// </summary>
    public string Type { get; init; } = string.Empty;
    public AssessQuestionDto? Question { get; init; }
    public string? Message { get; init; }
    /// <summary>
    /// Nullable so that events which do not report a remaining count can leave it out.
    /// </summary>
    public int? Left { get; init; }
}

/// <summary>One file's outcome in a bulk import — what it produced and what was ignored.</summary>
public class AssessImportResultDto
{
    public IReadOnlyList<AssessQuestionDto> Questions { get; init; } = Array.Empty<AssessQuestionDto>();
    public IReadOnlyList<string> Notes { get; init; } = Array.Empty<string>();
    /// <summary>
    /// Uses the same name as AssessAiEvent.Left, but here it is never null.
    /// </summary>
    public int Left { get; init; }
}
