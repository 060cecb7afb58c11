namespace Calsario.Hubtel.Verification.Models;

/// <summary>Result for a public Hubtel bank-account or mobile-money verification request.</summary>
public sealed record VerificationResult(bool Success, string? AccountName, string? Message);
