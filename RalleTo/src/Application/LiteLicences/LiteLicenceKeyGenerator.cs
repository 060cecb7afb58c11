using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.LiteLicences;

/// <summary>
/// Generates collision-checked Renvovex Lite licence keys and order references. Keys are drawn from a
/// cryptographic random source over an unambiguous alphabet, in four groups.
/// </summary>
internal static class LiteLicenceKeyGenerator
{
    private const string KeyAlphabet = "ABCDEFGHJKMNPQRSTUVWXYZ23456789"; // no I/O/0/1

    public static async Task<string> NewKeyAsync(IApplicationDbContext db, CancellationToken cancellationToken)
    {
        // Retries until an unused key comes up. There is no attempt limit, so this returns only
        // once a key is free in the table.
        while (true)
        {
            // The format is "PXLT-" plus four dash-separated groups of five, e.g. PXLT-AB3CD-… (25
            // characters). Each character is drawn from 31 symbols.
            var key = "PXLT-" + string.Join('-', Enumerable.Range(0, 4).Select(_ => RandomGroup(5)));
            if (!await db.LiteLicences.AnyAsync(l => l.LicenceKey == key, cancellationToken)) return key;
        }
    }

    public static async Task<string> NewReferenceAsync(IApplicationDbContext db, string prefix, CancellationToken cancellationToken)
    {
        while (true)
        {
            // With "PXL", the reference is 3 + 12 = 15 characters. Uniqueness is checked against
            // existing orders before use.
            var reference = prefix + SecureCodeGenerator.GenerateAlphanumericCode(12);
            if (!await db.LiteLicences.AnyAsync(l => l.Reference == reference, cancellationToken)) return reference;
        }
    }

    /// <summary>
    /// Fills the string's buffer in place. GetInt32 draws each index uniformly from 0–30.
    /// </summary>
    private static string RandomGroup(int length) => string.Create(length, 0, (span, _) =>
    {
        for (var i = 0; i < span.Length; i++)
            span[i] = KeyAlphabet[RandomNumberGenerator.GetInt32(KeyAlphabet.Length)];
    });
}
