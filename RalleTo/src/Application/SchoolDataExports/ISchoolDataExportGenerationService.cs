namespace RalleTo.Application.SchoolDataExports;

/// <summary>
/// Runs in the background against an existing request id, so a request must already exist before
/// generation.
/// </summary>
public interface ISchoolDataExportGenerationService
{
    /// <summary>Background pass that generates the export for the given request.</summary>
    Task GenerateAsync(Guid requestId, CancellationToken cancellationToken = default);
}
