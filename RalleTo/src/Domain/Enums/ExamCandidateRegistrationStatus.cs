/*
 * Four states, from Draft at 0 to Confirmed at 3; IndexAssigned is 2.
 */
namespace RalleTo.Domain.Enums;

public enum ExamCandidateRegistrationStatus
{
    Draft,
    Submitted,
    IndexAssigned,
    Confirmed,
}
