/*
 * Plain data for one guest's event ticket; Places defaults to one, while Where, Logo and
 * AccentColor may be left null.
 */
namespace EvvoRix.Reports;

public record AssessTicketModel
{
    public required string OrganisationName { get; init; }
    public required string EventTitle { get; init; }
    public required string GuestName { get; init; }
    public required string When { get; init; }
    public string? Where { get; init; }
    public required string Code { get; init; }
    public int Places { get; init; } = 1;
    public byte[]? Logo { get; init; }
    public string? AccentColor { get; init; }
}
