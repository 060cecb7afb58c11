namespace RalleTo.Application.Common;
/// <summary>Online-presence sample for the analytics sparkline.</summary>
public readonly record struct PresenceSample(DateTimeOffset Timestamp, int Count);
