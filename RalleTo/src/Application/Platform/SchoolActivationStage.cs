namespace RalleTo.Application.Platform;

/// <summary>
/// Where a school is in its activation, as a single label string. It is deliberately a string (not an
/// enum): <see cref="From"/> only ever produces <see cref="NoStudents"/> / <see cref="StudentsAdded"/> /
/// <see cref="FeesSetUp"/> / <see cref="CollectingManually"/> / <see cref="CollectingOnline"/>.
///
/// Derived by a function of the school's student count, bill count, collected amount and online-collected
/// amount; <see cref="From"/> is the one implementation.
/// </summary>
public static class SchoolActivationStage
{
    /// <summary>
    /// These values are returned as plain strings, so renaming one changes what callers receive.
    /// </summary>
    public const string NoStudents = "NoStudents";
    public const string StudentsAdded = "StudentsAdded";
    public const string FeesSetUp = "FeesSetUp";
    public const string CollectingManually = "CollectingManually";
    public const string CollectingOnline = "CollectingOnline";

    /// <param name="students">Number of students.</param>
    /// <param name="bills">Number of fee bills.</param>
    /// <param name="collectedMinor">Total collected, in minor units.</param>
    /// <param name="onlineMinor">Total collected online, in minor units.</param>
    public static string From(int students, int bills, long collectedMinor, long onlineMinor)
    {
        // Checks run in stage order, so a school with bills but zero students still reports
        // NoStudents.
        if (students == 0) return NoStudents;
        if (bills == 0) return StudentsAdded;
        // Zero or negative collected totals both stay at FeesSetUp, so a school whose refunds
        // cancel its payments falls back a stage.
        if (collectedMinor <= 0) return FeesSetUp;
        // Collected but with no online amount counts as manual; an online amount above zero is
        // enough for CollectingOnline, even when it is small next to collectedMinor.
        return onlineMinor > 0 ? CollectingOnline : CollectingManually;
    }
}

/// <summary>One week in the platform analytics growth series.</summary>
public record SchoolWeekStatsDto(DateOnly WeekStart, int StudentsAdded, int BillsCreated, decimal CollectedMajor, decimal OnlineMajor);
