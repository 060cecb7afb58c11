using System.Security.Cryptography;
using System.Text.Json;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Reports;

namespace RalleTo.Application.Assess;

public partial class AssessSitService : IAssessSitService
{
    private static readonly TimeSpan SaveGrace = TimeSpan.FromSeconds(5);

    /// Whole marks print without a decimal point, fractional ones with one
    /// place; no value prints as nothing.
    internal static string FormatMarks(decimal? marks)
    {
        if (marks is null) return string.Empty;
        // For example, 2.5 prints "2.5", 3 prints "3", and 2.25 prints "2.3", because the format
        // keeps one place.
        return marks % 1 != 0 ? $"{marks:0.#}" : $"{marks:0}";
    }

    /// <summary>
    /// An error identity carries no name, email or details, only the message.
    /// </summary>
    private static Identity Invalid(string error) => new(null, null, [], error);

    private sealed record Identity(
        string? Name, string? Email, List<(string Label, string Value)> Details, string? Error);

    /// One question of the pool a paper is drawn from; questions sharing a
    /// GroupId are drawn together as one.
    public sealed record DrawCandidate(
        Guid Id, decimal Marks, int SortOrder, string Category, Guid? GroupId = null);

    /// <summary>
    /// The checks run in a fixed order. Hidden results beat a release date, a release date beats
    /// pending marking, and only then is a score built. Reordering them would leak a score before
    /// release or before marking ends.
    /// </summary>
    private static SitResultDto BuildResult(
        AssessSitting sitting, AssessAttempt attempt, List<AssessQuestion> questions, List<AssessAnswer> answers)
    {
        var visibility = sitting.ResultsVisibility;
        if (visibility == AssessResultsVisibility.Nothing)
            return new SitResultDto { Visibility = "Nothing", Message = MessageFor(sitting) };

        // A held date shows the countdown in place of the result; once it
        // passes the result appears without anyone doing anything.
        if (sitting.ResultsReleaseAt is { } releaseAt && releaseAt > DateTimeOffset.UtcNow)
            return new SitResultDto
            {
                Visibility = "Nothing", Message = MessageFor(sitting), ReleasesAt = releaseAt,
            };

        // Until every open answer is marked the paper has no score to show.
        if (attempt.PendingMarking > 0)
            return new SitResultDto
            {
                Visibility = visibility.ToString(), MarkingInProgress = true, Message = MessageFor(sitting),
            };

        // Percent is rounded to one place, e.g. 17 of 23 gives 73.913… which becomes 73.9. With a
        // MaxScore of zero, Percent and ShareId stay null.
        var result = new SitResultDto
        {
            Visibility = visibility.ToString(),
            Message = MessageFor(sitting),
            CanPrint = sitting.AllowResultPrint,
            CertificateAvailable = QualifiesForCertificate(sitting, attempt),
            // No paper, no transcript.
            ShareId = attempt.MaxScore > 0 ? attempt.Id : null,
            Score = attempt.Score,
            MaxScore = attempt.MaxScore,
            Percent = attempt.MaxScore > 0
                ? Math.Round(attempt.Score / attempt.MaxScore * 100, 1)
                : null,
        };
        // Score-only visibility stops here, so questions and answers are never exposed.
        if (visibility != AssessResultsVisibility.ScoreAndAnswers) return result;

        // ToDictionary throws if two answers share a QuestionId, so the answers passed in must
        // hold at most one per question.
        var byQuestion = answers.ToDictionary(a => a.QuestionId);
        return result with
        {
            Review = questions
                .Select(q =>
                {
                    // An unanswered question still gets a review row, but with no answer, no award
                    // and no correct text, so the key is only shown against an actual answer.
                    byQuestion.TryGetValue(q.Id, out var a);
                    return new SitReviewDto
                    {
                        QuestionId = q.Id,
                        Text = q.Text,
                        Type = q.Type.ToString(),
                        Marks = q.Marks,
                        Awarded = a?.AwardedMarks,
                        YourAnswer = a is null ? null : AssessAnswerText.Given(q, a),
                        CorrectAnswer = a is null ? null : AssessAnswerText.Correct(q),
                        Explanation = q.Explanation,
                        Feedback = a?.Feedback,
                    };
                })
                .ToList(),
        };
    }
}
