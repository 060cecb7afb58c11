/*
 * Verifies a certificate by token or by number; both return a CertificateVerifyDto directly, with
 * no Result wrapper.
 */
namespace RalleTo.Application.Certificates;

public interface ICertificateVerificationService
{
    Task<CertificateVerifyDto> VerifyByTokenAsync(string token, CancellationToken cancellationToken = default);
    Task<CertificateVerifyDto> VerifyByNumberAsync(string number, CancellationToken cancellationToken = default);
}
