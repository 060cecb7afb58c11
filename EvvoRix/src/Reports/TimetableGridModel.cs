namespace EvvoRix.Reports;

/// <param name="PeriodName">e.g. "Period 1"</param>
/// <param name="TimeRange">e.g. "8:00 AM - 8:40 AM"</param>
/// <param name="IsTeachingPeriod">True when this is a real teaching slot (not break/interval).</param>
/// <param name="Cells">Per-ISODay cell for this period, with missing days omitted.</param>
public record TimetableGridPeriodRow
{
    public required string PeriodName { get; init; }
    public required string TimeRange { get; init; }
    /// <summary>
    /// False rows such as Break still carry a name and time range.
    /// </summary>
    public required bool IsTeachingPeriod { get; init; }
    /// <summary>
    /// Keyed by ISO weekday (Mon=1..Sun=7), the same numbers used in TimetableGridModel.Days. A day
    /// with no entry has no cell, so look up with TryGetValue rather than the indexer.
    /// </summary>
    public required IReadOnlyDictionary<int, TimetableGridCell> Cells { get; init; }
}

/// <summary>
/// Pure data for rendering a class-timetable-grid: one row per period, one column per working
/// day plus a leading period/time column. Produced by the caller (no I/O here). Renderers
/// consume it so wiring the export is a thin data-loading layer.
/// </summary>
public record TimetableGridModel
{
    // Branding
    public required string SchoolName { get; init; }
    public string? SchoolMotto { get; init; }
    public string? SchoolAddress { get; init; }
    public string? SchoolPhone { get; init; }
    public string? SchoolEmail { get; init; }
    /// <summary>
    /// Raw image bytes; null means no logo is shown.
    /// </summary>
    public byte[]? SchoolLogo { get; init; }
    /// <summary>
    /// Colours are plain strings passed through as given; nothing here checks their format.
    /// </summary>
    public string? PrimaryColor { get; init; }
    public string? SecondaryColor { get; init; }

    // Header context
    public required string ClassName { get; init; }
    public required string AcademicYearName { get; init; }
    public required string TermName { get; init; }

    /// <summary>Working days actually used by the school, in ISO order (Mon=1..Sun=7).</summary>
    public required IReadOnlyList<int> Days { get; init; }

    /// <summary>Rows in order; may include non-teaching periods like Break/Interval.</summary>
    public required IReadOnlyList<TimetableGridPeriodRow> Periods { get; init; }
}
