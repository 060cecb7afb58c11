using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Parents;

/// <summary>
/// Shared two-signal match used in first-contact registration. Both signals must hit the
/// same student — one signal alone is what an attacker guessing a phone number, or someone
/// else's admission number, could spoof.
/// </summary>
public interface IParentStudentMatchService
{
    /// <summary>
    /// Needs both the admission number and the phone number. A match requires both to point at the
    /// same student.
    /// </summary>
    Task<ParentContactMatch> FindMatchAsync(string admissionNumber, string phoneNumber, CancellationToken cancellationToken = default);
}
