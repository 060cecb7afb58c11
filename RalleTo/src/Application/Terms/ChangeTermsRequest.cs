/*
 * Request record holding only a list of term entries, empty by default.
 */
namespace RalleTo.Application.Terms;

public record ChangeTermsRequest
{
    public List<ChangeTermRequest> Terms { get; init; } = [];
}
