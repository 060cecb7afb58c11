using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RalleTo.Application.Slugs;

/// <summary>
/// The single source of truth for the platform's slug rules.
/// </summary>
public static class SlugRules
{
    /// <summary>Lowercase letters, digits, hyphens.</summary>
    public const string Pattern = @"^[a-z0-9]+(-[a-z0-9]+)*$";

    /// <summary>
    /// 63 is the longest single DNS label, so any valid slug can serve as a hostname label.
    /// </summary>
    public const int MaxLength = 63;

    /// <summary>Minimum slug length for organizations.</summary>
    public const int MinLengthForOrganization = 3;

    /// <summary>
    /// CultureInvariant keeps the a-z ranges independent of the current culture.
    /// </summary>
    private static readonly Regex PatternRegex = new(Pattern, RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Hostnames/paths the platform owns or might own — never handed out to a school or
    /// organization.
    /// </summary>
    public static readonly IReadOnlyList<string> Reserved =
    [
        // Infrastructure & protocols
        "www", "api", "app", "admin", "console", "desk", "portal",
        // Product surfaces
        "assess", "assessment", "status", "landing",
        // Mail / plumbing
        "mail", "smtp", "cdn", "static", "assets", "docs", "blog", "ftp", "hubs",
        // Auth & account flows
        "login", "logout", "signup", "register", "apply", "onboard", "auth", "account",
        "billing", "dashboard", "settings", "pricing", "plans", "help", "support", "about",
        "contact", "terms", "privacy", "health", "public", "platform",
        // Public URL namespaces (a slug must never collide with one)
        "s", "events", "book", "papers", "forms", "sittings", "candidates", "results",
        "team", "sign-in", "handoff", "forgot-password", "reset-password", "change-password",
        "templates", "template", "use-cases", "testimonials", "try", "verify", "renvovex",
    ];

    /// <summary>
    /// Ordinal comparison is exact, so callers must normalize first; "WWW" is not found here but
    /// "www" is.
    /// </summary>
    private static readonly HashSet<string> ReservedSet = new(Reserved, StringComparer.Ordinal);

    /// <summary>Normalizes a slug the way the rest of the system expects: trimmed + lower-cased.</summary>
    public static string Normalize(string slug) => slug.Trim().ToLowerInvariant();

    /// <summary>True when the slug is a well-formed, non-empty string of at most <see cref="MaxLength"/> characters.</summary>
    public static bool IsValidFormat(string slug)
    {
        // The length check runs first, so strings over 63 characters never reach the regex.
        if (slug.Length == 0 || slug.Length > MaxLength) return false;
        return PatternRegex.IsMatch(slug);
    }

    /// <summary>True when the slug falls in the reserved list.</summary>
    public static bool IsReserved(string slug) => ReservedSet.Contains(slug);
}
