/*
 * Checks three kinds of grading: a subject total built from class work and exam, automatic marking
 * of online answers by question type, and turning question maths into plain Unicode text. Answers
 * builds one question of each type through Q and pairs it with answers whose expected MarkResult
 * is the awarded marks, whether it was correct, and whether a teacher must mark it.
 */
using RalleTo.Application.Assess;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Tests;

/// <summary>Term totals on a subject score, how an online paper marks each kind of answer, and how its maths reads as text.</summary>
public class GradingTests
{
    [Theory]
    [InlineData(30.5, 55.0, 85.5)]
    [InlineData(30.0, null, 30.0)]
    [InlineData(null, 62.0, 62.0)]
    [InlineData(null, null, null)]
    public void Subject_total_is_class_work_plus_exam(double? classWork, double? exam, double? total)
    {
        // The stale 99 shows Recompute overwrites the total, with null when both parts are null.
        var score = new StudentAssessment { ClassWork = (decimal?)classWork, Exam = (decimal?)exam, TotalScore = 99 };

        score.Recompute();

        Assert.Equal((decimal?)total, score.TotalScore);
    }

    /// <summary>
    /// Every question defaults to 3 marks and a 0.5 penalty unless a case overrides them.
    /// </summary>
    private static AssessQuestion Q(AssessQuestionType type, decimal marks = 3, decimal penalty = 0.5m) =>
        new() { Type = type, Marks = marks, PenaltyMarks = penalty };

    public static TheoryData<string, AssessQuestion, AssessAnswer, decimal?, bool?, bool> Answers()
    {
        var choice = Q(AssessQuestionType.MultipleChoice, marks: 2);
        choice.Options = ["A", "B", "C"];
        choice.CorrectOptionIndex = 1;
        var shortAnswer = Q(AssessQuestionType.ShortAnswer);
        shortAnswer.AcceptedAnswers = ["Lake Volta", "1200"];
        var boxes = Q(AssessQuestionType.Checkboxes);
        boxes.CorrectIndexes = [0, 2, 3];
        var number = Q(AssessQuestionType.Number);
        number.NumberAnswer = 9.8m;
        number.NumberTolerance = 0.1m;
        var ordering = Q(AssessQuestionType.Ordering);
        ordering.Options = ["x", "y", "z"];
        var matching = Q(AssessQuestionType.Matching);
        matching.Options = ["x", "y", "z"];

        // Worked rows: checkboxes "0,2,4" tick two right and one wrong, netting one of three, so 3
        // × 1/3 = 1.00; "2,1,0" leaves one of three in place for 1.00; matching two of three gives
        // 2.00; 9.9 lies within 0.1 of 9.8 but 10 does not, so it costs the penalty; a repeated
        // index is not a permutation and scores 0 with no verdict; listed short answers match
        // regardless of case, spacing or thousands separators, and unlisted ones are held for a
        // teacher.
        return new()
        {
            { "choice right", choice, new() { SelectedOptionIndex = 1 }, 2m, true, false },
            { "choice wrong costs the penalty", choice, new() { SelectedOptionIndex = 0 }, -0.5m, false, false },
            { "choice skipped", choice, new(), 0m, null, false },
            { "short answer, case and spaces ignored", shortAnswer, new() { Text = "  lake   VOLTA " }, 3m, true, false },
            { "short answer, same number written another way", shortAnswer, new() { Text = "1,200" }, 3m, true, false },
            { "short answer not listed goes to a teacher", shortAnswer, new() { Text = "Bosomtwe" }, null, null, true },
            { "checkboxes exact", boxes, new() { Text = "3,0,2" }, 3m, true, false },
            { "checkboxes, a wrong tick cancels a right one", boxes, new() { Text = "0,2,4" }, 1.00m, false, false },
            { "checkboxes, all wrong costs the penalty", boxes, new() { Text = "1,4" }, -0.5m, false, false },
            { "number within tolerance", number, new() { Text = "9.9" }, 3m, true, false },
            { "number outside tolerance", number, new() { Text = "10" }, -0.5m, false, false },
            { "ordering, one of three in place", ordering, new() { Text = "2,1,0" }, 1.00m, false, false },
            { "ordering, not a permutation", ordering, new() { Text = "0,0,1" }, 0m, null, false },
            { "matching, two of three", matching, new() { Text = "0,1,1" }, 2.00m, false, false },
            { "essay goes to a teacher", Q(AssessQuestionType.Essay), new() { Text = "An answer" }, null, null, true },
            { "essay left blank", Q(AssessQuestionType.Essay), new() { Text = " " }, 0m, null, false },
        };
    }

    [Theory]
    [MemberData(nameof(Answers))]
    public void Marking_by_question_type(string _, AssessQuestion question, AssessAnswer answer, decimal? awarded, bool? correct, bool needsMarking)
    {
        // MarkResult is compared as a whole, so marks, verdict and the marking flag must all
        // agree.
        Assert.Equal(new MarkResult(awarded, correct, needsMarking), AssessMarking.Mark(question, answer));
    }

    [Fact]
    public void Maths_in_question_text_reads_as_unicode()
    {
        // Inline maths between dollar signs becomes symbols, and a pmatrix column reads as a
        // bracketed tuple.
        Assert.Equal("a ← b", RichText.Plain(@"$a \leftarrow b$"));
        Assert.Equal("(a, b)", RichText.Plain(@"$\begin{pmatrix}a \\ b\end{pmatrix}$"));
    }
}
