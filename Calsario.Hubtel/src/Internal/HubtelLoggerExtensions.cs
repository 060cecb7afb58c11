/*
 * Declares ILogger extension methods whose bodies the logging source generator produces from each
 * attribute's template, giving a Debug entry for successful requests and a Warning entry for
 * failed ones.
 */
using System.Net;
using Microsoft.Extensions.Logging;

namespace Calsario.Hubtel.Internal;

/// <summary>High-performance, source-generated log messages for the Hubtel API client pipeline.</summary>
internal static partial class HubtelLoggerExtensions
{
    [LoggerMessage(EventId = 1, Level = LogLevel.Debug, Message = "{Source} {Method} {Uri} succeeded with status {StatusCode}.")]
    public static partial void RequestSucceeded(
        this ILogger logger,
        string source,
        HttpMethod method,
        Uri? uri,
        HttpStatusCode statusCode);

    /// <summary>
    /// Response code and reason are nullable, so a failure whose body yielded neither can still be
    /// logged.
    /// </summary>
    [LoggerMessage(EventId = 2, Level = LogLevel.Warning, Message = "{Source} {Method} {Uri} failed with status {StatusCode} (code {ResponseCode}): {Reason}")]
    public static partial void RequestFailed(
        this ILogger logger,
        string source,
        HttpMethod method,
        Uri? uri,
        HttpStatusCode statusCode,
        string? responseCode,
        string? reason);
}
