using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>
/// The live demo of Renvovex Assess.
/// </summary>
public interface IAssessDemoService
{
    /// <summary>
    /// The caller's address is passed so the demo can count papers per caller.
    /// </summary>
    Task<AssessDemoResultDto> GenerateAsync(
        AssessDemoRequest request,
        string clientIp,
        CancellationToken cancellationToken = default);
}
