using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>
/// An answer as a person reads it: an option's text for a multiple choice, the words themselves
/// for a written answer. The answer is stored as the position or the raw value, because that is
/// what <see cref="AssessMarking"/> compares, and neither means anything to a reader.
///
/// Null when there is nothing that can be shown.
/// </summary>
public static class AssessAnswerText
{
    public static string? Given(AssessQuestion q, AssessAnswer a)
    {
        // A missing answer gives null, the same as an answer that cannot be shown.
        if (a == null)
        {
            return null;
        }
        switch (q.Type)
        {
            case AssessQuestionType.MultipleChoice:
            case AssessQuestionType.TrueFalse:
            case AssessQuestionType.Rating:
                // An index outside the options gives null instead of throwing.
                return a.SelectedOptionIndex is { } i && i >= 0 && i < q.Options.Length
                    ? RichText.Plain(q.Options[i])
                    : null;

            case AssessQuestionType.Checkboxes:
                // Stored indexes outside the options are skipped. If none remain, the answer is
                // null.
                var chosen = AssessMarking.ParseList(a.Text)
                    .Where(i => i >= 0 && i < q.Options.Length)
                    .Select(i => RichText.Plain(q.Options[i]))
                    .ToList();
                return chosen.Count == 0 ? null : string.Join(", ", chosen);

            case AssessQuestionType.Ordering:
                var order = AssessMarking.ParseList(a.Text);
                // One bad position makes the whole ordering null, because a partial order would
                // misread.
                return order.Count == 0 || order.Any(i => i < 0 || i >= q.Options.Length)
                    ? null
                    : string.Join(" > ", order.Select(i => RichText.Plain(q.Options[i])));

            case AssessQuestionType.Matching:
                var matches = AssessMarking.ParseList(a.Text);
                // Every left item is listed. One with no valid target shows "no match", so gaps
                // stay visible.
                return matches.Count == 0 ? null : string.Join("; ",
                    q.Options.Select((left, i) => RichText.Plain(left) + " = " +
                        (i < matches.Count && matches[i] >= 0 && matches[i] < q.MatchTargets.Length
                            ? RichText.Plain(q.MatchTargets[matches[i]]) : "no match")));

            case AssessQuestionType.Grid:
                var picks = AssessMarking.ParseList(a.Text);
                // Negative picks mean unanswered rows. An answer with none of its rows picked is
                // null.
                return picks.Count == 0 || picks.All(i => i < 0) ? null : string.Join("; ",
                    q.Options.Select((row, i) => RichText.Plain(row) + ": " +
                        (i < picks.Count && picks[i] >= 0 && picks[i] < q.MatchTargets.Length
                            ? RichText.Plain(q.MatchTargets[picks[i]]) : "no answer")));

            case AssessQuestionType.FileUpload:
                // Only the second part of the parsed upload is shown. An answer that does not
                // parse gives null.
                return AssessSitService.ParseUpload(a.Text) is { } up ? up.Item2 : null;

            default:
                // Other types show the raw text, and whitespace-only text gives null.
                return string.IsNullOrWhiteSpace(a.Text) ? null : a.Text;
        }
    }

    /// <summary>
    /// The right answer of a question that has one, for a review. Null for anything a person has
    /// to judge.
    /// </summary>
    public static string? Correct(AssessQuestion q) => q.Type switch
    {
        AssessQuestionType.MultipleChoice or AssessQuestionType.TrueFalse =>
            q.CorrectOptionIndex is { } i && i < q.Options.Length ? RichText.Plain(q.Options[i]) : null,
        AssessQuestionType.ShortAnswer => string.Join(" / ", q.AcceptedAnswers),
        AssessQuestionType.Checkboxes => q.CorrectIndexes.Length == 0
            ? null
            : string.Join(", ", q.CorrectIndexes.Where(i => i >= 0 && i < q.Options.Length)
                .Select(i => RichText.Plain(q.Options[i]))),
        AssessQuestionType.Number => q.NumberAnswer is { } n
            ? q.NumberTolerance is > 0
                ? $"{n:0.######} (within {q.NumberTolerance:0.######})"
                : $"{n:0.######}"
            : null,
        AssessQuestionType.Ordering => string.Join(" > ", q.Options),
        AssessQuestionType.Matching => string.Join("; ",
            q.Options.Select((left, i) => left + " = " +
                (i < q.MatchTargets.Length ? RichText.Plain(q.MatchTargets[i]) : ""))),
        _ => null,
    };
}
