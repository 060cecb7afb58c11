/*
 * Carries a document as raw bytes with its content type and file name, and a resolved account's
 * number and name.
 */
namespace RalleTo.Application.Payments;

public record HubtelAccountDocumentDto
{
    public byte[] Bytes { get; init; } = [];
    public string ContentType { get; init; } = string.Empty;
    public string FileName { get; init; } = string.Empty;
}

public record ResolvedAccountDto
{
    public string AccountNumber { get; init; } = string.Empty;
    public string AccountName { get; init; } = string.Empty;
}
