namespace ZenbeZo.Core.Access;

/// <summary>
/// The permission keys Lite knows: the school portal's keys for the parts Lite keeps, and the
/// keys of Lite's own screens (<see cref="LiteOnly"/>).
/// </summary>
public static class LitePermissions
{
    /// <summary>Keys the online portal does not have.</summary>
    public static readonly IReadOnlyList<string> LiteOnly =
    [
        "audit.view", "data.backup", "data.restore", "data.export", "security.manage",
    ];

    public static readonly IReadOnlyList<string> All =
    [
        "students.view", "students.manage",
        "staff.view", "staff.manage",
        "classes.view", "classes.manage",
        "subjects.manage",
        "academics.manage",
        "enrollments.view", "enrollments.manage",
        "parents.view", "parents.manage",
        "fees.view", "fees.manage",
        "assessments.view", "assessments.add", "assessments.approve",
        "remarks.view", "remarks.add", "remarks.approve",
        "grading.manage",
        "attendance.view", "attendance.mark", "attendance.manage",
        "payroll.view", "payroll.manage", "payroll.disburse",
        "expenses.view", "expenses.manage",
        "inventory.view", "inventory.manage", "inventory.disperse",
        "timetable.view", "timetable.manage",
        "users.manage",
        .. LiteOnly,
    ];

    private static readonly HashSet<string> Known = new(All, StringComparer.Ordinal);

    public static bool IsKnown(string key) => Known.Contains(key);

    /// <summary>
    /// Trimmed, lower case, known keys only, each once, in ordinal order.
    /// </summary>
    public static string[] Normalize(IEnumerable<string>? keys) =>
        (keys ?? [])
            .Select(k => (k ?? "").Trim().ToLowerInvariant())
            .Where(IsKnown)
            .Distinct()
            .OrderBy(k => k, StringComparer.Ordinal)
            .ToArray();
}
