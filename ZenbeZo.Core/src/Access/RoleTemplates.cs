/*
 * Defines named permission bundles for staff roles and looks them up by name. Each non-owner
 * template is built through T, which passes its keys through LitePermissions.Normalize, while the
 * owner template has an empty key list and IsOwner set. The head teacher bundle starts from every
 * known key ending in ".view", so Views must be filled before All; C# runs static field
 * initializers in textual order, and Views is declared first.
 */
namespace ZenbeZo.Core.Access;

/// <summary>
/// A bundle of permissions that makes sense together. These are starting points, not a ceiling.
/// </summary>
public sealed record RoleTemplate(
    string Name,
    string Description,
    bool IsOwner,
    IReadOnlyList<string> Keys);

public static class LiteRoleTemplates
{
    /// <summary>
    /// Built from LitePermissions.All during type initialisation with a case-sensitive ordinal
    /// match, so only keys ending exactly in ".view" count; adding such a key there widens the head
    /// teacher template.
    /// </summary>
    static readonly string[] Views = LitePermissions.All.Where(k => k.EndsWith(".view", StringComparison.Ordinal)).ToArray();

    public static readonly IReadOnlyList<RoleTemplate> All =
    [
        new(
            "Owner",
            "Everything, including users, backups, restores and security. Keep at least two.",
            IsOwner: true,
            []),

        T(
            "Head teacher",
            "Sees everything, approves marks and remarks, closes attendance, makes backups and reads the audit log.",
            [.. Views, "assessments.approve", "remarks.approve", "attendance.manage", "audit.view", "data.backup"]),

        T(
            "Class teacher",
            "Marks attendance, enters marks and remarks for the class, sees the timetable.",
            ["students.view", "classes.view", "attendance.view", "attendance.mark", "assessments.view", "assessments.add", "remarks.view", "remarks.add", "timetable.view"]),

        T(
            "Subject teacher",
            "Enters marks for the subjects they teach and reads remarks. Does not mark attendance.",
            ["students.view", "classes.view", "attendance.view", "assessments.view", "assessments.add", "remarks.view", "timetable.view"]),

        T(
            "Exams officer",
            "Approves marks, sets grading and academic years and terms.",
            ["students.view", "assessments.view", "assessments.approve", "grading.manage", "academics.manage"]),

        T(
            "Bursar",
            "Fee categories and templates, bills, payments and receipts, and expenses.",
            ["students.view", "fees.view", "fees.manage", "expenses.view", "expenses.manage"]),

        T(
            "HR and payroll officer",
            "Staff records and payroll preparation. Cannot approve a payroll run, so a second person does.",
            ["staff.view", "staff.manage", "payroll.view", "payroll.manage"]),

        T(
            "Storekeeper",
            "Inventory: catalogue, restocking and issuing.",
            ["inventory.view", "inventory.manage", "inventory.disperse"]),

        T(
            "Records clerk",
            "Student and guardian records, enrollment and class lists.",
            ["students.view", "students.manage", "enrollments.view", "enrollments.manage", "classes.view", "parents.view", "parents.manage"])
    ];

    /// <summary>
    /// Keys are whatever LitePermissions.Normalize returns, so any de-duplication or ordering of
    /// the head teacher's Views plus extra keys is decided there.
    /// </summary>
    static RoleTemplate T(string name, string description, params string[] keys) =>
        new(name, description, IsOwner: false, LitePermissions.Normalize(keys));

    /// <summary>
    /// Matches names ignoring case, so "head teacher" finds "Head teacher"; returns null when
    /// nothing matches, and the first template when names collide.
    /// </summary>
    public static RoleTemplate? Find(string name) =>
        All.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
}
