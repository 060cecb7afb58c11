using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// One custom intake question an organization chooses to ask for an <see cref="AssessEvent"/> — the kind of thing an assessment authors question-by-question (<see cref="AssessBankQuestion"/>), but with how it is answered fixed by a <see cref="AssessFieldType"/> field or answer layout instead of folded into one untyped extensibility object.
/// 
/// Every registration already gets a name and email — these are what the requester asks <em>in addition</em>, chosen per-event rather than per-platform, so two events on the same website can ask entirely different things. <see cref="RalleTo.Domain.Enums.SurveyQuestionType.InstructionText"/>/<see cref="RalleTo.Domain.Enums.SurveyQuestionType.InstructionTextAudio"/> are the only kinds a survey has with no answer shape of its own — both deliberately have none here either.
/// </summary>
public class AssessEventField : BaseEntity
{
    /// <summary>
    /// One custom question for an event, listed by SortOrder.
    /// </summary>
    public Guid EventId { get; set; }
    public AssessEvent Event { get; set; } = default!;
    public int SortOrder { get; set; }

    /// <summary>The question as a requester reads it — may carry its own sentence-ending punctuation (e.g. a trailing `?` or `.`) rather than having one appended at render time, so an AI- or teacher-drafted question need not be rewritten to drop or keep it.</summary>
    public string Label { get; set; } = string.Empty;
    /// <summary>
    /// Type decides how the answer is collected and whether Options apply.
    /// </summary>
    public AssessFieldType Type { get; set; }

    /// <summary>Only meaningful for <see cref="AssessFieldType.DropDown"/> and <see cref="AssessFieldType.RadioButton"/> — one entry per choice; empty for every other kind.</summary>
    public string[] Options { get; set; } = Array.Empty<string>();
    /// <summary>
    /// When true, a registration cannot be submitted without an answer to this field.
    /// </summary>
    public bool IsRequired { get; set; }

    /// <summary>Optional extra hint shown beneath the field at registration — distinct from <see cref="Label"/> (the question itself), only for genuine clarification need.</summary>
    public string? HelpText { get; set; }
}
