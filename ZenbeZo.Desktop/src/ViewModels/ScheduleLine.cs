using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>A timetable line, for the list at the bottom of the home page.</summary>
public sealed record ScheduleLine(string Time, string Subject, string Where, bool IsNow)
{
    /// <summary>
    /// Read as one phrase, for example "9:00, Maths, Room 4, now", with the last part only for the
    /// lesson under way.
    /// </summary>
    public override string ToString() => $"{Time}, {Subject}, {Where}{(IsNow ? ", now" : "")}";
}
