/*
 * Data shapes for a sitting's candidate list, seat usage, and requests to add, generate or edit
 * candidates, plus a FluentValidation rule limiting how many rows one add request may carry.
 * AddAssessCandidatesRequest collects NewAssessCandidate rows, and
 * AddAssessCandidatesRequestValidator checks that list before it is used.
 */
using FluentValidation;

namespace RalleTo.Application.Assess;

/// <summary>One candidate plus the seat they take it through.</summary>
public class AssessCandidateDto
{
    public Guid Id { get; init; }
    public string SeatCode { get; init; } = string.Empty;
    public string? Name { get; init; }
    public string? Email { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

/// <summary>Seat usage for a sitting, against the plan's monthly allowance.</summary>
public class AssessSeatUsageDto
{
    public int UsedThisMonth { get; init; }
    public int? IncludedPerMonth { get; init; }
    public int PackSeatsLeft { get; init; }
    public bool PackOnly { get; init; }
    public int? MaxPerSitting { get; init; }
    public bool OverageAllowed { get; init; }
    public bool PrintedSlipsEnabled { get; init; }
    public bool ExportEnabled { get; init; }
}

public class AssessCandidateListDto
{
    public Guid SittingId { get; init; }
    public string SittingTitle { get; init; } = string.Empty;
    public string AccessMode { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public bool CollectName { get; init; }
    public bool NameRequired { get; init; }
    public bool CollectEmail { get; init; }
    public bool EmailRequired { get; init; }
    /// <summary>
    /// Starts as an empty array rather than null, so a list built without candidates can still be
    /// enumerated.
    /// </summary>
    public IReadOnlyList<AssessCandidateDto> Candidates { get; init; } = Array.Empty<AssessCandidateDto>();
    /// <summary>
    /// Defaults to a fresh AssessSeatUsageDto, so Seats is non-null even when a list is built
    /// without it.
    /// </summary>
    public AssessSeatUsageDto Seats { get; init; } = new();
}

/// <summary>One row for <see cref="AddAssessCandidatesRequest"/>.</summary>
public class NewAssessCandidate
{
    public string? Name { get; init; }
    public string? Email { get; init; }
}

public class AddAssessCandidatesRequest
{
    /// <summary>
    /// Initialised to an empty list, so the NotEmpty rule below rejects a request that sends no
    /// rows.
    /// </summary>
    public List<NewAssessCandidate> Candidates { get; init; } = new();
}

/// <summary>Generate a number of fresh seats at once.</summary>
public class GenerateAssessSeatsRequest
{
    public int Count { get; init; }
}

public class UpdateAssessCandidateRequest
{
    public string? Name { get; init; }
    public string? Email { get; init; }
}

/// <summary>Caps how many candidates a single request can add.</summary>
public class AddAssessCandidatesRequestValidator : AbstractValidator<AddAssessCandidatesRequest>
{
    /// <summary>
    /// A request with exactly 1000 rows passes; 1001 fails with the "at most" message.
    /// </summary>
    public const int MaxPerRequest = 1000;

    public AddAssessCandidatesRequestValidator()
    {
        // An empty list fails with "Add at least one candidate." before the count check matters.
        RuleFor(x => x.Candidates)
            .NotEmpty().WithMessage("Add at least one candidate.")
            .Must(c => c.Count <= MaxPerRequest)
                .WithMessage($"Add at most {MaxPerRequest} candidates at a time.");
    }
}
