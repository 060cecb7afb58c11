/*
 * Defines immutable records for starting a payment and for the outcome of initializing and
 * verifying it. Amounts are whole minor-unit longs, and the optional fields may be left null.
 */
using System.Collections.Generic;

namespace EvvoRix.Payments;

public record PaymentInitializeRequest
{
    public required string Email { get; init; }
    public required string Reference { get; init; }
    public required long AmountMinor { get; init; }  // kobo for NGN, pesewas for GHS
    /// <summary>
    /// This is not required and has no initializer, so it stays null unless the caller sets it.
    /// </summary>
    public IReadOnlyDictionary<string, string> Metadata { get; init; }

    public string?                              SubaccountCode        { get; init; }
    /// <summary>
    /// Being nullable, an explicit zero charge stays distinct from no charge given.
    /// </summary>
    public long?                                TransactionChargeMinor { get; init; }
    public string?                              Bearer                { get; init; }
    public string?                              CallbackUrl           { get; init; }
    public string?                              Currency              { get; init; }
}

public record PaymentInitializeResult(bool Success, string? Message, string? PaymentUrl, string? Reference);
/// <summary>
/// Currency defaults to null when a result is built without it.
/// </summary>
public record PaymentVerifyResult(
    bool Success,
    string Status,
    long? AmountMinor,
    IReadOnlyDictionary<string, string> Metadata,
    string? Currency = null);
