/*
 * A fixed catalog of permission keys, grouped under display labels, is built once when the type is
 * initialised. It is exposed as a read-only list of PermissionGroupDto, each holding
 * PermissionItemDto entries with a key and a label. The private Group helper turns (Key, Label)
 * tuples into one group DTO, and it is used only by the Groups initializer. Groups and items keep
 * the order in which they are written, so any list built from this catalog follows that order.
 */
namespace RalleTo.Application.Accounts;

/// <summary>
/// Canonical registry of granular permission keys. The school admin assigns a
/// subset of these to each Member (staff) user. Keys are namespaced
/// "group.action".
/// </summary>
public static class PermissionCatalog
{
    /// <summary>
    /// The params tuple array lets each group list any number of items inline, and Select keeps the
    /// tuple order. For example, Group("Subjects", ("subjects.manage", "Manage subjects")) yields
    /// one group named "Subjects" with a single item. Each call builds a new list for its group.
    /// </summary>
    private static PermissionGroupDto Group(string group, params (string Key, string Label)[] items) =>
        new() { Group = group, Permissions = items.Select(i => new PermissionItemDto { Key = i.Key, Label = i.Label }).ToList() };

    /// <summary>
    /// The static readonly field cannot be reassigned, and callers see it only as an IReadOnlyList.
    /// A key's prefix does not always match its group label: "subscription.manage" sits under
    /// School and "payments.manage" under Fees &amp; Billing. Actions also vary beyond view and
    /// manage, for example add, approve, mark, create, edit, author, grade and disburse. Some
    /// groups carry only a manage key or only a view key. Every key appears once in the list as
    /// written. The validators in this namespace check only that each permission entry is
    /// non-empty, not that it appears here.
    /// </summary>
    public static readonly IReadOnlyList<PermissionGroupDto> Groups = new[]
    {
        Group("Students",
            ("students.view", "View students"),
            ("students.manage", "Add & Edit students")),

        Group("Staff",
            ("staff.view", "View staff"),
            ("staff.manage", "Add & Edit staff")),

        Group("Classes",
            ("classes.view", "View classes"),
            ("classes.manage", "Add & Edit classes")),

        Group("Subjects",
            ("subjects.manage", "Manage subjects")),

        Group("Academics",
            ("academics.manage", "Manage academic years & terms")),

        Group("School",
            ("school.manage", "Manage school settings & SMS balance"),
            ("subscription.manage", "View subscription status & expiry")),

        Group("Enrollments",
            ("enrollments.view", "View enrollments"),
            ("enrollments.manage", "Manage & Promote Students")),

        Group("Fees & Billing",
            ("fees.view", "View fees, bills & payments"),
            ("fees.manage", "Manage fees, bills & payments"),
            ("payments.manage", "Manage payment providers (Consolidated Payment onboarding & switching)")),

        Group("Assessments",
            ("assessments.view", "View assessment rosters"),
            ("assessments.add", "Enter scores & submit assessments"),
            ("assessments.approve", "Approve or return assessments")),

        Group("Remarks",
            ("remarks.view", "View remark rosters"),
            ("remarks.add", "Enter remarks & submit for review"),
            ("remarks.approve", "Approve or return remarks")),

        Group("Grading",
            ("grading.manage", "Manage grading systems")),

        Group("Users",
            ("users.manage", "Manage users & permissions")),

        Group("Parents",
            ("parents.view", "View parents"),
            ("parents.manage", "Add & Edit parents")),

        Group("Attendance",
            ("attendance.view", "View attendance"),
            ("attendance.mark", "Mark daily attendance"),
            ("attendance.manage", "Close term attendance & set school days")),

        Group("Announcements",
            ("announcements.view", "View announcements"),
            ("announcements.manage", "Send announcements")),

        Group("Admissions",
            ("admissions.view", "View admission applications"),
            ("admissions.manage", "Review & accept/reject applications")),

        Group("Certificates",
            ("certificates.view", "View issued certificates"),
            ("certificates.create", "Create & issue certificates"),
            ("certificates.edit", "Edit certificates before approval"),
            ("certificates.approve", "Preview, approve or return certificates")),

        Group("BECE Candidates",
            ("examcandidates.view", "View BECE candidates, subjects & registration slips"),
            ("examcandidates.manage", "Mark candidates, register subjects & confirm registration")),

        Group("Gate",
            ("gate.view", "View authorized pickup lists & visitor/check-in history"),
            ("gate.manage", "Check students & visitors in/out; manage pickup lists")),

        Group("Payroll & HR",
            ("payroll.view", "View payroll runs, payslips & staff payroll setup"),
            ("payroll.manage", "Set up staff payroll, issue loans, run & approve payroll"),
            ("payroll.disburse", "Authorize the actual pay-out on a live-disbursement payroll run")),

        Group("Expenses",
            ("expenses.view", "View expenses & expense categories"),
            ("expenses.manage", "Add, edit & delete expenses & expense categories")),

        Group("Practice Questions",
            ("practicequestions.view", "Browse the published BECE practice-question bank")),

        Group("Renvovex Assess",
            ("assess.view", "Open Renvovex Assess and see papers, sittings & results"),
            ("assess.author", "Write papers & questions and run sittings"),
            ("assess.grade", "Mark written answers & adjust scores"),
            ("assess.manage", "Administer Renvovex Assess for the school")),
    };
}
