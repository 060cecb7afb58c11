/*
 * Mark turns one answer into a MarkResult by question type. Option questions compare the chosen
 * index, and short answers match a listed answer or an equal number. Number answers must fall
 * within a tolerance. List questions read comma separated indexes through ParseList and pass a
 * fraction to Partial. Blank or unreadable answers score zero with IsCorrect null, while written
 * answers that match nothing are flagged for a teacher.
 */
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>
/// The outcome of marking one answer. Awarded is null while a teacher still
/// has to read the answer (<see cref="NeedsMarking"/>).
/// </summary>
public readonly record struct MarkResult(decimal? Awarded, bool? IsCorrect, bool NeedsMarking);

/// <summary>
/// Marks a student's answer against its question.
/// </summary>
public static class AssessMarking
{
    public static MarkResult Mark(AssessQuestion q, AssessAnswer a)
    {
        switch (q.Type)
        {
            case AssessQuestionType.MultipleChoice:
            case AssessQuestionType.TrueFalse:
                // No selection counts as unanswered: zero marks and no verdict, not the penalty.
                if (a.SelectedOptionIndex is null)
                {
                    return new MarkResult(0, null, false);
                }

                var correct = a.SelectedOptionIndex == q.CorrectOptionIndex;
                // A wrong choice returns the penalty negated, so a PenaltyMarks of 1 yields -1.
                return new MarkResult(correct ? q.Marks : -q.PenaltyMarks, correct, false);

            case AssessQuestionType.ShortAnswer:
                // Accept any listed answer, or the same number written another way.
                var typed = a.Text;
                // Both sides go through Normalise before comparing, and SameNumber lets a number
                // written in another form still match.
                if (typed is not null && q.AcceptedAnswers.Any(
                    x => AssessSitService.Normalise(x) == AssessSitService.Normalise(typed)
                        || RalleTo.Application.Common.MathText.SameNumber(x, typed)))
                {
                    return new MarkResult(q.Marks, true, false);
                }

                // An open answer still needs a teacher's eye.
                return string.IsNullOrWhiteSpace(a.Text)
                    ? new MarkResult(0, null, false)
                    : new MarkResult(null, null, true);

            case AssessQuestionType.Checkboxes:
                // Duplicates are dropped first so one box ticked twice counts once; unreadable
                // entries become -1 and count as wrong.
                var chosen = ParseList(a.Text).Distinct().ToList();
                if (chosen.Count == 0 || q.CorrectIndexes.Length == 0)
                {
                    return new MarkResult(0, null, false);
                }
                var right = chosen.Count(i => q.CorrectIndexes.Contains(i));
                var wrong = chosen.Count - right;
                // Each wrong tick cancels a right one. Example: correct {0,2,3}, chosen {0,2,4}
                // gives right 2, wrong 1 and fraction (2-1)/3, so 3 marks become 1.00.
                var fraction = (decimal)Math.Max(0, right - wrong) / q.CorrectIndexes.Length;
                return Partial(q, fraction, exact: right == q.CorrectIndexes.Length && wrong == 0);

            case AssessQuestionType.Number:
                // Accept a written number within the allowed tolerance.
                if (string.IsNullOrWhiteSpace(a.Text))
                {
                    return new MarkResult(0, null, false);
                }
                // Parsing uses the invariant culture, so the decimal separator is a dot; a
                // question without a NumberAnswer scores zero rather than the penalty.
                if (!decimal.TryParse(a.Text, System.Globalization.NumberStyles.Number,
                        System.Globalization.CultureInfo.InvariantCulture, out var typedNumber)
                    || q.NumberAnswer is not decimal want)
                {
                    return new MarkResult(0, null, false);
                }
                // With no tolerance set, only an exact value fits.
                var fits = Math.Abs(typedNumber - want) <= (q.NumberTolerance ?? 0m);
                return fits
                    ? new MarkResult(q.Marks, true, false)
                    : new MarkResult(-q.PenaltyMarks, false, false);

            case AssessQuestionType.Ordering:
                // Sort the options into their right order, scored by position.
                var order = ParseList(a.Text);
                var count = q.Options.Length;
                // The answer must be a permutation of 0 to count-1; anything else is treated as
                // unanswered.
                if (count == 0 || order.Count != count || order.Distinct().Count() != count
                    || order.Any(i => i < 0 || i >= count))
                {
                    return new MarkResult(0, null, false);
                }
                // An option counts when its index equals its position. Example: four options
                // answered "0,2,1,3" place two, so half the marks.
                var placed = order.Where((value, position) => value == position).Count();
                return Partial(q, (decimal)placed / count, exact: placed == count);

            case AssessQuestionType.Matching:
                // Each prompt points at the option number that belongs with it.
                var pairs = ParseList(a.Text);
                var choices = q.Options.Length;
                if (choices == 0 || pairs.Count != choices
                    || pairs.All(m => m < 0))
                {
                    return new MarkResult(0, null, false);
                }
                // Scored the same way as Ordering, counting entries equal to their position.
                var joined = pairs.Where((value, position) => value == position).Count();
                return Partial(q, (decimal)joined / choices, exact: joined == choices);
        }

        // Question types without a case above end here.
        return string.IsNullOrWhiteSpace(a.Text)
            ? new MarkResult(0, null, false)
            : new MarkResult(null, null, true);
    }

    private static MarkResult Partial(AssessQuestion q, decimal fraction, bool exact)
    {
        // An exact answer takes full marks before the fraction is looked at.
        if (exact)
        {
            return new MarkResult(q.Marks, true, false);
        }
        // Zero or less earns the negated penalty, not zero.
        if (fraction <= 0)
        {
            return new MarkResult(-q.PenaltyMarks, false, false);
        }
        // Example: 5 marks at a fraction of 1/3 gives 1.67.
        return new MarkResult(Math.Round(q.Marks * fraction, 2), false, false);
    }

    /// <summary>Comma separated numbers in order; anything unreadable becomes -1.</summary>
    public static List<int> ParseList(string? text) =>
        (text ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(t => int.TryParse(t, out var n) ? n : -1)
            .ToList();
}
