namespace RalleTo.Application.Common;
/// <summary>Four downloadable fixtures — passing/failing for each bulk-import type.</summary>
public record BulkImportTestFilesDto
{
    /// <summary>
    /// All four fixtures are required, so each must be set at construction.
    /// </summary>
    public required FileDownloadDto StudentsPassing { get; init; }
    public required FileDownloadDto StudentsFailing { get; init; }
    public required FileDownloadDto StaffPassing { get; init; }
    public required FileDownloadDto StaffFailing { get; init; }
}
