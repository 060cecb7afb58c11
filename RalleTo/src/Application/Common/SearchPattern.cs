/*
 * Builds SQL LIKE patterns from trimmed user text so the term matches literally.
 */
namespace RalleTo.Application.Common;

public static class SearchPattern
{
    public const string EscapeCharacter = "\\";

    public static string Contains(string term) => "%" + Escape(term.Trim()) + "%";

    public static string StartsWith(string term) => Escape(term.Trim()) + "%";

    /// <summary>
    /// Backslashes are doubled first so the escapes added for % and _ are not doubled again. For
    /// example, "5%_" becomes "5\%\_".
    /// </summary>
    private static string Escape(string term) => term
        .Replace(EscapeCharacter, EscapeCharacter + EscapeCharacter)
        .Replace("%", EscapeCharacter + "%")
        .Replace("_", EscapeCharacter + "_");
}
