using System.ComponentModel.DataAnnotations.Schema;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Identity;

/// <summary>
/// The outcome handed back by an operation that can fail as a matter of business rule
/// rather than through an exception. Carries either a success value or a typed error.
/// </summary>
public readonly record struct Result<TValue, TError>(TValue? Value, TError? Error, bool Succeeded)
{
    /// <summary>
    /// Check Succeeded rather than testing Value or Error for null. For a value-type TError, such
    /// as an enum, default is its zero value, not null.
    /// </summary>
    public static Result<TValue, TError> Success(TValue value) => new(value, default, true);
    /// <summary>
    /// Value is left at default, so a failed result carries no usable value.
    /// </summary>
    public static Result<TValue, TError> Failure(TError error) => new(default, error, false);
}

/// <summary>
/// A rotated session: the same row <see cref="IMobileSessionService.RotateAsync"/> read, updated, and the
/// fresh refresh token that now authenticates it. The token is not stored — only its
/// hash is — so this is the one place it can reach a device.
/// </summary>
/// <param name="Session">The rotated row, with its advanced <c>RefreshExpiresAt</c>.</param>
/// <param name="RefreshToken">
/// The successor, which replaces the token the caller presented. Plaintext and
/// unrecoverable once this value is gone, hence the [<see cref="NotLoggedAttribute"/>].
/// </param>
[method: NotLogged]
public sealed record RefreshedSession(
    AuthSession Session,
    [NotLogged] string RefreshToken);
