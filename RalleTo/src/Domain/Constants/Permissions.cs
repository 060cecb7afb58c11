namespace RalleTo.Domain.Constants;

/// <summary>
/// Named permission keys. Keep the value of each constant short and stable — it's
/// persisted in the DB and shipped to the client.
/// </summary>
public static class Permissions
{
    /// <summary>
    /// Each module pairs a read key with one or more write keys; a write key does not include the
    /// read key.
    /// </summary>
    public const string StudentsView = "students.view";
    public const string StudentsManage = "students.manage";

    public const string StaffView = "staff.view";
    public const string StaffManage = "staff.manage";

    public const string ClassesView = "classes.view";
    public const string ClassesManage = "classes.manage";

    /// <summary>
    /// Subjects, academics, school and subscription have only a manage key, with no matching view
    /// key.
    /// </summary>
    public const string SubjectsManage = "subjects.manage";
    public const string AcademicsManage = "academics.manage";
    public const string SchoolManage = "school.manage";
    public const string SubscriptionManage = "subscription.manage";

    public const string EnrollmentsView = "enrollments.view";
    public const string EnrollmentsManage = "enrollments.manage";

    // Fee management.
    //
    // payments.manage is a granular split out of fees.manage so an operator can grant cashier-only
    // access — they can record payments and view fees without being able to edit fee structures.
    //
    // fees.view is the read counterpart to fees.manage so cashiers can still see fee balances
    // without being able to edit the structure itself.
    public const string FeesView = "fees.view";
    /// <summary>
    /// Holding fees.manage does not by itself cover recording payments; that is the separate
    /// payments.manage key.
    /// </summary>
    public const string FeesManage = "fees.manage";
    public const string PaymentsManage = "payments.manage";

    // ===== Academic records assessments & remarks =====

    public const string AssessmentsView = "assessments.view";
    public const string AssessmentsAdd = "assessments.add";
    public const string AssessmentsApprove = "assessments.approve";

    public const string RemarksView = "remarks.view";
    public const string RemarksAdd = "remarks.add";
    public const string RemarksApprove = "remarks.approve";

    /// <summary>
    /// Grade-range configuration.
    /// </summary>
    public const string GradingManage = "grading.manage";

    public const string UsersManage = "users.manage";

    public const string ParentsView = "parents.view";
    public const string ParentsManage = "parents.manage";

    // Daily attendance. View powers the Attendance menu item; Mark lets a teacher record attendance;
    // Manage covers any class.
    public const string AttendanceView = "attendance.view";
    /// <summary>
    /// Mark and Manage are separate keys, so a teacher can record attendance without the any-class
    /// reach of Manage.
    /// </summary>
    public const string AttendanceMark = "attendance.mark";
    public const string AttendanceManage = "attendance.manage";

    // Announcements.
    public const string AnnouncementsView = "announcements.view";
    public const string AnnouncementsManage = "announcements.manage";

    // Admissions.
    public const string AdmissionsView = "admissions.view";
    public const string AdmissionsManage = "admissions.manage";

    // Certificates. View covers the template list; the remaining three split the high-stakes actions:
    //   Create  — add a new certificate template
    //   Edit    — change any detail on an existing certificate template
    //   Approve — the sign-off gate that activates a certificate
    public const string CertificatesView = "certificates.view";
    public const string CertificatesCreate = "certificates.create";
    public const string CertificatesEdit = "certificates.edit";
    /// <summary>
    /// Approve is separate from Edit, so someone who can change a template cannot activate a
    /// certificate with that key alone.
    /// </summary>
    public const string CertificatesApprove = "certificates.approve";

    // Exam candidates — view the candidate roster; Manage is the CRUD + paid-toggle gate.
    public const string ExamCandidatesView = "examcandidates.view";
    public const string ExamCandidatesManage = "examcandidates.manage";

    // Gate (visitor log). View reads the visitor log; Manage appends visitor entries.
    public const string GateView = "gate.view";
    /// <summary>
    /// Gate view and manage are separate keys, so reading the visitor log does not grant adding
    /// entries.
    /// </summary>
    public const string GateManage = "gate.manage";

    // Human-resources module.
    public const string HumanResourcesView = "hr.view";
    public const string HumanResourcesAdd = "hr.add";
    public const string HumanResourcesEdit = "hr.edit";
    public const string HumanResourcesDelete = "hr.delete";

    // Payroll. View reads the register/report; Manage generates periods and edits adjustments;
    // Disburse signs off the payments.
    public const string PayrollView = "payroll.view";
    public const string PayrollManage = "payroll.manage";
    /// <summary>
    /// Disburse is split from Manage, so generating a payroll period and signing off its payments
    /// can go to different people.
    /// </summary>
    public const string PayrollDisburse = "payroll.disburse";

    // Cash expenses — day-to-day spending records. View reads the ledger; Manage adds, edits,
    // and removes entries.
    public const string ExpensesView = "expenses.view";
    public const string ExpensesManage = "expenses.manage";

    // Inventory — stock the school holds on its premises. View reads stock levels and the log;
    // Manage owns items and the log; Disperse records an item issue or return.
    public const string InventoryView = "inventory.view";
    public const string InventoryManage = "inventory.manage";
    /// <summary>
    /// Disperse only covers issuing or returning stock; creating items and editing the log need
    /// inventory.manage.
    /// </summary>
    public const string InventoryDisperse = "inventory.disperse";

    /// <summary>Timetable viewing.</summary>
    public const string TimetableView = "timetable.view";

    /// <summary>
    /// Timetable management.
    /// </summary>
    public const string TimetableManage = "timetable.manage";

    /// <summary>
    /// Practice questions have a view key only.
    /// </summary>
    public const string PracticeQuestionsView = "practicequestions.view";

    // Assessment-authoring permissions.
    public const string AssessView = "assess.view";
    public const string AssessAuthor = "assess.author";
    public const string AssessGrade = "assess.grade";
    public const string AssessManage = "assess.manage";

    // Flat list of every permission key.
    public static readonly string[] All =
    [
        StudentsView, StudentsManage,
        StaffView, StaffManage,
        ClassesView, ClassesManage,
        SubjectsManage,
        AcademicsManage,
        SchoolManage,
        SubscriptionManage,
        EnrollmentsView, EnrollmentsManage,
        FeesView, FeesManage, PaymentsManage,
        AssessmentsView, AssessmentsAdd, AssessmentsApprove,
        RemarksView, RemarksAdd, RemarksApprove,
        GradingManage,
        UsersManage,
        ParentsView, ParentsManage,
        AttendanceView, AttendanceMark, AttendanceManage,
        AnnouncementsView, AnnouncementsManage,
        AdmissionsView, AdmissionsManage,
        CertificatesView, CertificatesCreate, CertificatesEdit, CertificatesApprove,
        ExamCandidatesView, ExamCandidatesManage,
        GateView, GateManage,
        PayrollView, PayrollManage, PayrollDisburse,
        ExpensesView, ExpensesManage,
        InventoryView, InventoryManage, InventoryDisperse,
        TimetableView, TimetableManage, PracticeQuestionsView,
        AssessView, AssessAuthor, AssessGrade, AssessManage
    ];
}
