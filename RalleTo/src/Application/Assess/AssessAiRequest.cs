namespace RalleTo.Application.Assess;

/// <summary>
/// What the organisation typed in to have the AI draft a quiz or survey from.
/// </summary>
public class AssessAiRequest
{
    /// <summary>Source text — an essay, a booklet chapter, pasted notes.</summary>
    public string? Text { get; init; }

    /// <summary>The topic or objective when there is no source text to draw on.</summary>
    public string? Topic { get; init; }

    /// <summary>
    /// Only "Quiz" or "Survey" pass the validator, and the match is case-sensitive.
    /// </summary>
    public string Kind { get; init; } = "Quiz"; // Quiz | Survey
    public int Count { get; init; } = 10;

    /// <summary>Audience or level — universities, midwifery licence holders, secondary.</summary>
    public string? Level { get; init; }

    /// <summary>
    /// Upper bounds for Text length and Count, both enforced by AssessAiRequestValidator.
    /// </summary>
    public const int MaxText = 40_000;
    public const int MaxCount = 20;
}
