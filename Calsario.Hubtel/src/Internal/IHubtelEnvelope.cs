namespace Calsario.Hubtel.Internal;

/// <summary>What the base client reads from every response envelope to decide success or failure.</summary>
internal interface IHubtelEnvelope
{
    bool IsSuccess { get; }
    string? Code { get; }
    string? Message { get; }
}
