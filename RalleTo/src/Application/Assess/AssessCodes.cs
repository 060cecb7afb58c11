using System.Security.Cryptography;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>
/// The entry code a school can put in front of a form.
///
/// A sitting that carries one asks the candidate for it before they begin, so the link can be shared
/// without the form being open to everyone who has it. This is deliberately light protection: it makes
/// a shared link insufficient on its own.
/// </summary>
public static class AssessCodes
{
    public const int MinLength = 4;
    public const int MaxLength = 10;

    public const int MinGuessLimit = 3;
    public const int MaxGuessLimit = 100;

    // The letter sets leave out characters a glance or a phone keyboard may confuse (no 0/O/1/I/L).
    private const string DigitAlphabet = "0123456789";
    private const string LetterAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ";
    private const string MixedAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    /// <summary>
    /// Any style other than Letters or Mixed falls back to digits, including undefined enum values.
    /// </summary>
    public static string Alphabet(AssessCodeStyle style) => style switch
    {
        AssessCodeStyle.Letters => LetterAlphabet,
        AssessCodeStyle.Mixed => MixedAlphabet,
        _ => DigitAlphabet,
    };

    /// <summary>
    /// IsDefined also rejects numeric strings such as "7" that TryParse would accept for an
    /// undefined value.
    /// </summary>
    public static AssessCodeStyle? ParseStyle(string? value) =>
        Enum.TryParse<AssessCodeStyle>(value, ignoreCase: true, out var style) && Enum.IsDefined(style)
            ? style
            : null;

    public static string Describe(AssessCodeStyle style) => style switch
    {
        AssessCodeStyle.Letters => "letters",
        AssessCodeStyle.Mixed => "letters and digits",
        _ => "digits",
    };

    /// <summary>How many codes of this length exist, for the note under the setting.</summary>
    public static double Space(int length, AssessCodeStyle style) =>
        Math.Pow(Alphabet(style).Length, length);

    public static string Generate(int length, AssessCodeStyle style)
    {
        var letters = Alphabet(style);
        // Each character is drawn independently with a cryptographic RNG. Six mixed characters
        // give 32^6, about 1.07 billion codes.
        return string.Create(length, letters, static (span, alphabet) =>
        {
            for (var i = 0; i < span.Length; i++)
                span[i] = alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)];
        });
    }

    /// <summary>
    /// Reclaims what a candidate typed: spaces and hyphens they may have grouped the code with, dropped,
    /// and letters folded to the case the alphabet is held in. The fold is skipped for purely numeric
    /// codes, where case has no meaning.
    /// </summary>
    public static string Normalise(string? typed, AssessCodeStyle style)
    {
        var stripped = new string((typed ?? string.Empty).Where(c => !char.IsWhiteSpace(c) && c != '-').ToArray());
        // Upper-casing matches the alphabets, which hold only capitals; a lower-case letter would
        // otherwise fail IsValid.
        return style == AssessCodeStyle.Digits ? stripped : stripped.ToUpperInvariant();
    }

    /// <summary>Whether a reclaimed value could be a code at all: right length and only alphabet characters.</summary>
    public static bool IsValid(string? code, int length, AssessCodeStyle style)
    {
        if (code is null || code.Length != length) return false;
        var alphabet = Alphabet(style);
        // Characters are checked against the style's alphabet, so after normalising, a typed 0 or
        // O in a mixed code is rejected rather than mapped.
        return code.All(alphabet.Contains);
    }
}
