using Microsoft.Extensions.Configuration;

namespace RalleTo.Application.Common;

using System.Threading;
using System.Threading.Tasks;
using RalleTo.Domain.Entities;

public static class SchoolUrlBuilder
{
    /// <summary>Base URL for a school, given its slug and optional domain.</summary>
    public static string Build(string slug, string? domain, IConfiguration config, string? path = null)
    {
        string baseUrl;
        if (!string.IsNullOrWhiteSpace(domain))
        {
            // A custom domain is always https and gets no /s/{slug} path.
            baseUrl = "https://" + domain;
        }
        else
        {
            var appUri = new Uri(config["App:SchoolAppBaseUrl"] ?? "https://app.renvovex.example");
            var port = appUri.IsDefaultPort ? string.Empty : $":{appUri.Port}";
            baseUrl = $"{appUri.Scheme}://{appUri.Host}{port}/s/{slug}";
        }

        // path is appended exactly as given, so it needs its own leading slash.
        return string.IsNullOrEmpty(path) ? baseUrl : baseUrl + path;
    }

    /// <summary>Parent portal origin (no trailing slash) that serves this school. The school's parent
    /// domain wins; otherwise the global parent settings key, then config.</summary>
    public static async Task<string> BuildParentPortalOriginAsync(
        School school,
        IConfiguration config,
        IAppInformationService appInfo,
        CancellationToken cancellationToken = default)
    {
        if (!string.IsNullOrWhiteSpace(school.ParentDomain))
        {
            // The school's own domain is returned as stored; only the settings and config origins
            // below are trimmed.
            return "https://" + school.ParentDomain;
        }

        var origin = await appInfo.GetStringAsync("ParentPortal", cancellationToken)
            ?? config["App:ParentAppBaseUrl"]
            ?? "https://parent.renvovex.example";

        // Trailing slashes are trimmed so callers can append paths that start with "/".
        return origin.TrimEnd('/');
    }

    /// <summary>School admin/teacher (Desk) origin (no trailing slash): the school's white-label
    /// domain when set, otherwise the global school portal settings key, then config.</summary>
    public static async Task<string> BuildAdminDeskOriginAsync(
        School school,
        IConfiguration config,
        IAppInformationService appInfo,
        CancellationToken cancellationToken = default)
    {
        if (!string.IsNullOrWhiteSpace(school.Domain))
        {
            return "https://" + school.Domain;
        }

        var origin = await appInfo.GetStringAsync("SchoolPortal", cancellationToken)
            ?? config["App:SchoolAppBaseUrl"]
            ?? "https://app.renvovex.example";

        return origin.TrimEnd('/');
    }
}
