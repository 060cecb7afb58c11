namespace RalleTo.Application.Assess;

/// <summary>One attempt in the results table.</summary>
public class AssessResultRowDto
{
    public Guid AttemptId { get; init; }
    public string Name { get; init; } = null!;
    public string Email { get; init; } = null!;
    public string? SeatCode { get; init; }
    public DateTimeOffset StartedAt { get; init; }
    public DateTimeOffset? SubmittedAt { get; init; }

    /// <summary>InProgress, Submitted, NeedsMarking or Voided.</summary>
    public string Status { get; init; } = string.Empty;

    /// <summary>Why the attempt was submitted, or null.</summary>
    public string? SubmitReason { get; init; }

    public decimal Score { get; init; }
    public decimal MaxScore { get; init; }

    /// <summary>Null until the attempt is marked, or when the paper has no marks.</summary>
    public decimal? Percent { get; init; }

    public int PendingMarking { get; init; }

    public int TabSwitches { get; init; }
    public int PasteAttempts { get; init; }
    public int FullscreenExits { get; init; }
    public int Takeovers { get; init; }

    /// <summary>One line per answer in what they submitted, for the survey responses view.</summary>
    public IReadOnlyList<AssessResultDetailDto> Details { get; init; } = [];
}

/// <summary>One line of what an attempt submitted.</summary>
public class AssessResultDetailDto
{
    /// <summary>The question, cut down.</summary>
    public string Label { get; init; } = string.Empty;

    /// <summary>The answer, in words.</summary>
    public string Value { get; init; } = string.Empty;
}

/// <summary>One question's numbers across every attempt.</summary>
public class AssessQuestionStatDto
{
    public Guid QuestionId { get; init; }
    public int Number { get; init; }
    public string Text { get; init; } = string.Empty;
    public string Type { get; init; } = string.Empty;
    public decimal Marks { get; init; }

    /// <summary>How many saw it; with random selection and `show if`, not everyone does.</summary>
    public int Asked { get; init; }

    public int Answered { get; init; }
    public int Skipped { get; init; }

    /// <summary>Short answers still to be marked by hand, they are left out of the average.</summary>
    public int PendingMarking { get; init; }

    public decimal? PercentOfMarks { get; init; }

    /// <summary>Rating questions: the average score.</summary>
    public decimal? AverageRating { get; init; }

    /// <summary>
    /// Choice questions, one entry per option, in order, tick-box counts can add up
    /// to more than there are submissions.
    /// </summary>
    public IReadOnlyList<AssessOptionCountDto> OptionCounts { get; init; } = [];

    /// <summary>Short-answer text responses.</summary>
    public IReadOnlyList<string> TextAnswers { get; init; } = [];

    /// <summary>Grid questions: one entry per row, in the saved row order.</summary>
    public IReadOnlyList<AssessGridRowCountDto> GridCounts { get; init; } = [];
}

/// <summary>One grid question row, how many chose each column, in the saved column order.</summary>
public class AssessGridRowCountDto
{
    public string Row { get; init; } = string.Empty;
    public IReadOnlyList<AssessOptionCountDto> Columns { get; init; } = [];
}

/// <summary>How many chose one option of a choice question.</summary>
public class AssessOptionCountDto
{
    public string Label { get; init; } = string.Empty;
    public int Count { get; init; }
    public bool IsCorrect { get; init; }
}

/// <summary>How many scored within a range of percentages.</summary>
public class AssessBucketDto
{
    /// <summary>
    /// A range of percentages between From and To.
    /// </summary>
    public int From { get; init; }
    public int To { get; init; }
    public int Count { get; init; }
}

/// <summary>One person's full response, in their question order.</summary>
public class AssessResponseDto
{
    public Guid AttemptId { get; init; }
    public string Name { get; init; } = null!;
    public string Email { get; init; } = null!;
    public DateTimeOffset? SubmittedAt { get; init; }

    /// <summary>One line per question, in words.</summary>
    public IReadOnlyList<string> Answers { get; init; } = [];
}

/// <summary>
/// Everything a seller sees about one sitting once it has been taken, and the
/// same shape for a survey.
/// </summary>
public class AssessResultsDto
{
    public Guid SittingId { get; init; }

    /// <summary>"Quiz" or "Survey", says what the page is reading.</summary>
    public string FormKind { get; init; } = "Quiz";
    public string SittingTitle { get; init; } = string.Empty;
    public string PaperTitle { get; init; } = string.Empty;
    public decimal TotalMarks { get; init; }

    /// <summary>Null when everyone sat the whole form, otherwise how many each got.</summary>
    public int? QuestionsPerCandidate { get; init; }

    public int Submitted { get; init; }
    public int InProgress { get; init; }
    public int NeedsMarking { get; init; }
    public int Voided { get; init; }

    public decimal? AveragePercent { get; init; }
    public decimal? HighestPercent { get; init; }
    public decimal? LowestPercent { get; init; }

    public int? CertificatePassMark { get; init; }

    /// <summary>
    /// Whether these results may be exported.
    /// </summary>
    public bool ExportEnabled { get; init; }

    public IReadOnlyList<AssessResultRowDto> Rows { get; init; } = [];
    public IReadOnlyList<AssessQuestionStatDto> Questions { get; init; } = [];

    /// <summary>Survey responses, one line per question for each person.</summary>
    public IReadOnlyList<AssessResponseDto> Responses { get; init; } = [];
    public IReadOnlyList<AssessBucketDto> Distribution { get; init; } = [];

    public string Status { get; init; } = string.Empty;
}

/// <summary>What one answer shows in the review, with the right answer where there is one.</summary>
public class AssessAnswerReviewDto
{
    public Guid QuestionId { get; init; }
    public int Number { get; init; }
    public string Text { get; init; } = string.Empty;
    public string Type { get; init; } = string.Empty;
    public decimal Marks { get; init; }

    /// <summary>What they gave, or null if they left it blank.</summary>
    public string? YourAnswer { get; init; }

    /// <summary>The answer the seller set, null if the question has not got one yet.</summary>
    public string? CorrectAnswer { get; init; }

    /// <summary>What the question scored, null while it is still waiting to be marked.</summary>
    public decimal? Awarded { get; init; }

    public bool NeedsMarking { get; init; }

    /// <summary>The feedback the seller added, or null.</summary>
    public string? Feedback { get; init; }

    /// <summary>An uploaded file the candidate gave for this question, or null.</summary>
    public Guid? AttachmentId { get; init; }
    public string? AttachmentName { get; init; }
}

/// <summary>One attempt, marked and ready to read.</summary>
public class AssessAttemptReviewDto
{
    public AssessResultRowDto Attempt { get; init; } = new AssessResultRowDto();
    public string SittingTitle { get; init; } = string.Empty;
    public IReadOnlyList<AssessAnswerReviewDto> Answers { get; init; } = [];
}

/// <summary>What a seller types into the marking panel.</summary>
public class MarkAssessAnswerRequest
{
    /// <summary>
    /// The marks given to one answer from the marking panel.
    /// </summary>
    public decimal Marks { get; init; }

    /// <summary>The feedback to go with the mark, or empty.</summary>
    public string? Feedback { get; init; }
}
