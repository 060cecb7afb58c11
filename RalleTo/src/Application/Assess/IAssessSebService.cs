using RalleTo.Application;
using RalleTo.Application.Common;
using Microsoft.EntityFrameworkCore;

namespace RalleTo.Application.Assess;

/// <summary>
/// Safe Exam Browser gate. The decision is keyed on the URL the student's
/// browser actually sent and the config key hash it sent with it.
/// </summary>
public interface IAssessSebService
{
    /// <summary>
    /// By the per-sitting route. Null when there is nothing to gate.
    /// </summary>
    Task<SebDecision?> ByRouteAsync(SitRef reference, string requestUrl, string configKeyHash,
        CancellationToken cancellationToken = default);

    /// <summary>By attempt token. Null when off.</summary>
    Task<SebDecision?> ByTokenAsync(string token, string requestUrl, string configKeyHash,
        CancellationToken cancellationToken = default);

    /// <summary>The exam file for the start page.</summary>
    Task<(byte[] Bytes, string FileName)?> FileAsync(SitRef reference,
        CancellationToken cancellationToken = default);
}
