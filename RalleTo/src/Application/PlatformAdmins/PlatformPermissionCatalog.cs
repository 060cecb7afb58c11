/*
 * Builds the platform permission checklist once, as a static list of groups. Each group is a title
 * plus key-and-label pairs. The keys come from PlatformPermissions, and the labels are the text
 * shown beside them.
 */
using RalleTo.Application.Accounts;
using RalleTo.Domain.Constants;

namespace RalleTo.Application.PlatformAdmins;

/// <summary>
/// The platform permissions grouped for the console's permission checklist, in the shape
/// <see cref="PermissionCatalog"/> gives the school's.
/// </summary>
public static class PlatformPermissionCatalog
{
    /// <summary>
    /// Group turns each tuple into a PermissionItemDto and keeps the items in the order they are
    /// written, so the checklist shows them in that order.
    /// </summary>
    private static PermissionGroupDto Group(string group, params (string Key, string Label)[] items) =>
        new() { Group = group, Permissions = items.Select(i => new PermissionItemDto { Key = i.Key, Label = i.Label }).ToList() };

    /// <summary>
    /// The list is built when the class is first used and then shared. The labels are fixed English
    /// text, and a permission not listed here does not appear in the checklist.
    /// </summary>
    public static readonly IReadOnlyList<PermissionGroupDto> Groups = new[]
    {
        Group("Schools",
            (PlatformPermissions.SchoolsView, "View schools"),
            (PlatformPermissions.SchoolsManage, "Manage schools"),
            (PlatformPermissions.SchoolGroupsManage, "Manage school groups"),
            (PlatformPermissions.BulkImportsManage, "Manage bulk imports")),
        Group("Money",
            (PlatformPermissions.PayoutAccountsView, "View payout accounts"),
            (PlatformPermissions.PayoutAccountsManage, "Manage payout accounts"),
            (PlatformPermissions.TransfersManage, "Manage transfers")),
        Group("Content",
            (PlatformPermissions.TestimonialsManage, "Manage testimonials"),
            (PlatformPermissions.AlertsManage, "Manage alerts"),
            (PlatformPermissions.StatusPageManage, "Manage the status page"),
            (PlatformPermissions.PracticeQuestionsManage, "Manage practice questions")),
        Group("Platform",
            (PlatformPermissions.UsersManage, "Manage platform users"),
            (PlatformPermissions.SettingsManage, "Manage settings"),
            (PlatformPermissions.HangfireView, "View background jobs"),
            (PlatformPermissions.AiUsageView, "View AI usage")),
    };
}
