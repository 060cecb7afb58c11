/*
 * Input models for the Hubtel account workflow. A school submits certificates, a logo and team
 * contacts, and verification supplies credentials and the merchant account. Later requests change
 * the disbursement account, reject or reset with a reason, or switch payment provider.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payments;

public class SubmitHubtelAccountRequest
{
    /// <summary>
    /// IFormFile properties are bound from a multipart form upload, and all three files are
    /// required.
    /// </summary>
    public required IFormFile SchoolCertificate { get; set; }
    public required IFormFile GraCertificate { get; set; }
    public required IFormFile Logo { get; set; }
    public required string HubtelTeamEmail { get; set; }
    public required string HubtelTeamPhone { get; set; }
}

public record VerifyHubtelAccountRequest
{
    public required string ApiKey { get; init; }
    public required string ApiSecret { get; init; }
    public required string MerchantAccount { get; init; }
    public string? DisbursementAccountNumber { get; init; }
}

public record UpdateDisbursementAccountRequest
{
    public required string DisbursementAccountNumber { get; init; }
}

public record RejectHubtelAccountRequest
{
    public required string Reason { get; init; }
}

public record ResetHubtelVerificationRequest
{
    public required string Reason { get; init; }
}

public record SwitchPaymentProviderRequest
{
    /// <summary>
    /// Not marked required, so an omitted value binds to the enum's default member.
    /// </summary>
    public PaymentProvider Provider { get; init; }
}
