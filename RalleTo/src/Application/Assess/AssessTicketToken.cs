using System.Security.Cryptography;
using System.Text;

namespace RalleTo.Application.Assess;

/// <summary>
/// An event ticket's own link: the registration id and a signature over it, so a guest can see or
/// cancel the ticket they hold and no other. Same format as a booking link, under its own key.
/// </summary>
public static class AssessTicketToken
{
    public static string Make(Guid registrationId, byte[] key) => AssessBookingToken.Make(registrationId, key);

    /// <summary>The registration id when the token is genuine, otherwise null.</summary>
    public static Guid? Read(string? token, byte[] key) => AssessBookingToken.Read(token, key);

    public static byte[] DeriveKey(string secret) =>
        HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes("assess-event-ticket-v1"));
}
