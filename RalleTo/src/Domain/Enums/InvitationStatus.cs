/*
 * Pending is value 0 and the default; Accepted is 1.
 */
namespace RalleTo.Domain.Enums;
public enum InvitationStatus { Pending, Accepted }
