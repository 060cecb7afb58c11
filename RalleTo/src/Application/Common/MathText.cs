namespace RalleTo.Application.Common;

using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

public static partial class MathText
{
    /// <summary>Plain-text rendering of a maths string: $-delimited TeX segments become Unicode,
    /// the $ delimiters drop, and bare prose passes through untouched.</summary>
    public static string ToPlain(string? value)
    {
        // Text without a dollar sign cannot hold a delimited span, so it is returned as is; null
        // becomes the empty string.
        if (string.IsNullOrEmpty(value) || !value.Contains('$'))
        {
            return value ?? string.Empty;
        }
        // Group 1 is a $$…$$ display span and group 2 an inline $…$ span; only one of them
        // succeeds in a match.
        return Delimited().Replace(value, match =>
            ToUnicode(match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value));
    }

    /// <summary>
    /// The cheap Contains check runs first, so the regex only runs on text that has a dollar sign.
    /// </summary>
    public static bool HasMath(string? value) => !string.IsNullOrEmpty(value) && value.Contains('$') && Delimited().IsMatch(value);

    /// <summary>TeX → readable Unicode. Fractions and roots become a/b and √ forms, scripts become
    /// Unicode superscripts/subscripts, escapes (\times, \frac, \geq…) resolve to their symbols.</summary>
    public static string ToUnicode(string tex)
    {
        // Sizing and spacing commands drop and escaped punctuation becomes literal before any pass
        // looks for commands: \left( becomes (.
        var s = Regex.Replace(tex, @"\\(?:left|right)(?![A-Za-z])", string.Empty)
            .Replace("\\,", " ").Replace("\\;", " ").Replace("\\!", string.Empty);
        s = Regex.Replace(s, @"(?<!\\)\\ ", " ")
            .Replace("\\%", "%").Replace("\\$", "$").Replace("\\&", "&").Replace("\\_", "_");

        // commands that simply wrap their argument: \text{cm} → cm
        s = Regex.Replace(s, @"\\(?:text|mathrm|textbf|mathbf|mathit|operatorname)\s*\{([^{}]*)\}", "$1");
        // Fractions only searches for "\frac", and "\dfrac" does not contain it, so both variants
        // are renamed here.
        s = s.Replace("\\dfrac", "\\frac").Replace("\\tfrac", "\\frac");
        // Rows (\\) and columns (&) both split into cells, each cell is converted on its own and
        // empty cells are dropped, so a column vector becomes "(a, b)".
        s = Regex.Replace(s, @"\\begin\{[pb]matrix\}(.+?)\\end\{[pb]matrix\}", match =>
            "(" + string.Join(", ", Regex.Split(match.Groups[1].Value, @"\\\\|&")
                .Select(cell => ToUnicode(cell.Trim())).Where(cell => cell.Length > 0)) + ")");

        // combining marks: \vec{AB} → AB⃗, \hat{q} → q̂, \overline{AB} → A̅B̅, °
        s = Regex.Replace(s, @"\\(?:vec|overrightarrow)\s*(?:\{([^{}]*)\}|([A-Za-z]))",
            m => Mark(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value, "⃗", false));
        // Hat and overline pass each = true, so every letter carries the mark (\overline{AB} →
        // A̅B̅). \vec passes false and marks only the end.
        s = Regex.Replace(s, @"\\hat\s*(?:\{([^{}]*)\}|([A-Za-z]))",
            m => Mark(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value, "̂", true));
        s = Regex.Replace(s, @"\\(?:overline|bar)\s*(?:\{([^{}]*)\}|([A-Za-z]))",
            m => Mark(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value, "̅", true));
        // This must run before the symbol and script passes. Otherwise \circ becomes ° and the
        // script pass keeps "^°": 30^\circ gives 30° here, not 30^°.
        s = Regex.Replace(s, @"\^\s*(\{\s*\\circ\s*\}|\\circ)", "°");

        // Fractions and roots must run before the symbol pass, because that pass maps \sqrt to a
        // bare √ and the root would lose its argument.
        s = Fractions(s);
        s = Roots(s);
        // A command with no entry in Symbols is left as written, backslash included.
        s = Regex.Replace(s, @"\\([A-Za-z]+)", m => Symbols.TryGetValue(m.Groups[1].Value, out var symbol) ? symbol : m.Value);
        s = Scripts(s, '^', SuperChars, SuperMap);
        s = Scripts(s, '_', SubChars, SubMap);
        // The remaining braces only group text; they drop once every pass that reads them has run.
        s = s.Replace("{", string.Empty).Replace("}", string.Empty);
        // Collapses the runs of spaces and tabs left by removed commands; newlines are kept.
        return Regex.Replace(s, @"[ \t]+", " ").Trim();
    }

