/*
 * Holds a PDF's bytes with its file name; both must be set.
 */
namespace RalleTo.Application.Timetables;

public record TimetablePdfDto
{
    public required byte[] Content { get; init; }
    public required string FileName { get; init; }
}
