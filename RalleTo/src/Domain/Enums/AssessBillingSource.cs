namespace RalleTo.Domain.Enums;

/// <summary>Whether an Assess subscription is paid for directly, or covered by a school's enterprise plan.</summary>
public enum AssessBillingSource { AssessSubscription, SchoolEnterprisePlan }
