using System.Reflection;
using System.Text;

namespace RalleTo.Application.Support;

/// <summary>
/// Default <see cref="IHelpContentProvider"/> that reads the .md files
/// embedded in the assembly as manifest resources whose name contains
/// the <c>.HelpContent.</c> segment, e.g.
/// <c>&lt;Namespace&gt;.HelpContent.&lt;Filename&gt;.md</c>.
/// </summary>
public sealed class HelpContentProvider : IHelpContentProvider
{
    private const string ResourceSuffix = ".md";

    /// <summary>
    /// Lazy uses thread-safe initialisation by default, so the resources are read once per process
    /// and shared by every instance.
    /// </summary>
    private static readonly Lazy<string> Content = new(BuildContent);
    private static readonly Lazy<IReadOnlyList<HelpArticle>> Articles = new(BuildArticles);

    public string GetAllContent() => Content.Value;

    public IReadOnlyList<HelpArticle> GetArticles() => Articles.Value;

    /// <summary>
    /// Each article becomes an H1 heading, its body and a blank line. With no matching resources
    /// this returns an empty string.
    /// </summary>
    private static string BuildContent()
    {
        var sb = new StringBuilder();
        foreach (var article in Articles.Value)
        {
            sb.AppendLine($"# {article.Title}");
            sb.AppendLine(article.Body);
            sb.AppendLine();
        }
        return sb.ToString();
    }

    /// <summary>
    /// Ordinal sorting compares character codes. "10-" therefore sorts before "2-", so prefixes
    /// need the same digit count.
    /// </summary>
    private static IReadOnlyList<HelpArticle> BuildArticles()
    {
        var assembly = typeof(HelpContentProvider).Assembly;

        // Manifest resource names look like
        //   RalleTo.Application.Support.HelpContent.01-Getting-Started.md
        // so we filter on the "HelpContent." namespace segment and the
        // .md suffix, then order by the resource name so the numeric
        // prefixes (01-, 02-, 03-) drive the output order.
        var resourceNames = assembly.GetManifestResourceNames()
            .Where(n => n.Contains(".HelpContent.", StringComparison.Ordinal)
                        && n.EndsWith(ResourceSuffix, StringComparison.Ordinal))
            .OrderBy(n => n, StringComparer.Ordinal)
            .ToList();

        var articles = new List<HelpArticle>();
        foreach (var resourceName in resourceNames)
        {
            using var stream = assembly.GetManifestResourceStream(resourceName);
            // A listed name with no stream is skipped rather than failing the whole list.
            if (stream is null)
            {
                continue;
            }

            using var reader = new StreamReader(stream);
            // TrimEnd first ensures trailing blank lines never leave a body made only of
            // whitespace.
            var raw = reader.ReadToEnd().TrimEnd();

            // Derive the title from the first line, stripping a leading
            // markdown H1 marker if present. Everything after that first
            // line (including any H2/H3s) is the body.
            var firstNewline = raw.IndexOf('\n');
            // Trim also removes the '\r' of CRLF files. For example, "# Intro\r" gives the title
            // "Intro".
            var firstLine = (firstNewline >= 0 ? raw[..firstNewline] : raw).Trim();
            // Only "# " with a space is stripped, so "## Setup" stays whole as the title.
            var title = firstLine.StartsWith("# ", StringComparison.Ordinal)
                ? firstLine[2..].Trim()
                : firstLine;

            // A single-line file yields an empty body, and its title is the whole text.
            var body = (firstNewline >= 0 ? raw[(firstNewline + 1)..] : string.Empty).Trim();
            articles.Add(new HelpArticle(title, body));
        }

        return articles;
    }
}
