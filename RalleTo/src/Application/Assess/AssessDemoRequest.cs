using FluentValidation;

namespace RalleTo.Application.Assess;

/// <summary>
/// The free, logged-out demo request. The visitor may type TOPIC, or paste TEXT, and
/// should not have to choose the format: Kind defaults to a quiz. Every limit below is
/// enforced HERE, never trusted from the client.
/// </summary>
public class AssessDemoRequest
{
    /// <summary>
    /// The cap on pasted text, shared with the validator; the docx reader allows far more text, so
    /// extracted text longer than this fails validation.
    /// </summary>
    public const int MaxText = 4000;

    public string Kind { get; init; } = AssessKinds.Quiz;
    public string? TurnstileToken { get; init; }

    /// <summary>Pasted study material, up to MaxText characters.</summary>
    public string? Text { get; init; }

    /// <summary>Or a topic the visitor typed.</summary>
    public string? Topic { get; init; }
}

public class AssessDemoRequestValidator : AbstractValidator<AssessDemoRequest>
{
    public AssessDemoRequestValidator()
    {
        // Kind is matched exactly, so a differently cased value fails here rather than falling
        // through to a quiz.
        RuleFor(x => x.Kind).Must(k => k == AssessKinds.Quiz || k == AssessKinds.Survey)
            .WithMessage("Kind must be Quiz or Survey.");
        // The caps use FluentValidation's own stock messages.
        RuleFor(x => x.Text).MaximumLength(AssessDemoRequest.MaxText);
        // A topic is capped well below pasted text: it is sent as one line of the generate prompt.
        RuleFor(x => x.Topic).MaximumLength(400);
        // Whitespace-only counts as empty, so at least one of Text or Topic must carry real
        // characters; if both do, the service uses Text.
        RuleFor(x => x)
            .Must(r => !string.IsNullOrWhiteSpace(r.Text) || !string.IsNullOrWhiteSpace(r.Topic))
            .WithMessage("Paste some notes or type a topic first.");
    }
}

/// <summary>
/// The demo's answer. Sample is true when the visitor is being shown the offline
/// fallback rather than a questionnaire we wrote: the UI badges it and carries
/// Notice as the one honest sentence the visitor reads above it.
/// </summary>
public class AssessDemoResultDto
{
    public string Kind { get; init; } = AssessKinds.Quiz;
    public IReadOnlyList<AssessQuestionDto> Questions { get; init; } = [];
    public bool Sample { get; init; }
    public string? Notice { get; init; }
}
