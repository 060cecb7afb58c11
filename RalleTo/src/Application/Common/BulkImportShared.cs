/*
 * Result shapes for bulk imports: a summary of row counts with file-level errors, plus per-row
 * errors carrying the row number, an identifier and messages.
 */
namespace RalleTo.Application.Common;
public record BulkImportRowError
{
    public int RowNumber { get; init; }
    public string Identifier { get; init; } = string.Empty;
    public List<string> Errors { get; init; } = new();
}
public record BulkImportResultDto
{
    public int TotalRows { get; init; }
    public int SuccessCount { get; init; }
    public int FailureCount { get; init; }
    public List<string> FileErrors { get; init; } = new();
    public List<BulkImportRowError> RowErrors { get; init; } = new();
}
