using System.Security.Cryptography;
using System.Text;

namespace RalleTo.Application.Assess;

/// <summary>
/// An invoice's public link: the invoice id and a signature over it, so the link opens that invoice
/// and no other. Same format as a booking link, under its own key.
/// </summary>
public static class AssessInvoiceToken
{
    public static string Make(Guid invoiceId, byte[] key) => AssessBookingToken.Make(invoiceId, key);

    /// <summary>The invoice id when the token is genuine, otherwise null.</summary>
    public static Guid? Read(string? token, byte[] key) => AssessBookingToken.Read(token, key);

    public static byte[] DeriveKey(string secret) =>
        HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes("assess-invoice-v1"));
}
