/*
 * Declares TimetableGridCell, an immutable record holding one timetable slot's required subject
 * plus teacher and room labels.
 */
using EvvoRix.Reports;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

public record TimetableGridCell
{
    public required string SubjectName { get; init; }
    public string TeacherName { get; init; }
    public string RoomLabel { get; init; }
}
