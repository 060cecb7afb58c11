/*
 * The applicant-facing flow is addressed by a school slug rather than a school id, and each step
 * returns a Result so an unknown slug or bad input can fail.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Admissions;

/// <summary>Public applicant side of admissions: form info, payment, submission.</summary>
public interface IAdmissionService
{
    Task<Result<AdmissionFormInfoDto>> GetFormInfoAsync(string slug, CancellationToken cancellationToken = default);
    Task<Result<InitiateAdmissionPaymentResultDto>> InitiatePaymentAsync(string slug, InitiateAdmissionPaymentRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Looks up one payment by its reference string within the school named by the slug.
    /// </summary>
    Task<Result<AdmissionPaymentStatusDto>> GetPaymentStatusAsync(string slug, string reference, CancellationToken cancellationToken = default);
    Task<Result<AdmissionSubmissionResultDto>> SubmitAsync(string slug, SubmitAdmissionApplicationRequest request, CancellationToken cancellationToken = default);
}
