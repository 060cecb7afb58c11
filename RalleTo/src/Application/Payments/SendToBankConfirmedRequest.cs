/*
 * Carries every bank transfer request field plus a Code string.
 */
namespace RalleTo.Application.Payments;

public record SendToBankConfirmedRequest : SendToBankTransferRequest
{
    /// <summary>
    /// Callers must set Code when creating the record, or it won't compile.
    /// </summary>
    public required string Code { get; init; }
}
