/*
 * Rejects a return request whose reason is null, blank or longer than 500 characters.
 */
using FluentValidation;

namespace RalleTo.Application.Certificates;

public class CertificateReturnRequestValidator : AbstractValidator<CertificateReturnRequest>
{
    public CertificateReturnRequestValidator()
    {
        RuleFor(x => x.Reason).NotEmpty().MaximumLength(500);
    }
}