    /// <summary>\hat{q} → q̂: mark each letter, or just the end, per the command.</summary>
    private static string Mark(string text, string mark, bool each)
    {
        // The argument is converted first, so nested commands resolve before the mark is added.
        var arg = ToUnicode(text);
        return each ? string.Concat(arg.Select(c => char.IsLetter(c) ? c + mark : c.ToString())) : arg + mark;
    }

    /// <summary>\frac{7}{100} → 7/100. Nested braces are balanced, and a space is kept after a
    /// preceding digit so converted parts don't run together ("2 3/4", not "23/4").</summary>
    private static string Fractions(string s)
    {
        // Each pass rewrites the first \frac. Passes are capped at 20, so nesting deeper than that
        // is left partly unconverted.
        for (var guard = 0; guard < 20; guard++)
        {
            var at = s.IndexOf("\\frac", StringComparison.Ordinal);
            if (at < 0) break;
            // 5 is the length of "\frac".
            var i = at + 5;
            var top = Group(s, ref i);
            var bottom = Group(s, ref i);
            // A \frac with a missing argument stops all further fraction conversion; the rest of
            // the text stays as written.
            if (top is null || bottom is null) break;
            var keepSpace = at > 0 && char.IsDigit(s[at - 1]) ? " " : string.Empty;
            s = s[..at] + keepSpace + Wrap(top) + "/" + Wrap(bottom) + s[i..];
        }
        return s;
    }

    /// <summary>\sqrt{16} → √16; \sqrt[3]{8} → ³√8, the index as a Unicode superscript when it can be.</summary>
    private static string Roots(string s)
    {
        for (var guard = 0; guard < 20; guard++)
        {
            var at = s.IndexOf("\\sqrt", StringComparison.Ordinal);
            if (at < 0) break;
            // 5 is the length of "\sqrt".
            var i = at + 5;
            string? index = null;
            if (i < s.Length && s[i] == '[')
            {
                var close = s.IndexOf(']', i);
                // An unclosed [ index stops root conversion for the rest of the text.
                if (close < 0) break;
                index = s[(i + 1)..close];
                i = close + 1;
            }
            var radicand = Group(s, ref i);
            if (radicand is null) break;
            var radical = index is null
                ? "√"
                : index.All(c => SuperChars.Contains(c)) ? Convert(index, SuperChars, SuperMap) + "√" : index + "√";
            s = s[..at] + radical + Wrap(radicand) + s[i..];
        }
        return s;
    }

    /// <summary>`{…}` with balanced inner braces from <paramref name="i"/> (a braced group, a
    /// one-character group, or null when the argument is missing), advancing the cursor past it.</summary>
    private static string? Group(string s, ref int i)
    {
        while (i < s.Length && s[i] == ' ') i++;
        if (i >= s.Length) return null;
        // An unbraced argument is one character, so \frac12 → 1/2.
        if (s[i] != '{') return s[i++].ToString();
        // Depth counting keeps nested groups whole: in \frac{\frac{1}{2}}{3} the first argument is
        // \frac{1}{2}.
        var depth = 0;
        for (var k = i; k < s.Length; k++)
        {
            if (s[k] == '{') { depth++; continue; }
            if (s[k] != '}') continue;
            if (--depth == 0)
            {
                var group = s[(i + 1)..k];
                i = k + 1;
                return group;
            }
        }
        // An unbalanced group returns null and leaves the cursor where it was.
        return null;
    }

    /// <summary>Converted fragments abut their neighbours, so multi-character ones that are not
    /// plain letters, digits or dots are bracketed (x+1 → (x+1)); others keep their form (16, ab, 2.5).</summary>
    private static string Wrap(string part)
    {
        var converted = ToUnicode(part);
        // \frac{x+1}{2} → (x+1)/2, so the operator stays inside the numerator.
        return converted.Length > 1 && !converted.All(c => char.IsLetterOrDigit(c) || c == '.')
            ? "(" + converted + ")"
            : converted;
    }

