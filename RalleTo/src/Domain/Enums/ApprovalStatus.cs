/*
 * Five approval states; the default value is Draft.
 */
namespace RalleTo.Domain.Enums;

public enum ApprovalStatus { Draft, Submitted, Approved, Returned, Closed }
