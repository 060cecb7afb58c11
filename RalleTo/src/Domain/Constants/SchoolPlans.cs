namespace RalleTo.Domain.Constants;

/// <summary>
/// Licensable limits of a school's plan as a typed record.
/// </summary>
public record PlanLimits
{
    /// <summary>
    /// These counts are caps on the school's plan; the record holds no check that they are
    /// positive.
    /// </summary>
    public int MaxActiveStudents { get; init; }
    public int MaxStaff { get; init; }
    public int RecordRetentionYears { get; init; }

    /// <summary>
    /// Master switch for the School Fees module.
    /// </summary>
    public bool FeeManagementEnabled { get; init; }

    /// <summary>
    /// Whether the guardian app is available on this school's plan.
    /// </summary>
    public bool ParentPortalEnabled { get; init; }

    /// <summary>Whether the school is allowed to manage a custom domain.</summary>
    public bool CustomDomainEnabled { get; init; }

    /// <summary>Whether this school's plan entitles it to the payroll module.</summary>
    public bool PayrollEnabled { get; init; }

    /// <summary>Whether this school's plan entitles it to the expenses module (cash spending records).</summary>
    public bool ExpenseTrackingEnabled { get; init; }

    /// <summary>Whether this school's plan entitles it to the inventory module (stock on its premises).</summary>
    public bool InventoryManagementEnabled { get; init; }

    /// <summary>Whether AI drafting features are available on this school's plan.</summary>
    public bool AiDraftingEnabled { get; init; }

    /// <summary>
    /// Outbound WhatsApp notifications.
    /// </summary>
    public bool WhatsAppNotificationsEnabled { get; init; }

    /// <summary>Whether this school's plan entitles it to the assessment-authoring module.</summary>
    public bool AssessEnabled { get; init; }
}

/// <summary>
/// Fallback plan limits used when no plan limits are configured.
/// </summary>
public static class PlanDefaults
{
    /// <summary>
    /// A new instance is built on every call, so a caller can change its copy without touching
    /// later fallbacks.
    /// </summary>
    public static PlanLimits GetFallback() => new()
    {
        MaxActiveStudents = 100,
        MaxStaff = 10,
        RecordRetentionYears = 2,
        FeeManagementEnabled = false,
        ParentPortalEnabled = false,
        CustomDomainEnabled = false,
        PayrollEnabled = false,
        ExpenseTrackingEnabled = false,
        InventoryManagementEnabled = false,
        AiDraftingEnabled = false,
        WhatsAppNotificationsEnabled = false,
        AssessEnabled = false,
    };

    /// <summary>
    /// Fallback initial SMS balance for a school.
    /// </summary>
    public static int GetInitialSmsBalanceFallback() => 100;
}
