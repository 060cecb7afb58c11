namespace ZenbeZo.Host;

/// Names shared between the server and the browser.
public static class LiteHost
{
    /// <summary>
    /// The cookie, header and item names below must match on both server and browser.
    /// </summary>
    public const string Scheme = "renvovex.lite";

    public const string CookieName = "lite_session";

    public const string ClientHeader = "X-Lite-Client";

    /// <summary>
    /// Keys into the per-request items, where the signed-in user and token are kept.
    /// </summary>
    public const string UserItem = "lite.user";
    public const string TokenItem = "lite.token";
}

public enum LiteStatus { NotSetUp, Locked, Ready }
