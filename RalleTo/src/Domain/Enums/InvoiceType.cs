namespace RalleTo.Domain.Enums;
public enum InvoiceType {
    /// <summary>School-facing fee charged on a school's subscription anniversary.</summary>
    Subscription,
    /// <summary>
    /// Onboarding has no note; it is the second stored value.
    /// </summary>
    Onboarding,
    /// <summary>Consolidated monthly Hubtel transaction commission.</summary>
    HubtelCommission,
    /// <summary>Ad-hoc admin-entered invoice for anything not covered by the other types.</summary>
    Manual,
    /// <summary>Assess subscription — recurring, billed monthly or annually.</summary>
    AssessSubscription,
    /// <summary>One-off Assess AI credit top-up.</summary>
    AssessAiTopUp,
    /// <summary>One-off Assess SMS credit top-up.</summary>
    AssessSmsTopUp,
    /// <summary>One-off Assess extra-seat-pack purchase.</summary>
    AssessSeatPack,
}
