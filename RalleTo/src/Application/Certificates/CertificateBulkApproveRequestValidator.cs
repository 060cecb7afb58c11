/*
 * FluentValidation rule that rejects a bulk approval unless it lists at least one certificate id.
 */
using FluentValidation;

namespace RalleTo.Application.Certificates;

public class CertificateBulkApproveRequestValidator : AbstractValidator<CertificateBulkApproveRequest>
{
    public CertificateBulkApproveRequestValidator()
    {
        RuleFor(x => x.CertificateIds).NotEmpty();
    }
}
