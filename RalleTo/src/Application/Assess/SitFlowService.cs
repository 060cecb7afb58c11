/*
 * Defines the sit flow's result wrapper, holding data or a status with error messages, and the
 * three-part organisation, sitting and attempt route reference.
 */
namespace RalleTo.Application.Assess;

/// <summary>Result type for the sit flow.</summary>
public sealed class SitOutcome<T>
{
    /// <summary>
    /// Success depends only on Errors being empty, not on Status; Fail with no error strings still
    /// reads as Ok.
    /// </summary>
    public bool Ok => Errors.Length == 0;
    public T? Data { get; init; }
    public int Status { get; init; } = 200;
    public string[] Errors { get; init; } = Array.Empty<string>();

    public static SitOutcome<T> Success(T data) => new() { Data = data };
    public static SitOutcome<T> Fail(int status, params string[] errors) =>
        new() { Status = status, Errors = errors };
}

/// <summary>
/// Sit-route <c>:orgSlug/:sittingSlug/:shortId</c> — the organisation/sitting/attempt reference.
/// </summary>
public readonly record struct SitRef(
    string OrganisationSlug,
    string SittingSlug,
    string ShortId);
