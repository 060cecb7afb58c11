namespace RalleTo.Application.Common;
/// <summary>
/// Derives a human-readable device label for Session Management. Mobile sessions carry the device name; web sessions fall back to the browser family parsed from the User-Agent header.
/// </summary>
public static class DeviceDescription
{
    public static string Describe(string? client, string? deviceName, string? userAgent)
    {
        // The comparison is exact and case-sensitive, so "Mobile" falls through to browser
        // detection.
        if (client == "mobile")
        {
            return string.IsNullOrWhiteSpace(deviceName) ? "Mobile App" : $"Mobile App - {deviceName}";
        }
        return DetectBrowser(userAgent);
    }
    private static string DetectBrowser(string? userAgent)
    {
        if (string.IsNullOrWhiteSpace(userAgent)) return "Browser";
        // Order matters: Edge and Opera both advertise themselves as Chrome too.
        if (userAgent.Contains("Edg/", StringComparison.OrdinalIgnoreCase)) return "Edge";
        // "Opera" also matches older Opera user agents that lack the "OPR/" token.
        if (userAgent.Contains("OPR/", StringComparison.OrdinalIgnoreCase) || userAgent.Contains("Opera", StringComparison.OrdinalIgnoreCase)) return "Opera";
        if (userAgent.Contains("Firefox/", StringComparison.OrdinalIgnoreCase)) return "Firefox";
        // Chrome is checked before Safari because Chrome user agents also contain "Safari/".
        if (userAgent.Contains("Chrome/", StringComparison.OrdinalIgnoreCase)) return "Chrome";
        if (userAgent.Contains("Safari/", StringComparison.OrdinalIgnoreCase)) return "Safari";
        return "Browser";
    }
}
