namespace RalleTo.Application.Timetables;

/// <summary>Replaces in full the grid for one term — the grid editor's Save.</summary>
public record SaveTimetableGridRequest
{
    /// <summary>The term the grid belongs to (<see cref="RalleTo.Domain.Entities.TimetableSlot.TermId"/>).</summary>
    public Guid TermId { get; init; }

    /// <summary>Every placed cell the grid now holds — see <see cref="SaveTimetableGridRequest"/>.</summary>
    public IReadOnlyList<TimetableSlotPlacement> Slots { get; init; } = [];
}

/// <summary>Generates one term's timetable grid from the per-class/subject "Timetable per week" counts;
/// does NOT write (the editor applies the proposal via Save).</summary>
public record GenerateTimetableRequest
{
    /// <summary>The term to generate the grid for.</summary>
    public Guid TermId { get; init; }
}

/// <summary>The generated proposal for a term's timetable grid — cells to place (the editor renders this as
/// a <b>preview</b>; nothing is committed until Save) plus any shortfalls (unplacable lessons).</summary>
public record GenerateTimetableResultDto
{
    /// <summary>The proposed cells — see <see cref="TimetableSlotDto"/>.</summary>
    public IReadOnlyList<TimetableSlotDto> Slots { get; init; } = [];

    /// <summary>Per-class/subject lessons that couldn't be placed — see <see cref="TimetableGenerationShortfallDto"/>.</summary>
    public IReadOnlyList<TimetableGenerationShortfallDto> Shortfalls { get; init; } = [];
}

/// <summary>One per-class/subject lesson ask the generator could NOT place — surfaced so the editor shows
/// what to fix rather than the timetable looking mysteriously incomplete.</summary>
public record TimetableGenerationShortfallDto
{
    /// <summary>The class/subject line the unplaced lesson belongs to.</summary>
    public Guid ClassSubjectId { get; init; }

    /// <summary>Its subject's name, so the editor never has to join ids back to names itself.</summary>
    public string SubjectName { get; init; } = string.Empty;

    /// <summary>How many lesson(s) the line asked for (its "Timetable per week" count).</summary>
    public int Requested { get; init; }

    /// <summary>How many of those the grid holds, already saved or placed by the generator (<c>&lt; Requested</c>).</summary>
    public int Placed { get; init; }
}

/// <summary>One read-only grid-clash finding — see <see
/// cref="TimetableService.CheckTimetableClashesAsync"/> — a conflict over a shared resource (a teacher, a
/// class or a room) at the same period of the same day.</summary>
public record TimetableConflictDto
{
    /// <summary>The timetable day the slots clash on.</summary>
    public int DayOfWeek { get; init; }

    /// <summary>The shared timetable period.</summary>
    public Guid TimetablePeriodId { get; init; }

    /// <summary>THIS slot's own <see cref="RalleTo.Domain.Entities.ClassSubject"/> — the slot being checked.</summary>
    public Guid ClassSubjectId { get; init; }

    /// <summary>The plain-English explanation.</summary>
    public string Message { get; init; } = string.Empty;
}

/// <summary>Runs the grid-clash check for a slot-set without committing anything — see <see
/// cref="TimetableService.CheckTimetableClashesAsync"/>. Each placement carries its own
/// <see cref="TimetableSlotPlacement.ClassSubjectId"/>, the same shape <see cref="SaveTimetableGridRequest"/> uses.</summary>
public record CheckTimetableClashesRequest
{
    /// <summary>The term the grid belongs to.</summary>
    public Guid TermId { get; init; }

    /// <summary>Every placed cell to check against every other — see <see cref="TimetableService.CheckTimetableClashesAsync"/>.</summary>
    public IReadOnlyList<TimetableSlotPlacement> Slots { get; init; } = [];
}

/// <summary>Copies a source term's whole grid into a destination term.</summary>
public record CopyTimetableGridRequest
{
    /// <summary>The term whose grid is being copied.</summary>
    public required Guid SourceTermId { get; init; }

    /// <summary>The term every copied slot is written for.</summary>
    public required Guid DestinationTermId { get; init; }
}

/// <summary>One thing a copy couldn't place, that the editor then resolves like a generation shortfall —
/// nothing is dropped without a reason.</summary>
public record TimetableCopyUnresolvedDto
{
    /// <summary>The source slot's subject name.</summary>
    public string SubjectName { get; init; } = string.Empty;

    /// <summary>Why the source slot couldn't be placed.</summary>
    public string Reason { get; init; } = string.Empty;
}

/// <summary>The copy proposal — placed cells, exactly like
/// <see cref="GenerateTimetableResultDto"/>'s, plus every source slot that couldn't be placed
/// (see <see cref="TimetableService.CopyTimetableAsync"/>).</summary>
public record CopyTimetableResultDto
{
    /// <summary>The proposed cells — see <see cref="TimetableSlotDto"/>.</summary>
    public IReadOnlyList<TimetableSlotDto> Slots { get; init; } = [];

    /// <summary>Every source slot NOT re-emitted — see <see cref="TimetableCopyUnresolvedDto"/>.</summary>
    public IReadOnlyList<TimetableCopyUnresolvedDto> Unresolved { get; init; } = [];
}
