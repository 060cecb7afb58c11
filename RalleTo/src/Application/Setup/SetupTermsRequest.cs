/*
 * Wraps term requests in a list that starts empty, not null.
 */
namespace RalleTo.Application.Setup;

public record SetupTermsRequest
{
    public List<SetupTermRequest> Terms { get; init; } = [];
}
