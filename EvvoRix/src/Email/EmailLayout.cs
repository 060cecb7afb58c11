/*
 * Produces the shared inline-styled HTML shell for outgoing emails. Wrap nests a caller's table
 * rows between a logo row and a footer row inside a 560-pixel table. P, H2 and Button emit
 * inline-styled fragments for those rows. The computed properties are expression-bodied, so their
 * HTML is rebuilt on every access and nothing is cached.
 */
namespace EvvoRix.Email;

internal static class EmailLayout
{
    internal const string FontStack = "'Sora', Arial, sans-serif";
    internal const string BrandColor = "#EA580C";
    internal const string LinkColor = "#C2410C";

    /// <summary>
    /// Emits one linked 24-pixel image per entry in EmailAssets.Socials, in list order. Each image
    /// refers to its inline attachment by content id.
    /// </summary>
    private static string SocialIcons => "<p style=\"margin:0 0 16px 0;\">" +
        string.Concat(EmailAssets.Socials.Select(s =>
            $"<a href=\"{s.Url}\" target=\"_blank\" rel=\"noopener noreferrer\" style=\"display:inline-block;margin:0 8px;\">" +
            $"<img src=\"cid:{s.ContentId}\" alt=\"{s.Name}\" width=\"24\" height=\"24\" style=\"display:block;border:0;\"></a>")) +
        "</p>";

    internal static string Footer => $$"""
        <tr><td style="padding-top:40px;border-top:1px solid #efefef;text-align:center;">
          {{SocialIcons}}
          <p style="color:#aaa;font-size:11px;line-height:1.6;margin:0 0 12px 0;">
            This email was sent because you have an account or a relationship with Renvovex |
            <a href="https://www.renvovex.com" style="color:#aaa;text-decoration:underline;">www.renvovex.com</a>.
            If you don't, please report it to
            <a href="mailto:abuse@renvovex.com" style="color:#aaa;text-decoration:underline;">abuse@renvovex.com</a> for immediate action.
          </p>
          <p style="color:#aaa;font-size:12px;margin:0;">
            &copy; {{System.DateTime.UtcNow.Year}} Renvovex |
            <a href="https://www.renvovex.com" style="color:{{LinkColor}};text-decoration:none;">www.renvovex.com</a>
          </p>
        </td></tr>
        """;

    /// <summary>
    /// This cid: value must equal EmailAssets.WordmarkContentId, or the logo image will not
    /// resolve.
    /// </summary>
    private static string Logo => """
        <tr><td style="padding-bottom:36px;">
          <img src="cid:renvovex-wordmark" alt="Renvovex" width="160" style="display:block;border:0;">
        </td></tr>
        """;

    /// <summary>
    /// The title and body are inserted verbatim, so body must be one or more table rows with any
    /// user text already encoded. If the linked webfont cannot load, FontStack falls back to Arial
    /// and then sans-serif.
    /// </summary>
    internal static string Wrap(string title, string body) => $$"""
        <!DOCTYPE html>
        <html lang="en">
        <head>
          <meta charset="UTF-8">
          <meta name="viewport" content="width=device-width,initial-scale=1.0">
          <title>{{title}}</title>
          <link href="https://fonts.googleapis.com/css2?family=Sora:wght@400;600;700&display=swap" rel="stylesheet">
        </head>
        <body style="font-family:{{FontStack}};background:#ffffff;margin:0;padding:0;">
          <table width="100%" cellpadding="0" cellspacing="0" border="0" style="background:#ffffff;padding:48px 0;">
            <tr><td align="center">
              <table width="560" cellpadding="0" cellspacing="0" border="0">
                {{Logo}}
                {{body}}
                {{Footer}}
              </table>
            </td></tr>
          </table>
        </body>
        </html>
        """;

    /// <summary>
    /// The text is inserted as raw HTML so callers can embed strong, br or link markup; plain user
    /// input needs encoding first.
    /// </summary>
    internal static string P(string text) =>
        $"<p style=\"font-family:{FontStack};color:#444;font-size:15px;line-height:1.6;margin:0 0 16px 0;\">{text}</p>";

    internal static string H2(string text) =>
        $"<h2 style=\"font-family:{FontStack};color:#1a1a1a;font-size:22px;font-weight:700;margin:0 0 24px 0;\">{text}</h2>";

    /// <summary>
    /// The background defaults to BrandColor. The link opens in a new tab, and the wrapping
    /// paragraph adds 32 pixels of margin above and below.
    /// </summary>
    internal static string Button(string href, string label, string bg = BrandColor) =>
        $"<p style=\"margin:32px 0;\">\r\n  <a href=\"{href}\" target=\"_blank\" rel=\"noopener noreferrer\" style=\"background:{bg};color:#fff;text-decoration:none;padding:14px 32px;border-radius:6px;font-size:15px;font-weight:700;font-family:{FontStack};display:inline-block;\">{label}</a>\r\n</p>";
}
