using RalleTo.Domain.Enums;

namespace RalleTo.Application.Certificates;

/// <summary>Result of a bulk certificate creation.</summary>
public record BulkCreateResult
{
    public Guid BatchId { get; init; }
    /// <summary>
    /// Defaults to an empty list, so a result built without certificates still gives callers a
    /// non-null collection to enumerate.
    /// </summary>
    public List<CertificateDto> Certificates { get; init; } = [];
}

/// <summary>Assets ZIP payload.</summary>
public record CertificateZipDto
{
    /// <summary>
    /// Both members are required, so a zip payload cannot be created without its bytes and its file
    /// name.
    /// </summary>
    public required byte[] Content { get; init; }
    public required string FileName { get; init; }
}

/// <summary>Certificate type option for dropdown/datalist</summary>
public record CertificateTypeOption
{
    public required string Value { get; init; }
    public required string Label { get; init; }
    public required string DefaultTitle { get; init; }
}
