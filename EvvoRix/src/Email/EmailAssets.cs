/*
 * Loads the email images embedded in this assembly into byte arrays once, on first use of the
 * class. Each image is paired with the content id that HTML in EmailLayout points at through a
 * cid: URL.
 */
using System.IO;
using System.Reflection;

namespace EvvoRix.Email;

/// <summary>
/// Email image assets bundled as embedded resources. Matched by suffix so this does not depend on
/// the embedding's root namespace.
/// </summary>
public static class EmailAssets
{
    /// <summary>
    /// These are inline-image content ids. EmailLayout's logo hard-codes the wordmark id in its
    /// cid: URL, so the two must stay in step.
    /// </summary>
    public const string WordmarkContentId = "renvovex-wordmark";
    public const string IconContentId = "renvovex-icon";

    public sealed record SocialIcon(string Name, string Url, string ContentId, byte[] Png);

    /// <summary>
    /// Static initializers run once per process. A missing asset therefore fails the first use of
    /// the whole class, surfacing as a TypeInitializationException.
    /// </summary>
    public static byte[] Wordmark { get; } = Load("renvovex-wordmark.png");
    public static byte[] Icon { get; } = Load("renvovex-icon.png");
    public static IReadOnlyList<SocialIcon> Socials { get; } =
    [
        new("LinkedIn", "https://www.linkedin.com/company/pexikohq/", "social-linkedin", Load("social-linkedin.png")),
        new("X", "https://x.com/pexikohq", "social-x", Load("social-x.png")),
        new("Instagram", "https://www.instagram.com/pexikohq/", "social-instagram", Load("social-instagram.png")),
        new("Facebook", "https://www.facebook.com/profile.php?id=100000000000001", "social-facebook", Load("social-facebook.png")),
    ];

    private static byte[] Load(string fileName)
    {
        var assembly = typeof(EmailAssets).Assembly;
        // This is a case-insensitive suffix match where the first hit wins, so
        // "EvvoRix.Email.Assets.social-x.png" matches "social-x.png". If no resource name matches,
        // it throws.
        var name = Array.Find(assembly.GetManifestResourceNames(), n => n.EndsWith(fileName, StringComparison.OrdinalIgnoreCase))
                   ?? throw new InvalidOperationException($"Embedded email asset '{fileName}' was not found.");
        // The name came from the manifest list, so a stream is expected here; the ! only
        // suppresses the nullable warning.
        using var stream = assembly.GetManifestResourceStream(name)!;
        using var ms = new MemoryStream();
        stream.CopyTo(ms);
        return ms.ToArray();
    }
}
