/*
 * Holds one page of items with the paging counts derived from it.
 */
namespace RalleTo.Application.Common;

public record PagedResult<T>
{
    public IReadOnlyList<T> Items { get; init; } = Array.Empty<T>();

    public int Page { get; init; }

    public int PageSize { get; init; }

    public int TotalCount { get; init; }

    /// <summary>
    /// With 45 items at 20 per page this gives 3 pages, and a PageSize of 0 gives 0.
    /// </summary>
    public int TotalPages => PageSize == 0 ? 0 : (int)Math.Ceiling((double)TotalCount / PageSize);

    public bool HasNextPage => Page < TotalPages;
}
