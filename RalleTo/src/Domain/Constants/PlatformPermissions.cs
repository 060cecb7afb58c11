/*
 * Defines the platform-level permission names as string constants and gathers them in one array.
 */
namespace RalleTo.Domain.Constants;

public static class PlatformPermissions
{
    /// <summary>
    /// Each value has the form area.action, with hyphens inside multi-word areas, as in
    /// "payout-accounts.view".
    /// </summary>
    public const string SchoolsView = "schools.view";
    public const string SchoolsManage = "schools.manage";
    public const string PayoutAccountsView = "payout-accounts.view";
    public const string PayoutAccountsManage = "payout-accounts.manage";
    public const string TestimonialsManage = "testimonials.manage";
    public const string AlertsManage = "alerts.manage";
    public const string SettingsManage = "settings.manage";
    public const string UsersManage = "users.manage";
    public const string BulkImportsManage = "bulk-imports.manage";
    public const string HangfireView = "hangfire.view";
    public const string SchoolGroupsManage = "school-groups.manage";
    public const string StatusPageManage = "status-page.manage";
    public const string AiUsageView = "ai-usage.view";
    public const string PracticeQuestionsManage = "practice-questions.manage";
    public const string TransfersManage = "transfers.manage";

    /// <summary>
    /// Lists all 15 constants, though not in the order they are declared above. A new constant is
    /// not included here unless it is added to this array by hand.
    /// </summary>
    public static readonly string[] All =
    [
        SchoolsView, SchoolsManage,
        UsersManage,
        PayoutAccountsView, PayoutAccountsManage,
        TestimonialsManage, AlertsManage, SettingsManage, BulkImportsManage,
        HangfireView, SchoolGroupsManage,
        StatusPageManage,
        AiUsageView,
        PracticeQuestionsManage,
        TransfersManage,
    ];
}
