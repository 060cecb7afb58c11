namespace RalleTo.Application.Assess;

/// <summary>The proctor's live view of a sitting: who is in, how far along, and who has not started.</summary>
public class AssessLiveDto
{
    public string Title { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public string PaperKind { get; init; } = string.Empty;
    /// <summary>The server's clock, so deadlines can be compared without trusting the client's.</summary>
    public DateTimeOffset ServerNow { get; init; }
    public DateTimeOffset? ClosesAt { get; init; }
    public int? DurationMinutes { get; init; }
    public int Seats { get; init; }
    public int InProgress { get; init; }
    public int Submitted { get; init; }
    public List<AssessLiveAttemptDto> Attempts { get; init; } = [];
    public List<AssessLiveWaitingDto> Waiting { get; init; } = [];
}

public class AssessLiveAttemptDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Label { get; init; } = string.Empty;
    /// <summary>InProgress or Submitted.</summary>
    public string State { get; init; } = string.Empty;
    public DateTimeOffset StartedAt { get; init; }
    public DateTimeOffset? LastSeenAt { get; init; }
    public DateTimeOffset? DeadlineAt { get; init; }
    public DateTimeOffset? SubmittedAt { get; init; }
    public string? SubmitReason { get; init; }
    public int Answered { get; init; }
    public int Total { get; init; }
    public int TabSwitches { get; init; }
    public int PasteAttempts { get; init; }
    public int FullscreenExits { get; init; }
    public int Takeovers { get; init; }
}

/// <summary>A seat-code candidate who has not started yet.</summary>
public class AssessLiveWaitingDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Label { get; init; } = string.Empty;
}

public class ExtendAttemptRequest
{
    /// <summary>Minutes added to the attempt's deadline, 1 to 240.</summary>
    public int Minutes { get; init; }
}
