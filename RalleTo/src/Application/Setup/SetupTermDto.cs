/*
 * A term with its id, owning academic year, name and integer order.
 */
namespace RalleTo.Application.Setup;

public record SetupTermDto
{
    public Guid Id { get; init; }
    public Guid AcademicYearId { get; init; }
    public string Name { get; init; } = string.Empty;
    public int Order { get; init; }
}
