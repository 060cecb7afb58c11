namespace RalleTo.Application.Identity;

/// <summary>
/// Marks a value that must never be written to a log, such as a plaintext token.
/// </summary>
[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Parameter)]
public sealed class NotLoggedAttribute : Attribute;
