using RalleTo.Application.LiteLicences;

namespace ZenbeZo.Core.Licensing;

public interface ILicenceClient
{
    /// <summary>
    /// Results come back as a LicenceClientResult with a Succeeded flag and a Message.
    /// </summary>
    Task<LicenceClientResult> ActivateAsync(LiteActivationRequest request, CancellationToken cancellationToken);

    Task<LicenceClientResult> CheckInAsync(LiteActivationRequest request, CancellationToken cancellationToken);
}

/// <summary>Result of an activation, refresh or check-in call.</summary>
public sealed record LicenceClientResult(LiteActivationDto? Data, string? Code, string? Message)
{
    public bool Succeeded => Data is not null;
}
