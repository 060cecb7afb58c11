using System.Security.Cryptography;
using System.Text;

namespace ZenbeZo.Core.Security;

/// <summary>
/// The key the school writes down at setup: 25 characters in five groups, without look-alike
/// characters. It opens the database when the machine key cannot.
/// </summary>
public static class RecoveryKey
{
    private const string Alphabet = "ABCDEFGHJKMNPQRSTUVWXYZ23456789";

    public static string New()
    {
        var key = new StringBuilder();
        for (var i = 0; i < 25; i++)
        {
            if (i > 0 && i % 5 == 0)
            {
                key.Append('-');
            }

            key.Append(Alphabet[RandomNumberGenerator.GetInt32(Alphabet.Length)]);
        }

        return key.ToString();
    }

    /// <summary>Upper case with spaces and dashes taken out, so "abcde-fghjk" and "ABCDE FGHJK" match.</summary>
    public static string Normalize(string? typed) =>
        new((typed ?? "").Where(c => !char.IsWhiteSpace(c) && c != '-').Select(char.ToUpperInvariant).ToArray());
}
