namespace RalleTo.Domain.Entities;

/// <summary>One person's run through a sitting — a candidate or a student.</summary>
public class AssessAttempt : BaseEntity
{
    /// <summary>
    /// The attempt belongs to one sitting; the row ends up with a candidate or a student id set.
    /// </summary>
    public Guid SittingId { get; set; }
    public AssessSitting Sitting { get; set; } = default!;

    /// <summary>
    /// Set for an outside candidate; null for a rostered student.
    /// </summary>
    public Guid? CandidateId { get; set; }
    public AssessCandidate? Candidate { get; set; }

    /// <summary>
    /// Set for a rostered student; null for an outside candidate.
    /// </summary>
    public Guid? StudentId { get; set; }

    /// <summary>Denormalized at the start so the report still reads the same if the
    /// roster entry is later renamed.</summary>
    public string? Name { get; set; }

    public string? Email { get; set; }

    /// <summary>sha256 of the random access token handed over at start — only the
    /// hash is persisted, so a leaked row can't be replayed as a login.</summary>
    public string TokenHash { get; set; } = "";

    public DateTimeOffset StartedAt { get; set; } = DateTimeOffset.UtcNow;
    /// <summary>
    /// Null when the sitting has no time limit.
    /// </summary>
    public DateTimeOffset? DeadlineAt { get; set; }
    /// <summary>
    /// Null while the attempt is still running.
    /// </summary>
    public DateTimeOffset? SubmittedAt { get; set; }

    /// <summary>How the attempt ended — `Own` (the candidate's own press),
    /// `Timeout`, `Focus` (proctor), `Teacher`, or `Expired` (came back past the
    /// window). Null while it is still running.</summary>
    public string? SubmitReason { get; set; }

    /// <summary>Which tab currently owns the attempt. A second tab opened while one
    /// is already running triggers a takeover screen and must win it back.</summary>
    public string? ActiveTabId { get; set; }

    /// <summary>
    /// A voided attempt keeps its row, so it still counts as taken.
    /// </summary>
    public bool IsVoided { get; set; }

    /// <summary>Voided by the start guard, needing a fee — the record waits out the
    /// grace window instead of being wiped (that would open the re-take loophole),
    /// and the candidate's cash code opens it again. Not voided: the proctor can
    /// tell a payment being processed from someone who never paid.</summary>
    public bool AwaitingPayment { get; set; }

    /// <summary>
    /// When the wait for payment started; the grace window is measured from here.
    /// </summary>
    public DateTimeOffset? AwaitingPaymentSince { get; set; }

    /// <summary>
    /// Proctoring counters, each raised once per event the client reports.
    /// </summary>
    public int TabSwitches { get; set; }
    public int PasteAttempts { get; set; }
    public int FullscreenExits { get; set; }
    /// <summary>
    /// Counts how often a second tab won the attempt over.
    /// </summary>
    public int Takeovers { get; set; }

    /// <summary>Bumped on every heartbeat — how the proctor tells "sitting" from
    /// "off the exam shell".</summary>
    public DateTimeOffset? LastSeenAt { get; set; }

    /// <summary>
    /// The address the attempt was seen from, kept for the proctor and for disputes.
    /// </summary>
    public string? IpAddress { get; set; }

    /// <summary>The randomized questions this attempt was served in order — frozen
    /// at start so a re-opened attempt keeps the same paper, and so we don't have
    /// to re-random the bank on every save.</summary>
    public Guid[]? QuestionIds { get; set; }

    /// <summary>
    /// Sum of the served questions' marks, fixed at start along with QuestionIds.
    /// </summary>
    public decimal MaxScore { get; set; }

    /// <summary>Objective total only — open-ended marks land separately as they're marked.</summary>
    public decimal Score { get; set; }

    /// <summary>Open-ended / file-upload answers still waiting on a teacher's mark.</summary>
    public int PendingMarking { get; set; }

    /// <summary>
    /// Answers hold what was chosen; Details holds further per-attempt records.
    /// </summary>
    public ICollection<AssessAnswer> Answers { get; set; } = new List<AssessAnswer>();
    public ICollection<AssessAttemptDetail> Details { get; set; } = new List<AssessAttemptDetail>();
}
