using RalleTo.Application.LiteLicences;

namespace ZenbeZo.Core.Licensing;

public interface ILicenceClient
{
    /// <summary>
    /// Results come back as a LicenceClientResult with a Success flag and a Message.
    /// </summary>
    Task<LicenceClientResult> ActivateAsync(LiteActivationRequest request, CancellationToken cancellationToken);

    Task<LicenceClientResult> CheckInAsync(LiteActivationRequest request, CancellationToken cancellationToken);
}

/// <summary>
/// ProtectedKey is optional and stays null unless the client sets it.
/// </summary>
public sealed record LicenceClientResult(
    bool Success,
    StoredLocalLicence? Activation,
    string Message,
    string? ProtectedKey = null);
