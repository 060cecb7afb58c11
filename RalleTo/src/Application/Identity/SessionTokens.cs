using System.Buffers.Text;
using System.Security.Cryptography;
using RalleTo.Application.Common;

namespace RalleTo.Application.Identity;

/// <summary>
/// Opaque session and refresh tokens: 32 random bytes, URL-safe, stored only as their hash.
/// </summary>
public static class SessionTokens
{
    public static string Create() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));

    public static string Hash(string token) => SecureCodeGenerator.Hash(token);
}