    /// <summary>Replaces ^X / _X with Unicode scripts; groups convert when every character has a
    /// mapping (^{10} → ¹⁰). Anything unmappable keeps plain notation (q^{ad} stays q^(ad)).</summary>
    private static string Scripts(string s, char marker, string chars, string map)
    {
        var sb = new StringBuilder();
        for (var k = 0; k < s.Length; k++)
        {
            if (s[k] != marker) { sb.Append(s[k]); continue; }
            var i = k + 1;
            var group = Group(s, ref i);
            // A marker with no argument after it, such as a trailing ^, stays literal.
            if (group is null) { sb.Append(s[k]); continue; }
            var converted = ToUnicode(group);
            // The test runs on the converted group: x^{2} → x², x^{\pi} → x^π.
            if (converted.Length > 0 && converted.All(c => chars.Contains(c)))
            {
                sb.Append(Convert(converted, chars, map));
                // Skips past the consumed group; the loop's k++ supplies the final step.
                k = i - 1;
            }
            else
            {
                sb.Append(marker).Append(converted.Length > 1 ? "(" + converted + ")" : converted);
                k = i - 1;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Precondition: every character of text occurs in chars; otherwise IndexOf returns -1 and the
    /// lookup throws.
    /// </summary>
    private static string Convert(string text, string chars, string map) =>
        string.Concat(text.Select(c => map[chars.IndexOf(c)]));

    /// <summary>
    /// Each pair is aligned by position (the n-th character maps to the n-th symbol), so any edit
    /// must change both strings together.
    /// </summary>
    private const string SuperChars = "0123456789+-=()ni", SuperMap = "⁰¹²³⁴⁵⁶⁷⁸⁹⁺⁻⁼⁽⁾ⁿⁱ";
    private const string SubChars = "0123456789+-=()aehijklmnoprstuvx", SubMap = "₀₁₂₃₄₅₆₇₈₉₊₋₌₍₎ₐₑₕᵢⱼₖₗₘₙₒₚᵣₛₜᵤᵥₓ";

    /// <summary>Numerically equal plain notations ("1200" == "1,200", "1/2" == "0.5").</summary>
    public static bool SameNumber(string? a, string? b) =>
        TryNumber(a, out var left) && TryNumber(b, out var right)
        && Math.Abs(left - right) <= 1e-9 * Math.Max(1, Math.Max(Math.Abs(left), Math.Abs(right)));

    /// <summary>
    /// Accepts a/b with a non-zero b, a number with comma thousands groups, or a plain
    /// invariant-culture number: "1,200" → 1200, "3/4" → 0.75.
    /// </summary>
    private static bool TryNumber(string? text, out double value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(text)) return false;
        // The Unicode minus sign that rendered maths produces reads as an ASCII hyphen-minus.
        var trimmed = text.Trim().Replace('−', '-');

        if (Fraction().IsMatch(trimmed))
        {
            var parts = trimmed.Split('/');
            if (!double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var top))
            {
                return false;
            }
            // A zero denominator means "not a number" rather than infinity.
            if (!double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var bottom)
                || bottom == 0)
            {
                return false;
            }
            value = top / bottom;
            return true;
        }

        // Commas are stripped only when the grouping is well formed, so "1,2" fails instead of
        // reading as 12.
        if (Thousands().IsMatch(trimmed))
        {
            trimmed = trimmed.Replace(",", string.Empty);
        }
        return double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Ordinal keys: "Delta" and "delta" are separate entries with different symbols.
    /// </summary>
    private static readonly Dictionary<string, string> Symbols = new(StringComparer.Ordinal)
    {
        ["times"] = "×", ["div"] = "÷", ["pm"] = "±", ["mp"] = "∓", ["leq"] = "≤", ["le"] = "≤", ["geq"] = "≥",
        ["ge"] = "≥", ["neq"] = "≠", ["ne"] = "≠", ["approx"] = "≈", ["equiv"] = "≡", ["pi"] = "π", ["theta"] = "θ",
        ["alpha"] = "α", ["beta"] = "β", ["gamma"] = "γ", ["delta"] = "δ", ["lambda"] = "λ", ["mu"] = "μ",
        ["sigma"] = "σ", ["phi"] = "φ", ["omega"] = "ω", ["Delta"] = "Δ", ["Sigma"] = "Σ", ["Omega"] = "Ω",
        ["circ"] = "°", ["degree"] = "°", ["angle"] = "∠", ["triangle"] = "△", ["perp"] = "⊥", ["parallel"] = "∥",
        ["therefore"] = "∴", ["because"] = "∵", ["infty"] = "∞", ["cdot"] = "·", ["ldots"] = "…", ["dots"] = "…",
        ["cdots"] = "…", ["rightarrow"] = "→", ["to"] = "→", ["leftarrow"] = "←", ["Rightarrow"] = "⇒", ["in"] = "∈",
        ["notin"] = "∉", ["cup"] = "∪", ["cap"] = "∩", ["subset"] = "⊂", ["emptyset"] = "∅", ["sum"] = "∑",
        ["int"] = "∫", ["propto"] = "∝", ["sqrt"] = "√", ["forall"] = "∀", ["exists"] = "∃"
    };

    /// <summary>
    /// Needs digits on both sides of the slash; exponent forms do not match.
    /// </summary>
    [GeneratedRegex(@"^-?\d+(\.\d+)?\s*/\s*-?\d+(\.\d+)?$")]
    private static partial Regex Fraction();

    [GeneratedRegex(@"^-?\d{1,3}(,\d{3})+(\.\d+)?$")]
    private static partial Regex Thousands();

    /// <summary>Valid $…$ spans only: opening sign attaches to non-space content, closing sign
    /// to non-space content not followed by a digit (so "$7" and "$10 per" are prices, not math).
    /// $$…$$ display spans are captured whole and flattened.</summary>
    [GeneratedRegex(@"\$\$([\s\S]+?)\$\$|\$(?!\s)((?:[^$\n\\]|\\.)+?)(?<!\s)\$(?!\d)")]
    private static partial Regex Delimited();
}
