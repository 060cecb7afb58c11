namespace Calsario.Hubtel.Internal;

/// <summary>Credentials and timeout the shared base client applies to its HttpClient.</summary>
internal interface IHubtelApiCredentials
{
    string BasicAuthUsername { get; }
    string BasicAuthPassword { get; }
    TimeSpan Timeout { get; }
}
