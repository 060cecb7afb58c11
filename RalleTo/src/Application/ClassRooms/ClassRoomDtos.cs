/*
 * Shapes class data for reading, for dropdown selection and for create or update requests.
 * Requests name subjects only by id, while the full read model expands them into id-and-name pairs
 * alongside a separate SubjectCount.
 */
namespace RalleTo.Application.ClassRooms;

public record ClassRoomDto
{
    public Guid Id { get; init; }
    public string ClassName { get; init; } = string.Empty;
    public string? ClassCode { get; init; }
    public bool IsActive { get; init; }
    public int SubjectCount { get; init; }
    public List<ClassRoomSubjectDto> Subjects { get; init; } = [];
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; init; }
}

public record ClassRoomSubjectDto
{
    public Guid Id { get; init; }
    public string SubjectName { get; init; } = string.Empty;
}

public record ClassRoomSelectDto
{
    public Guid Id { get; init; }
    public string ClassName { get; init; } = string.Empty;
    public bool IsActive { get; init; }
}

public record CreateClassRoomRequest
{
    public string ClassName { get; init; } = string.Empty;
    public string? ClassCode { get; init; }
    /// <summary>
    /// If the field is omitted, SubjectIds is an empty list rather than null.
    /// </summary>
    public List<Guid> SubjectIds { get; init; } = [];
}

public record UpdateClassRoomRequest
{
    public string ClassName { get; init; } = string.Empty;
    public string? ClassCode { get; init; }
    public List<Guid> SubjectIds { get; init; } = [];
}
