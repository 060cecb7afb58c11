/*
 * Builds the school's navigation pages on a shared table-page model. For checks the signed-in
 * user's permissions and yields one NavItem per allowed page. Each page factory calls Module with
 * its columns, search and filter settings, and a callback that returns the row, toolbar and bulk
 * actions. Actions open forms through Show or Page, fetch records through Detail, remove them
 * through Delete and save generated files through OneFile and BulkFile; when a request fails,
 * these put the API's problems into the module's Error and stop. The fee pages link to each other
 * by building a new module, presetting its search to a bill number and navigating to it.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows.Media;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>The school's own pages: students, classes, enrolments, fees, bills, payments and grading.</summary>
public static class SchoolModules
{
    /// <summary>
    /// The same two values serve as both stored value and label through Plain, so the text a form
    /// holds is exactly what the list shows.
    /// </summary>
    private static readonly string[] Genders = ["Male", "Female"];
    /// <summary>
    /// Payment methods are kept in this joined-word form as option ids; the pages pass them through
    /// Spaced only for display, so "MobileMoney" reads as "Mobile Money" while the option id stays
    /// "MobileMoney".
    /// </summary>
    private static readonly string[] Methods = ["Cash", "MobileMoney", "BankTransfer", "Cheque", "Card", "Other"];

    /// <summary>
    /// Items are yielded lazily and in this fixed order, one per permission the user holds. Each
    /// lambda calls its page factory anew when invoked, so every opening gets a new
    /// ModuleViewModel.
    /// </summary>
    public static IEnumerable<NavItem> For(MainViewModel main)
    {
        // Read access alone opens the page; each page checks the matching manage permission again
        // before adding any action that changes data.
        if (main.Me.Can("students.view"))
            yield return new NavItem("Students", () => Students(main));
        if (main.Me.Can("classes.view"))
            yield return new NavItem("Classes", () => Classes(main));
        if (main.Me.Can("subjects.manage"))
            yield return new NavItem("Subjects", () => Subjects(main));
        if (main.Me.Can("staff.view"))
            yield return new NavItem("Staff", () => Staff(main));
        if (main.Me.Can("academics.manage"))
            yield return new NavItem("Academic years", () => Years(main));
        if (main.Me.Can("enrollments.view"))
            yield return new NavItem("Enrollments", () => Enrollments(main));
        if (main.Me.Can("grading.manage"))
            yield return new NavItem("Grading", () => Grading(main));
        // One permission gates all six fee pages together, including the audit and checks views;
        // inside them, every action that changes fee data also needs fees.manage.
        if (main.Me.Can("fees.view"))
        {
            yield return new NavItem("Fee categories", () => FeeCategories(main));
            yield return new NavItem("Fee templates", () => FeeTemplates(main));
            yield return new NavItem("Bills", () => Bills(main));
            yield return new NavItem("Payments", () => Payments(main));
            yield return new NavItem("Billing audit", () => BillingAudit(main));
            yield return new NavItem("Fee checks", () => FeeChecks(main));
        }
    }

    /// <summary>
    /// Turns plain strings into options whose id and label are the same text, e.g. "Male" becomes
    /// Option("Male", "Male"); an empty sequence gives an empty array.
    /// </summary>
    internal static Option[] Plain(IEnumerable<string> names) =>
        names.Select(n => new Option(n, n)).ToArray();

    /// <summary>
    /// Shared flow for forms shown through ShowForm: clear the old error, build the form, and only
    /// when ShowForm returns true reload the list and show the done message. In the builds here,
    /// every null result comes after Error has been set, directly or through Detail, so this method
    /// just stops and adds nothing.
    /// </summary>
    internal static async Task Show(ModuleViewModel m, Func<Task<FormViewModel?>> build, string done)
    {
        m.Error = "";
        // The build step runs after Error is cleared, so any message it sets stays visible.
        var form = await build();
        if (form is null) return;
        // A false result from ShowForm skips both the reload and the message, so the list is
        // reloaded only when ShowForm reports true.
        if (!m.ShowForm(form)) return;
        await m.ReloadAsync();
        m.Say(done);
    }

    /// <summary>
    /// Like Show, but the form is handed to ShowFormPage together with the done text, so any reload
    /// and message after saving are left to ShowFormPage. The larger forms use it: students, staff
    /// and custom grading systems.
    /// </summary>
    internal static async Task Page(ModuleViewModel m, Func<Task<FormViewModel?>> build, string done)
    {
        m.Error = "";
        var form = await build();
        if (form is null) return;
        m.ShowFormPage(form, done);
    }

    /// <summary>
    /// Fetches one school-scoped record for an edit form. On failure the problems go to m.Error and
    /// null comes back, and every build step here turns that straight into a null form.
    /// </summary>
    internal static async Task<JsonElement?> Detail(ModuleViewModel m, string path)
    {
        var r = await m.Api.GetAsync(m.School(path));
        if (!r.Ok) { m.Error = r.Problems; return null; }
        return r.Data;
    }

    /// <summary>
    /// The confirmation comes first, so a declined dialog sends no request. Only a successful
    /// delete reloads the list and shows the done message; a failed one leaves the list as it was,
    /// with the problems in Error.
    /// </summary>
    internal static async Task Delete(ModuleViewModel m, string path, string question, string detail, string action, string done)
    {
        if (!m.Confirm(question, detail, action)) return;
        var r = await m.Api.DeleteAsync(m.School(path));
        if (!r.Ok) { m.Error = r.Problems; return; }
        await m.ReloadAsync();
        m.Say(done);
    }

    /// <summary>
    /// Parses API date text with the invariant culture and keeps only the calendar day. Text
    /// without an offset is taken as UTC, and text with one is converted to UTC before the time is
    /// dropped, so 01:00 at +03:00 lands on the previous day. Text that does not parse, including
    /// empty text, gives null.
    /// </summary>
    internal static DateTime? Date(string text) =>
        DateTime.TryParse(text, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d)
            ? d.Date : null;

    /// <summary>
    /// Thin factory that forwards everything to ModuleViewModel, so page definitions can use named
    /// arguments and leave out what they do not need. By default items are read from the "items"
    /// property and noun is "rows".
    /// </summary>
    internal static ModuleViewModel Module(
        MainViewModel main, string title, string lead, string path,
        IReadOnlyList<Col> cols, string empty,
        Func<ModuleViewModel, IEnumerable<ModuleAction>> actions,
        string itemsProperty = "items", string[]? searchBy = null,
        string? filterBy = null, string? filterAll = null,
        Func<JsonElement, IEnumerable<JsonElement>>? expand = null,
        Func<ModuleViewModel, IEnumerable<ModuleBulkAction>>? bulk = null,
        string noun = "rows") =>
        new(main, title, lead, path, cols, empty, actions,
            itemsProperty, searchBy, filterBy, filterAll, expand, bulk, noun);

    /// <summary>Asks a bulk endpoint to make one file for the ticked rows, then saves and opens it.</summary>
    internal static async Task BulkFile(ModuleViewModel m, string path,
        IReadOnlyList<Row> rows, string name, string filter)
    {
        // Clearing first keeps an error from an earlier action from sitting beside this one's
        // result.
        m.Error = "";
        // The endpoint builds one file for all ticked rows; only the row ids are sent, in the
        // order of the rows list.
        var r = await m.Api.PostAsync(m.School(path), new { ids = rows.Select(x => x.Id).ToList() });
        if (!r.Ok) { m.Error = r.Problems; return; }
        // The response's downloadUrl is passed to FileSaver together with the suggested file name
        // and the file-type filter.
        var (file, problem) = await FileSaver.SaveAndOpenAsync(
            m.Api, J.Str(r.Data, "downloadUrl"), name, filter);
        // A null file with an empty problem ends quietly, with no error and no "Saved." message;
        // only a non-empty problem is put into Error.
        if (file is null) { if (problem.Length > 0) m.Error = problem; return; }
        m.Say("Saved.");
    }

    /// <summary>Makes one file (a profile, a receipt, a list of bills), fetches it and opens it.</summary>
    internal static async Task OneFile(ModuleViewModel m, string path, string name,
        string filter = "PDF document (*.pdf)|*.pdf")
    {
        // Differs from BulkFile only in how the file is made: a GET on one record's path instead
        // of a POST with ids. The default filter assumes a PDF.
        m.Error = "";
        var made = await m.Api.GetAsync(m.School(path));
        // A failed request stops here, before FileSaver is called.
        if (!made.Ok) { m.Error = made.Problems; return; }
        var (file, problem) = await FileSaver.SaveAndOpenAsync(
            m.Api, J.Str(made.Data, "downloadUrl"), name, filter);
        if (file is null) { if (problem.Length > 0) m.Error = problem; return; }
        m.Say("Saved.");
    }

    // ---------------------------------------------------------------- students

    static ModuleViewModel Students(MainViewModel main) => Module(main,
        "Students",
        "Everyone enrolled at the school. Choose a student to change their details.",
        "/students",
        [
            new("Admission no.", e => J.Str(e, "admissionNumber"), 1),
            new("Student name", e => $"{J.Str(e, "firstName")} {J.Str(e, "lastName")}".Trim(), 2)
                { Person = PersonKind.Student },
            new("Gender", e => J.Str(e, "gender"), 1),
            new("Class", e => J.Str(e, "className"), 1),
            new("Status", e => J.Str(e, "status"), 1),
        ],
        "No students yet. Add the first one.",
        m =>
        {
            // Actions depend on permissions: adding needs students.manage, viewing a profile is
            // open to anyone who can see the page, and the edit and download actions below need
            // students.manage as well.
            var actions = new List<ModuleAction>();
            // The parent action does nothing itself; it only groups the bulk and single add
            // choices as its sub actions.
            if (main.Me.Can("students.manage")) actions.Add(new ModuleAction("Add Students", row: false, run: _ => Task.CompletedTask,
                main: true,
                sub: [
                    new("Bulk Add", row: false, run: _ => { main.Navigate(new BulkImportViewModel(m, "/students", "student", "students")); return Task.CompletedTask; }),
                    new("Single Add", row: false, run: _ => Page(m,
                        build: async () =>
                        {
                            // A new student must be placed in a class, so with no classes the form
                            // is never opened; returning null after setting Error makes Page stop
                            // without showing anything.
                            var classes = await m.OptionsAsync("/classes/select", "className");
                            if (classes.Count == 0)
                            {
                                m.Error = "Add a class first (under Classes), then add the student.";
                                return null;
                            }
                            // Sent as a form body together with the form's files, so the photo
                            // goes in the same request as the details.
                            return new FormViewModel("Add a student",
                                "The student is placed in the class you choose for the current academic year.", "Add student",
                                StudentFields(default, classes, isNew: true),
                                form => m.Api.PostFormAsync(m.School("/students"), form.FormBody(), form.Files()));
                        },
                        done: "Student added.")),
                ]));
            // Open to every viewer of the page, because it is added before the manage check below.
            actions.Add(new("View profile", row: true,
                run: row => { main.Navigate(new StudentProfileViewModel(m, row.Id, row.ToString())); return Task.CompletedTask; },
                main: true));
            // Users without students.manage stop here with only the profile action.
            if (!main.Me.Can("students.manage")) return actions;
            actions.Add(new("Edit student", row: true,
                run: row => Page(m,
                    build: async () =>
                    {
                        // The edit form is filled from the full profile record rather than from
                        // the table row.
                        var student = await Detail(m, $"/students/{row.Id}/profile");
                        if (student is null) return null;
                        // The current photo is loaded from the profile's imageUrl so the photo
                        // field can show it.
                        var photo = await PhotoLoader.LoadAsync(m.Api, J.Str(student.Value, "imageUrl"));
                        // An empty class list is passed because StudentFields leaves out the class
                        // field when isNew is false; the lead text sends class changes to
                        // Enrollments.
                        return new FormViewModel($"Edit student: {row}",
                            "The class is changed under Enrollments.", "Save",
                            StudentFields(student.Value, [], isNew: false, photo),
                            form => m.Api.PutFormAsync(m.School($"/students/{row.Id}"), form.FormBody(), form.Files()));
                    },
                    done: "Student saved.")));
            actions.Add(new("Download profile", row: true,
                run: row => OneFile(m, $"/students/{row.Id}/data", $"{row} profile.pdf")));
            actions.Add(new("Download billing", row: true,
                run: row => OneFile(m, $"/students/{row.Id}/bills", $"{row} billing.pdf")));
            // Offered only for rows whose approvedCertCount is above zero, so a student with no
            // approved certificates gets no such action.
            actions.Add(new("Download certificates", row: true,
                run: row => StudentProfileViewModel.DownloadCertificates(m, row.Id, row.ToString()),
                predicate: row => J.Int(row.Json, "approvedCertCount") > 0));
            return actions;
        },
        searchBy: ["Student name", "Admission no."], filterBy: "Class", filterAll: "All classes",
        bulk: m => main.Me.Can("students.manage") ? [
            new("Download PDF", rows => BulkFile(m, "/students/data/bulk", rows, "Students.pdf", "PDF document (*.pdf)|*.pdf")),
            new("Download Excel", rows => BulkFile(m, "/students/excel/bulk", rows, "Students.xlsx", "Excel workbook (*.xlsx)|*.xlsx")),
            ] : [],
        noun: "students");

    /// <summary>
    /// Builds the student form in four sections, filled from s when editing; when adding, s is the
    /// default element and photo is null. The class choice is added only for a new student.
    /// </summary>
    internal static List<FormField> StudentFields(JsonElement s, List<Option> classes,
        bool isNew, ImageSource? photo = null)
    {
        // Local shorthand: each text field reads its starting value from the same JSON element by
        // property name.
        string G(string n) => J.Str(s, n);
        var fields = new List<FormField>
        {
            new PhotoField("Photo", "Photo", photo) { Section = "Student", Wide = true },
            new TextField("FirstName", "First name", G("firstName")) { Required = true, Section = "Student" },
            new TextField("LastName", "Last name", G("lastName")) { Required = true, Section = "Student" },
            new TextField("OtherNames", "Other names", G("otherNames")) { Section = "Student" },
            new DateField("DateOfBirth", "Date of birth", Date(G("dateOfBirth"))) { Required = true, Section = "Student" },
            new ChoiceField("Gender", "Gender", Plain(Genders), G("gender")) { Required = true, Section = "Student" },
        };
        // Added at this point so the class choice stays in the Student section, after gender and
        // before the parent fields.
        if (isNew) fields.Add(new ChoiceField("CurrentClassId", "Class", classes)
            { Required = true, Section = "Student" });
        fields.AddRange(new FormField[]
        {
            new TextField("MotherName", "Mother's name", G("motherName")) { Section = "Parents and guardians" },
            new TextField("MotherNumber", "Mother's phone", G("motherNumber")) { Section = "Parents and guardians" },
            new TextField("FatherName", "Father's name", G("fatherName")) { Section = "Parents and guardians" },
            new TextField("FatherNumber", "Father's phone", G("fatherNumber")) { Section = "Parents and guardians" },
            new TextField("WhatsAppNumber", "Guardian WhatsApp number", G("whatsAppNumber"))
                { Hint = "Exactly 10 digits, if given.", Section = "Parents and guardians" },
            new TextField("EmergencyName", "Name", G("emergencyName")) { Required = true, Section = "Emergency contact" },
            new TextField("EmergencyNumber", "Phone", G("emergencyNumber")) { Required = true, Section = "Emergency contact" },
            new TextField("EmergencyRelationship", "Relationship to the student", G("emergencyRelationship"))
                { Required = true, Section = "Emergency contact" },
            new TextField("EmergencyAddress", "Address", G("emergencyAddress")) { Section = "Emergency contact" },
            new TextField("Address", "Home address", G("address"))
                { Required = true, Section = "Home and other details", Wide = true },
            new TextField("Religion", "Religion", G("religion")) { Section = "Home and other details" },
            new TextField("BloodGroup", "Blood group", G("bloodGroup")) { Section = "Home and other details" },
            new TextField("PreviousSchool", "Previous school", G("previousSchool")) { Section = "Home and other details" },
            new TextField("Notes", "Notes", G("notes")) { Multiline = true, Section = "Home and other details", Wide = true },
        });
        return fields;
    }

    // ----------------------------------------------------------------- classes

    static ModuleViewModel Classes(MainViewModel main) => Module(main,
        "Classes",
        "The classes of the school and the subjects each one takes.",
        "/classes",
        [
            new("Class", e => J.Str(e, "className"), 2),
            new("Code", e => J.Str(e, "classCode"), 1),
            new("Subjects", e => J.Int(e, "subjectCount").ToString(), 1),
            new("Active", e => J.YesNo(e, "isActive"), 1),
        ],
        "No classes yet. Add the first one.",
        m =>
        {
            // Every action on this page needs classes.manage; without it the page has no actions
            // at all.
            var actions = new List<ModuleAction>();
            if (!main.Me.Can("classes.manage")) return actions;
            actions.Add(new ModuleAction("Add a class", row: false,
                run: _ => Show(m, build: async () =>
                {
                    // The lead text says a class needs at least one subject, so with no subjects
                    // the form is not opened and the user is told to add subjects first.
                    var subjects = await m.OptionsAsync("/subjects/select", "subjectName");
                    if (subjects.Count == 0)
                    {
                        m.Error = "Add the subjects first (under Subjects), then add the class.";
                        return null;
                    }
                    // The subject choice is marked required, in line with the one-subject rule in
                    // the lead text.
                    return new FormViewModel("Add a class",
                        "Tick the subjects this class takes. A class needs at least one. You can change them later.", "Add class",
                        [
                            new TextField("ClassName", "Class name", null) { Required = true },
                            new TextField("ClassCode", "Short code (optional)", null),
                            new MultiField("SubjectIds", "Subjects", subjects) { Required = true },
                        ],
                        form => m.Api.PostAsync(m.School("/classes"), form.JsonBody()));
                },
                done: "Class added."),
                main: true));
            actions.Add(new ModuleAction("Change class", row: true,
                run: row => Show(m, build: async () =>
                {
                    // The class is read again from the API because the subjects it takes are not
                    // in the table row.
                    var current = await Detail(m, $"/classes/{row.Id}");
                    if (current is null) return null;
                    // Options are loaded only after the detail fetch succeeded, so a failed fetch
                    // does not also send this request.
                    var subjects = await m.OptionsAsync("/subjects/select", "subjectName");
                    // Collects the ids of the subjects the class already takes so they start
                    // ticked; a missing or non-array subjects property leaves nothing ticked.
                    var taken = current.Value.TryGetProperty("subjects", out var list) && list.ValueKind == JsonValueKind.Array
                        ? list.EnumerateArray().Select(x => J.Str(x, "id")).ToList()
                        : new List<string>();
                    // Saving sends whatever subjects remain ticked; the lead text tells the user
                    // what happens to the ones removed.
                    return new FormViewModel($"Change class: {row}",
                        "Subjects you untick are removed from this class for the current year.", "Save",
                        [
                            new TextField("ClassName", "Class name", J.Str(current.Value, "className")) { Required = true },
                            new TextField("ClassCode", "Short code (optional)", J.Str(current.Value, "classCode")),
                            new MultiField("SubjectIds", "Subjects", subjects, taken) { Required = true },
                        ],
                        form => m.Api.PutAsync(m.School($"/classes/{row.Id}"), form.JsonBody()));
                },
                done: "Class saved.")));
            return actions;
        });

    // ---------------------------------------------------------------- subjects

    static ModuleViewModel Subjects(MainViewModel main) => Module(main,
        "Subjects",
        "The subjects the school teaches.",
        "/subjects",
        [
            new("Subject", e => J.Str(e, "subjectName"), 2),
            new("Code", e => J.Str(e, "subjectCode"), 1),
            new("Core subject", e => J.YesNo(e, "isCore"), 1),
            new("Active", e => J.YesNo(e, "isActive"), 1),
        ],
        "No subjects yet. Add the first one.",
        m =>
        [
            new("Add a subject", row: false,
                run: _ => Show(m,
                    build: () => Task.FromResult<FormViewModel?>(new FormViewModel("Add a subject", "", "Add subject",
                        [
                            new TextField("SubjectName", "Subject name", null) { Required = true },
                            new TextField("SubjectCode", "Short code (optional)", null),
                            new CheckField("IsCore", "This is a core subject", false),
                        ],
                        form => m.Api.PostAsync(m.School("/subjects"), form.JsonBody()))),
                    done: "Subject added."),
                main: true),
            new ModuleAction("Change subject", row: true,
                run: row => Show(m,
                    build: () => Task.FromResult<FormViewModel?>(new FormViewModel($"Change subject: {row}",
                        "Untick Active to stop using a subject without losing its history.", "Save",
                        [
                            new TextField("SubjectName", "Subject name", row.Str("subjectName")) { Required = true },
                            new TextField("SubjectCode", "Short code (optional)", row.Str("subjectCode")),
                            new CheckField("IsCore", "This is a core subject", J.Bool(row.Json, "isCore")),
                            new CheckField("IsActive", "Active", J.Bool(row.Json, "isActive")),
                        ],
                        form => m.Api.PutAsync(m.School($"/subjects/{row.Id}"), form.JsonBody()))),
                    done: "Subject saved.")),
        ]);

    // ------------------------------------------------------------------- staff

    static ModuleViewModel Staff(MainViewModel main) => Module(main,
        "Staff",
        "Teachers and other staff of the school.",
        "/staff",
        [
            new("Employee no.", e => J.Str(e, "employeeNumber"), 1),
            new("Staff name", e => $"{J.Str(e, "firstName")} {J.Str(e, "lastName")}".Trim(), 2) { Person = PersonKind.Staff },
            new("Gender", e => J.Str(e, "gender"), 1),
            new("Teacher", e => J.YesNo(e, "isTeacher"), 1),
            new("Status", e => J.Str(e, "status"), 1),
        ],
        "No staff yet. Add the first one.",
        m =>
        {
            // Same shape as the students page: adding needs staff.manage, viewing a profile is
            // open to all viewers, and edit, download and remove need staff.manage.
            var actions = new List<ModuleAction>();
            // A no-op parent grouping bulk and single add; the single add form needs no lookups,
            // so it is built at once and wrapped in a finished task.
            if (main.Me.Can("staff.manage")) actions.Add(new ModuleAction("Add Staff", row: false, run: _ => Task.CompletedTask,
                main: true,
                sub: [
                    new("Bulk Add", row: false, run: _ => { main.Navigate(new BulkImportViewModel(m, "/staff", "staff member", "staff")); return Task.CompletedTask; }),
                    new("Single Add", row: false, run: _ => Page(m,
                        build: () => Task.FromResult<FormViewModel?>(new FormViewModel("Add a staff member", "", "Add staff member",
                            StaffFields(default, photo: null),
                            form => m.Api.PostFormAsync(m.School("/staff"), form.FormBody(), form.Files()))),
                        done: "Staff member added.")),
                ]));
            // Added before the manage check so every viewer can open profiles.
            actions.Add(new("View profile", row: true,
                run: row => { main.Navigate(new StaffProfileViewModel(m, row.Id, row.ToString())); return Task.CompletedTask; },
                main: true));
            // Without staff.manage the list ends with the profile action.
            if (!main.Me.Can("staff.manage")) return actions;
            actions.Add(new("Edit staff member", row: true,
                run: row => Page(m,
                    build: async () =>
                    {
                        // The edit form is filled from the full staff record fetched by id; a
                        // failed fetch returns null and Page shows nothing.
                        var person = await Detail(m, $"/staff/{row.Id}");
                        if (person is null) return null;
                        // The current photo is loaded from imageUrl so it appears in the photo
                        // field.
                        var photo = await PhotoLoader.LoadAsync(m.Api, J.Str(person.Value, "imageUrl"));
                        return new FormViewModel($"Edit staff member: {row}", "", "Save",
                            StaffFields(person.Value, photo),
                            form => m.Api.PutFormAsync(m.School($"/staff/{row.Id}"), form.FormBody(), form.Files()));
                    },
                    done: "Staff member saved.")));
            // The file is made from the staff member's data path and saved with their display text
            // in the name.
            actions.Add(new("Download profile", row: true, run: row => OneFile(m, $"/staff/{row.Id}/data", $"{row} profile.pdf")));
            // Removal goes through Delete, which asks first and reloads only on success.
            actions.Add(new("Remove", row: true,
                run: row => Delete(m, $"/staff/{row.Id}", $"Remove {row}?",
                    "They leave the staff list. Their past records are kept.",
                    "Remove", "Staff member removed.")));
            return actions;
        },
        searchBy: ["Staff name", "Employee no."],
        bulk: m => main.Me.Can("staff.manage") ? [
            new("Download PDF", rows => BulkFile(m, "/staff/data/bulk", rows, "Staff.pdf", "PDF document (*.pdf)|*.pdf")),
            new("Download Excel", rows => BulkFile(m, "/staff/excel/bulk", rows, "Staff.xlsx", "Excel workbook (*.xlsx)|*.xlsx")),
            new("Remove", async rows =>
            {
                // The count is formatted with N0, so 1200 ticked rows read as "1,200" where the
                // culture groups with commas; declining sends nothing.
                if (!m.Confirm($"Remove {rows.Count:N0} staff?",
                    "They leave the staff list. Their past records are kept.", "Remove")) return;
                // The bulk delete carries the ids in the body of a DELETE request rather than in
                // the path.
                var r = await m.Api.DeleteAsync(m.School("/staff/bulk"), new { ids = rows.Select(x => x.Id).ToList() });
                if (!r.Ok) { m.Error = r.Problems; return; }
                // The list is reloaded before "Staff removed." is shown, and only when the delete
                // succeeded.
                await m.ReloadAsync();
                m.Say("Staff removed.");
            }, true),
            ] : [],
        noun: "staff");

    /// <summary>
    /// Staff form fields in four sections; for a new staff member s is the default element and
    /// photo is null. Nothing here depends on adding or editing, so both use the same list.
    /// </summary>
    internal static List<FormField> StaffFields(JsonElement s, ImageSource? photo = null)
    {
        // Same shorthand as in StudentFields: the starting text comes from s by property name.
        string G(string n) => J.Str(s, n);

        return
        [
            new PhotoField("Photo", "Photo", photo) { Section = "Staff member", Wide = true },
            new TextField("FirstName", "First name", G("firstName")) { Required = true, Section = "Staff member" },
            new TextField("LastName", "Last name", G("lastName")) { Required = true, Section = "Staff member" },
            new ChoiceField("Gender", "Gender", Plain(Genders), G("gender")) { Required = true, Section = "Staff member" },
            new CheckField("IsTeacher", "This person is a teacher", J.Bool(s, "isTeacher")) { Section = "Staff member" },
            new TextField("Email", "Email", G("email")) { Required = true, Section = "Contact" },
            new TextField("PhoneNumber", "Phone number", G("phoneNumber")) { Required = true, Section = "Contact" },
            new TextField("WhatsAppNumber", "WhatsApp number", G("whatsAppNumber")) { Section = "Contact" },
            new TextField("Address", "Home address", G("address")) { Required = true, Section = "Contact", Wide = true },
            new TextField("EmergencyName", "Name", G("emergencyName")) { Required = true, Section = "Emergency contact" },
            new TextField("EmergencyNumber", "Phone", G("emergencyNumber")) { Required = true, Section = "Emergency contact" },
            new TextField("HighestQualification", "Highest qualification", G("highestQualification")) { Section = "Work" },
            new TextField("Notes", "Notes", G("notes")) { Multiline = true, Section = "Work", Wide = true },
        ];
    }

    // --------------------------------------------------------- academic years

    static ModuleViewModel Years(MainViewModel main) => Module(main,
        "Academic years",
        "The school years and their terms. Starting a new year closes the current one.",
        "/academic-years",
        [
            new("Year", e => J.Str(e, "name"), 2),
            new("Starts", e => J.Str(e, "startYear"), 1),
            new("Ends", e => J.Str(e, "endYear"), 1),
            new("Current", e => J.YesNo(e, "isCurrent"), 1),
        ],
        "No academic year yet. Start the first one.",
        m => [
            new ModuleAction("Start a new academic year", row: false,
                run: _ => Show(m,
                    build: () => Task.FromResult<FormViewModel?>(new FormViewModel("Start a new academic year",
                        "This becomes the current year. The year before it is closed, never deleted. Name your terms below.", "Start year",
                        [
                            new NumberField("StartYear", "Year it starts", DateTime.Today.Year) { Required = true },
                            new TextField("Term1", "First term", "Term 1") { Required = true },
                            new TextField("Term2", "Second term", "Term 2"),
                            new TextField("Term3", "Third term", "Term 3"),
                            new CheckField("Copy", "Copy last year's fee templates into the new year", true),
                        ],
                        form =>
                        {
                            // Reads the three term names in order, drops the ones that are blank
                            // after trimming, and numbers the rest by their position among what is
                            // left. With "Autumn", blank and "Spring" the terms go out as Autumn
                            // with order 1 and Spring with order 2, so the order has no gap.
                            var terms = new[] { "Term1", "Term2", "Term3" }
                                .Select(k => form.Field<TextField>(k).Text.Trim())
                                .Where(n => n.Length > 0)
                                .Select((n, i) => new { name = n, order = i + 1 })
                                .ToList();
                            // The StartYear value is unboxed as a decimal, so JsonValue must hold
                            // a boxed decimal; the int cast then drops any fraction, and the !
                            // assumes the required field has a value.
                            return m.Api.PostAsync(m.School("/terms/change-structure"), new
                            {
                                startYear = (int)(decimal)form.Field<NumberField>("StartYear").JsonValue!,
                                terms,
                                copyLastYear = form.Field<CheckField>("Copy").Checked,
                            });
                        })),
                    done: "New academic year started."),
                main: true),
            ]);

    // ----------------------------------------------------------- enrolments

    static ModuleViewModel Enrollments(MainViewModel main) => Module(main,
        "Enrollments",
        "Which class each student is in, year by year.",
        "/enrollments",
        [
            new("Student", e => J.Str(e, "studentName"), 3) { Person = PersonKind.Student, IdProperty = "studentId", SubHeader = "Admission no." },
            new("Admission no.", e => J.Str(e, "admissionNumber"), 1),
            new("Class", e => J.Str(e, "className"), 1),
            new("Year", e => J.Str(e, "academicYearName"), 1),
            new("Status", e => J.Str(e, "status"), 1),
            new("Enrolled on", e => J.Date(e, "enrollmentDate"), 1),
        ],
        "No enrollments yet. Adding a student enrols them in their class.",
        m =>
        {
            // Every enrollment action needs enrollments.manage; other users only see the list.
            var actions = new List<ModuleAction>();
            if (!main.Me.Can("enrollments.manage")) return actions;
            // The move is keyed by the student id held in the row, not by the enrollment row id;
            // the ! relies on the required class choice having a selection.
            actions.Add(new("Move to another class", row: true,
                run: row => Show(m, build: async () =>
                {
                    var classes = await m.OptionsAsync("/classes/select", "className");
                    return new FormViewModel($"Move {row}",
                        "Unpaid bills of the old class are cancelled and bills for the new class are made.", "Move student",
                        [new ChoiceField("NewClassRoomId", "New class", classes) { Required = true }],
                        form => m.Api.PostAsync(m.School("/enrollments/change-class"),
                            new { studentId = row.Str("studentId"), newClassRoomId = form.Field<ChoiceField>("NewClassRoomId").Selected!.Id }));
                },
                done: "Student moved.")));
            // A single promotion sends this enrollment's id as a one-item list to the same
            // endpoint the bulk promote uses, with the chosen class and year.
            actions.Add(new("Promote to next year", row: true,
                run: row => Show(m, build: async () =>
                {
                    var classes = await m.OptionsAsync("/classes/select", "className");
                    var years = await m.OptionsAsync("/academic-years/select", "name");
                    return new FormViewModel($"Promote {row}",
                        "Choose the class and the academic year the student moves into.", "Promote",
                        [
                            new ChoiceField("Class", "Next class", classes) { Required = true },
                            new ChoiceField("Year", "Academic year", years) { Required = true },
                        ],
                        form => m.Api.PostAsync(m.School("/enrollments/promote"), new
                        {
                            enrollmentIds = new[] { row.Id },
                            targetClassRoomId = form.Field<ChoiceField>("Class").Selected!.Id,
                            targetAcademicYearId = form.Field<ChoiceField>("Year").Selected!.Id,
                        }));
                },
                done: "Student promoted.")));
            // Asks first, then sends the single enrollment id in the same list shape the bulk
            // version uses; the list reloads only on success.
            actions.Add(new("Graduate", row: true,
                run: async row =>
                {
                    if (!m.Confirm($"Graduate {row}?", "They leave the active roster. Their records are kept.", "Graduate")) return;
                    var r = await m.Api.PostAsync(m.School("/enrollments/graduate"), new { enrollmentIds = new[] { row.Id } });
                    if (!r.Ok) { m.Error = r.Problems; return; }
                    await m.ReloadAsync();
                    m.Say("Student graduated.");
                }));
            // Same flow as graduating, sent to the withdraw endpoint.
            actions.Add(new("Withdraw", row: true,
                run: async row =>
                {
                    if (!m.Confirm($"Withdraw {row}?", "They leave the school. Their records are kept.", "Withdraw")) return;
                    var r = await m.Api.PostAsync(m.School("/enrollments/withdraw"), new { enrollmentIds = new[] { row.Id } });
                    if (!r.Ok) { m.Error = r.Problems; return; }
                    await m.ReloadAsync();
                    m.Say("Student withdrawn.");
                }));
            return actions;
        },
        filterBy: "Class", filterAll: "All classes",
        bulk: m => main.Me.Can("enrollments.manage")
            ?
            [
                new("Promote selected", rows => BulkPromote(m, rows)),
                new("Graduate selected", rows => BulkEnrollmentChange(m, rows,
                    endpoint: "graduate", verb: "Graduate", done: "graduated",
                    consequence: "They leave the active roster. Their records are kept.")),
                new("Withdraw selected", rows => BulkEnrollmentChange(m, rows,
                    endpoint: "withdraw", verb: "Withdraw", done: "withdrawn",
                    consequence: "They leave the school. Their records are kept."), true),
            ]
            : []);

    /// <summary>Moves a whole class group on at once. The API promotes every id into the ONE class and
    /// academic year it is given, so the ticked students must still be in the same class.</summary>
    static Task BulkPromote(ModuleViewModel m, IReadOnlyList<Row> rows)
    {
        // Cleared first so an earlier error does not stay on screen.
        m.Error = "";
        // Collects the distinct class ids of the ticked rows, ignoring case. Two rows from one
        // class and one from another give two ids, which stops the promotion before any form is
        // built.
        var sources = rows.Select(r => r.Str("classRoomId"))
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        if (sources.Count > 1)
        {
            m.Error = "The ticked students are in different classes. Tick the students of one class at a time to promote them together.";
            return Task.CompletedTask;
        }
        // The count is captured for the title and the done message; both say "student" for 1 and
        // "students" otherwise, so 3 rows give "Promote 3 students".
        var count = rows.Count;
        return Show(m, build: async () =>
        {
            // The source class is dropped from the choices, comparing ids without regard to case,
            // so the students cannot be promoted into the class they are already in.
            var allClasses = await m.OptionsAsync("/classes/select", "className");
            var classes = allClasses.Where(c => !c.Id.Equals(sources[0], StringComparison.OrdinalIgnoreCase)).ToList();
            // Years are not filtered here; the lead text says only the current academic year can
            // be chosen.
            var years = await m.OptionsAsync("/academic-years/select", "name");
            // If the source was the only class, nothing is left to choose, so no form is shown and
            // Error explains why.
            if (classes.Count == 0)
            {
                m.Error = "There is no other class to promote into. Add the next class first.";
                return null;
            }
            // The lead text names the source class from the first ticked row, which holds for all
            // of them because they were checked to share one class.
            return new FormViewModel(
                $"Promote {count:N0} student{(count == 1 ? "" : "s")}",
                "From " + rows[0].Str("className") + ". Choose the class and the academic year they move into. Only the current academic year can be chosen.",
                "Promote",
                [
                    new ChoiceField("Class", "Next class", classes) { Required = true },
                    new ChoiceField("Year", "Academic year", years) { Required = true },
                ],
                form => m.Api.PostAsync(m.School("/enrollments/promote"), new
                {
                    enrollmentIds = rows.Select(r => r.Id).ToList(),
                    targetClassRoomId = form.Field<ChoiceField>("Class").Selected!.Id,
                    targetAcademicYearId = form.Field<ChoiceField>("Year").Selected!.Id,
                }));
        }, done: $"{count:N0} student{(count == 1 ? "" : "s")} promoted.");
    }

    /// <summary>Graduates or withdraws several students. Both backend endpoints take the ticked ids.</summary>
    static async Task BulkEnrollmentChange(ModuleViewModel m, IReadOnlyList<Row> rows,
        string endpoint, string verb, string done, string consequence)
    {
        // Shared by graduate and withdraw. endpoint is the last path segment, verb heads the
        // question and the confirm action, and done ends the message, so 2 rows with "graduated"
        // give "2 students graduated.".
        m.Error = "";
        var count = rows.Count;
        if (!m.Confirm($"{verb} {count:N0} student{(count == 1 ? "" : "s")}?", consequence, verb)) return;
        // One request carries every ticked enrollment id; a failure leaves the list unreloaded,
        // with the problems shown.
        var r = await m.Api.PostAsync(m.School("/enrollments/" + endpoint), new { enrollmentIds = rows.Select(x => x.Id).ToList() });
        if (!r.Ok) { m.Error = r.Problems; return; }
        await m.ReloadAsync();
        m.Say($"{count:N0} student{(count == 1 ? "" : "s")} {done}.");
    }

    // ----------------------------------------------------------------- grading

    static ModuleViewModel Grading(MainViewModel main) => Module(main,
        "Grading",
        "How marks turn into grades, and how class work and exam marks are weighted. Copy a ready-made grading system, then make it the default.",
        "/grading-systems",
        [
            new("Grading system", e => J.Str(e, "name"), 2),
            new("Default", e => J.YesNo(e, "isDefault"), 1),
            new("Grades", e => e.TryGetProperty("scales", out var arr) && arr.ValueKind == JsonValueKind.Array
                ? string.Join(", ", arr.EnumerateArray().OrderBy(x => J.Int(x, "order"))
                    .Select(x => $"{J.Str(x, "grade")} {J.Dec(x, "minScore"):0.##} to {J.Dec(x, "maxScore"):0.##}"))
                : "", 4),
        ],
        "No grading system yet. Add one from a template.",
        m => [
            new ModuleAction("Add grading system", row: false, run: _ => Task.CompletedTask,
                main: true,
                sub: [
                    new("From a ready-made template", row: false,
                        run: _ => Show(m,
                            build: async () =>
                            {
                                // The template list is read from a path that is not passed through
                                // m.School, unlike the school's own records.
                                var r = await m.Api.GetAsync("/lite/grading-templates");
                                if (!r.Ok) { m.Error = r.Problems; return null; }
                                // Each template becomes an option made of its id and name.
                                var picks = J.Items(r.Data, "items")
                                    .Select(t => new Option(J.Str(t, "id"), J.Str(t, "name"))).ToList();
                                // An empty template list is reported instead of opening a form
                                // with nothing to choose.
                                if (picks.Count == 0)
                                {
                                    m.Error = "There are no ready-made grading systems.";
                                    return null;
                                }
                                // The first template is preselected; the chosen id is appended to
                                // the path, and the POST carries no body.
                                return new FormViewModel("Add a grading system",
                                    "The grades and score ranges are copied into your school. Make it the default after.", "Add",
                                    [new ChoiceField("Template", "Ready-made system", picks, picks[0].Id) { Required = true }],
                                    form => m.Api.PostAsync(m.School("/grading-systems/from-template/"
                                        + form.Field<ChoiceField>("Template").Selected!.Id)));
                            },
                            done: "Grading system added.")),
                    new("Create my own", row: false,
                        run: _ => Page(m,
                            build: () => Task.FromResult<FormViewModel?>(GradingForm(m, null)),
                            done: "Grading system added.")),
                ]),
            new("Change grading system", row: true,
                predicate: row => !J.Bool(row.Json, "isSystem"),
                run: row => Page(m,
                    build: async () =>
                    {
                        // The existing system is fetched; a null from Detail gives a null form, so
                        // Page does nothing.
                        var one = await Detail(m, $"/grading-systems/{row.Id}");
                        return one is null ? null : GradingForm(m, one.Value);
                    },
                    done: "Grading system saved.")),
            new("Make default", row: true,
                run: async row =>
                {
                    // Setting the default is a POST with no body on the row's default path;
                    // success reloads the list so the Default column is read again.
                    var r = await m.Api.PostAsync(m.School($"/grading-systems/{row.Id}/default"));
                    if (!r.Ok) { m.Error = r.Problems; return; }
                    await m.ReloadAsync();
                    m.Say($"{row} is now the default.");
                }),
            new("Delete", row: true,
                run: row => Delete(m, $"/grading-systems/{row.Id}", $"Delete {row}?",
                    "This only works if nothing uses it.", "Delete", "Grading system deleted.")),
            new("Marks split", row: false,
                run: async _ =>
                {
                    // The current split is read first; if that read fails, the form still opens
                    // with 30 and 70 instead of stopping.
                    m.Error = "";
                    var split = await m.Api.GetAsync(m.School("/assessment-weight"));
                    var cw = split.Ok ? J.Dec(split.Data, "classScore") : 30;
                    var ew = split.Ok ? J.Dec(split.Data, "examScore") : 70;
                    // Saved with PUT from the form's JSON body. The lead says the two numbers
                    // together make the total score, and the fallback 30 and 70 add up to the 100
                    // that GradingForm's lead gives as the total.
                    var form = new FormViewModel("Marks split",
                        "What the class work and the exam are each marked out of. Together they make the total score.", "Save",
                        [
                            new NumberField("ClassScore", "Class work out of", cw) { Required = true },
                            new NumberField("ExamScore", "Exam out of", ew) { Required = true },
                        ],
                        f => m.Api.PutAsync(m.School("/assessment-weight"), f.JsonBody()));
                    // Unlike Show, no reload follows, because the split is not a column of this
                    // table; the message appears only when ShowForm returns true.
                    if (m.ShowForm(form)) m.Say("Marks split saved.");
                }),
        ]);

    /// <summary>
    /// Builds the form for both new and existing grading systems, with a null existing meaning a
    /// new one. The grade rows come from the existing system's scales, or from a six-grade table
    /// when there are none, and the submit step chooses POST or PUT by the same null test.
    /// </summary>
    static FormViewModel GradingForm(ModuleViewModel m, JsonElement? existing)
    {
        // GetValueOrDefault gives a default JsonElement when existing is null, so the J lookups
        // below all take one element in both cases.
        var current = existing.GetValueOrDefault();
        List<ScaleRow> scales;
        // The six-grade table, A from 80 to 100 down to F from 0 to 39 with no gap between whole
        // marks, is used for a new system and for an existing one without a scales array. Existing
        // grades are sorted by their order field, and scores are written with up to two decimals,
        // so 79.5 stays "79.5" and 80.00 becomes "80".
        if (existing is null || !current.TryGetProperty("scales", out var arr) || arr.ValueKind != JsonValueKind.Array)
            scales = new() { new("A", "80", "100", "Excellent"), new("B", "70", "79", "Very good"),
                new("C", "60", "69", "Good"), new("D", "50", "59", "Credit"), new("E", "40", "49", "Pass"),
                new("F", "0", "39", "Fail") };
        else
            scales = arr.EnumerateArray().OrderBy(x => J.Int(x, "order")).Select(x => new ScaleRow(
                J.Str(x, "grade"), J.Dec(x, "minScore").ToString("0.##"), J.Dec(x, "maxScore").ToString("0.##"),
                J.Str(x, "remark"))).ToList();

        // Name and description start from the existing system; the grade rows go into one
        // ScaleField spanning the form.
        var fields = new List<FormField>
        {
            new TextField("Name", "Name of the grading system", J.Str(current, "name"))
                { Required = true, Section = "Grading system", Hint = "For example: Primary school grades." },
            new TextField("Description", "Description (optional)", J.Str(current, "description"))
                { Section = "Grading system" },
            new ScaleField("Scales", "Grades", scales) { Required = true, Section = "Grades", Wide = true },
        };
        // The id is read only for an edit; a new system has none and goes to the POST path.
        var id = existing is null ? "" : J.Str(current, "id");
        return new FormViewModel(existing is null ? "Add a grading system" : "Change grading system: " + J.Str(current, "name"),
            "List each grade with the lowest and highest score it covers. Marks are out of 100 in total.",
            existing is null ? "Add grading system" : "Save", fields,
            form =>
            {
                // type is always set to "Custom". isDefault keeps the existing system's flag on
                // edit and is false for a new one, so saving this form does not change which
                // system is the default.
                var body = form.JsonBody();
                body["type"] = "Custom";
                body["isDefault"] = existing is not null && J.Bool(current, "isDefault");
                return existing is null
                    ? m.Api.PostAsync(m.School("/grading-systems"), body)
                    : m.Api.PutAsync(m.School("/grading-systems/" + id), body);
            });
    }

    // ------------------------------------------------------------- fees

    static ModuleViewModel FeeCategories(MainViewModel main) => Module(main,
        "Fee categories",
        "The kinds of fee the school charges, such as tuition or feeding.",
        "/fee-categories",
        [
            new("Category", e => J.Str(e, "name"), 2),
            new("Description", e => J.Str(e, "description"), 3),
        ],
        "No fee categories yet. Add the first one.",
        m =>
        {
            // Every action here needs fees.manage; users with only fees.view see the list.
            var actions = new List<ModuleAction>();
            if (!main.Me.Can("fees.manage")) return actions;
            actions.Add(new ModuleAction("Add a category", row: false,
                run: _ => Show(m,
                    build: () => Task.FromResult<FormViewModel?>(new FormViewModel("Add a fee category", "", "Add category",
                        [
                            new TextField("Name", "Category name", null) { Required = true },
                            new TextField("Description", "Description (optional)", null),
                        ],
                        form => m.Api.PostAsync(m.School("/fee-categories"), form.JsonBody()))),
                    done: "Category added."),
                main: true));
            // The change form is filled straight from the row's name and description, without a
            // fetch.
            actions.Add(new ModuleAction("Change category", row: true,
                run: row => Show(m,
                    build: () => Task.FromResult<FormViewModel?>(new FormViewModel($"Change category: {row}", "", "Save",
                        [
                            new TextField("Name", "Category name", row.Str("name")) { Required = true },
                            new TextField("Description", "Description (optional)", row.Str("description")),
                        ],
                        form => m.Api.PutAsync(m.School($"/fee-categories/{row.Id}"), form.JsonBody()))),
                    done: "Category saved.")));
            // Uses the shared confirm-then-delete flow; the detail text tells the user that a
            // category used by a template cannot be removed.
            actions.Add(new("Delete category", row: true,
                run: row => Delete(m, $"/fee-categories/{row.Id}", $"Delete the category {row}?",
                    "This only works if no fee template uses it.", "Delete", "Category deleted.")));
            return actions;
        });

    static ModuleViewModel FeeTemplates(MainViewModel main) => Module(main,
        "Fee templates",
        "How much each class pays for a fee in a term. Saving a template bills every student in those classes.",
        "/fee-templates",
        [
            new("Fee", e => J.Str(e, "feeCategoryName"), 2),
            new("Amount", e => J.Money(e, "amount"), 1),
            new("Classes", e => e.TryGetProperty("classes", out var arr) && arr.ValueKind == JsonValueKind.Array
                ? string.Join(", ", arr.EnumerateArray().Select(x => J.Str(x, "className")))
                : "", 3),
            new("Bills made", e => J.Int(e, "billCount").ToString(), 1),
            new("Active", e => J.YesNo(e, "isActive"), 1),
        ],
        "No fee templates yet. Add a fee category first, then a template.",
        m =>
        {
            // Every template action needs fees.manage.
            var actions = new List<ModuleAction>();
            if (!main.Me.Can("fees.manage")) return actions;
            // Add and change share TemplateForm; a null row means a new template.
            actions.Add(new ModuleAction("Add a template", row: false,
                run: _ => Show(m, build: () => TemplateForm(m, null), done: "Template added."), main: true));
            actions.Add(new ModuleAction("Change template", row: true,
                run: row => Show(m, build: () => TemplateForm(m, row), done: "Template saved.")));
            // The confirmation detail tells the user that a template which has made bills cannot
            // be deleted.
            actions.Add(new("Delete template", row: true,
                run: row => Delete(m, $"/fee-templates/{row.Id}", "Delete this fee template?",
                    "This only works if it has made no bills.", "Delete", "Template deleted.")));
            return actions;
        });

    /// <summary>
    /// Loads every choice, picks the year whose terms are offered, marks the classes the template
    /// already covers, and builds a form whose submit does PUT for an existing row and POST for a
    /// new one.
    /// </summary>
    static async Task<FormViewModel?> TemplateForm(ModuleViewModel m, Row? row)
    {
        // Categories and classes come back as ready options, but years are fetched raw because
        // their isCurrent flag is needed.
        var categories = await m.OptionsAsync("/fee-categories/select", "name");
        var classes = await m.OptionsAsync("/classes/select", "className");
        var years = await m.Api.GetAsync(m.School("/academic-years/select"));
        // Only a failed years request stops at once; the check below catches empty lists.
        if (!years.Ok) { m.Error = years.Problems; return null; }
        var yearList = J.Items(years.Data, "items").ToList();
        var yearOptions = yearList.Select(y => new Option(J.Str(y, "id"), J.Str(y, "name"))).ToList();
        // Any of the three lists being empty stops the form with one message naming all three
        // needs.
        if (categories.Count == 0 || classes.Count == 0 || yearOptions.Count == 0)
        {
            m.Error = "A fee template needs a fee category, a class and an academic year. Add those first.";
            return null;
        }

        // For an edit the year is the template's own. For a new one, FirstOrDefault gives a
        // default element whose ValueKind is Undefined when no year is current, so the pattern
        // fails and the first listed year is used.
        var yearId = row is not null ? row.Str("academicYearId")
            : yearList.FirstOrDefault(y => J.Bool(y, "isCurrent")) is { ValueKind: JsonValueKind.Object } current
                ? J.Str(current, "id") : yearOptions[0].Id;
        // Terms are fetched once, for that one year only, when the form is built.
        var terms = await m.OptionsAsync($"/terms/select?academicYearId={yearId}", "name");

        // The classes the template already bills start ticked, read from classes[].classRoomId; a
        // new template starts with none ticked.
        var taken = row is not null && row.Json.TryGetProperty("classes", out var tc) && tc.ValueKind == JsonValueKind.Array
            ? tc.EnumerateArray().Select(x => J.Str(x, "classRoomId")).ToList()
            : new List<string>();

        // On edit the category and term choices preselect the row's values; on add they start with
        // no selection and the amount starts empty.
        var fields = new List<FormField>
        {
            new ChoiceField("FeeCategoryId", "Fee", categories, row?.Str("feeCategoryId")) { Required = true },
            new ChoiceField("AcademicYearId", "Academic year", yearOptions, yearId)
                { Required = true, Hint = "Terms shown are those of the current year." },
            new ChoiceField("TermId", "Term", terms, row?.Str("termId")) { Required = true },
            new NumberField("Amount", "Amount per student", row is not null ? J.Dec(row.Json, "amount") : null)
                { Required = true },
            new MultiField("ClassRoomIds", "Classes that pay this fee", classes, taken),
        };
        // IsActive is added only when editing, so a new template's form has no such field.
        if (row is not null) fields.Add(new CheckField("IsActive", "Active", J.Bool(row.Json, "isActive")));

        return new FormViewModel(row is null ? "Add a fee template" : "Change fee template", "",
            row is null ? "Add template" : "Save", fields,
            form => row is not null
                ? m.Api.PutAsync(m.School($"/fee-templates/{row.Id}"), form.JsonBody())
                : m.Api.PostAsync(m.School("/fee-templates"), form.JsonBody()));
    }

    /// <summary>
    /// Puts a space wherever a lowercase letter is followed by an uppercase one, so "BankTransfer"
    /// becomes "Bank Transfer"; a run of capitals such as "ABC" is left alone, and text without the
    /// pattern comes back unchanged.
    /// </summary>
    internal static string Spaced(string text) => Regex.Replace(text, "(?<=[a-z])(?=[A-Z])", " ");

    /// <summary>
    /// Shows an API timestamp in the machine's local time zone, in the current culture's short date
    /// and time format; text that does not parse is returned as it is, so an empty value stays
    /// empty.
    /// </summary>
    internal static string When(JsonElement e, string name)
    {
        var text = J.Str(e, name);
        return DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d.ToLocalTime().ToString("g") : text;
    }

    /// <summary>Finds a bill by its number by looking through the bills. There is no lookup endpoint, so
    /// this reads pages until the number turns up. Returns the bill, a summary to show for it, and an
    /// error message (empty when the bill was found).</summary>
    internal static async Task<(JsonElement? Bill, string Summary, string Problems)> FindBillAsync(
        ModuleViewModel m, string number)
    {
        // Reads at most 100 pages of 200 bills, so no more than 20,000 bills are searched before
        // the not-found message is returned.
        for (var page = 1; page <= 100; page++)
        {
            // Each page is a separate GET; a failed one returns its problems at once and ends the
            // search.
            var r = await m.Api.GetAsync(m.School($"/bills?page={page}&pageSize=200"));
            if (!r.Ok) return (null, "", r.Problems);
            foreach (var b in J.Items(r.Data, "items"))
            {
                // Bill numbers are compared ignoring case, so "abc1" matches "ABC1".
                if (!string.Equals(J.Str(b, "billNumber"), number, StringComparison.OrdinalIgnoreCase)) continue;
                var status = J.Str(b, "status");
                // A cancelled match ends the search with an error rather than looking further.
                if (status == "Cancelled")
                    return (null, "", "That bill is cancelled, so a payment cannot be recorded on it.");
                // The summary has three lines: student and admission number, then fee, class and
                // term, then amount due and the status spaced for reading.
                var summary = $"{J.Str(b, "studentName")} ({J.Str(b, "admissionNumber")})\n"
                            + $"{J.Str(b, "feeCategoryName")}, {J.Str(b, "className")}, {J.Str(b, "termName")}\n"
                            + $"Amount due {J.Money(b, "amountDue")}     Status {Spaced(status)}";
                // Cloned so the element stays usable after this page's response is released, since
                // a JsonElement depends on its parent document.
                return (b.Clone(), summary, "");
            }
            // Paging stops once the response is not an object or its hasNextPage is missing or
            // anything but true, so a response without that flag gets only its first page read.
            if (r.Data.ValueKind != JsonValueKind.Object
                || !r.Data.TryGetProperty("hasNextPage", out var more)
                || more.ValueKind != JsonValueKind.True) break;
        }
        // Reached when the pages ran out, or the 100-page cap was reached, without a match.
        return (null, "", "No bill has that number. Check it and try again.");
    }

    /// <summary>The add-a-payment form: look the bill up by its number and the amount due appears, so
    /// nothing has to be typed sideways.</summary>
    internal static async Task<FormViewModel?> PaymentForm(ModuleViewModel m, string? billNumber)
    {
        // The lookup calls FindBillAsync with the typed number and receives its bill, summary and
        // problems.
        var lookup = new LookupField("BillNumber", "Bill number", number => FindBillAsync(m, number), billNumber)
            { Required = true, Hint = "Type the bill number and press Find." };

        // This and the other four fields start hidden and are made visible only through the
        // lookup's FoundChanged event below.
        var amount = new NumberField("AmountPaid", "Amount paid", null) { Required = true, Visible = false };
        var date = new DateField("PaymentDate", "Payment date", DateTime.Today)
            { Required = true, MaxDate = DateTime.Today, Visible = false };
        // Cash is preselected from the Methods list.
        var method = new ChoiceField("Method", "Method", Plain(Methods), "Cash") { Required = true, Visible = false };
        var reference = new TextField("ReferenceNo", "Reference no. (optional)") { Visible = false };
        var note = new TextField("Note", "Note (optional)") { Visible = false };

        var rest = new FormField[] { amount, date, method, reference, note };
        // Each FoundChanged sets all five fields to the same visibility, so they show and hide as
        // one group.
        lookup.FoundChanged += found => { foreach (var f in rest) f.Visible = found; };

        // When opened from a bill row the number is already known, so the lookup runs before the
        // form is returned and the fields already match its result.
        if (!string.IsNullOrWhiteSpace(billNumber)) await lookup.FindAsync();

        return new FormViewModel("Add a payment",
            "Find the bill by its number, then record what was paid against it.", "Record payment",
            [lookup, amount, date, method, reference, note],
            form =>
            {
                // The lookup's own entry is taken out of the body because the payment is tied to
                // the found bill's id, not to its number.
                var body = form.JsonBody();
                body.Remove("billNumber");
                // The ! relies on a bill having been found before submit; its id is sent as
                // studentBillId.
                body["studentBillId"] = J.Id(lookup.Item!.Value, "id");
                return m.Api.PostAsync(m.School("/payments"), body);
            });
    }

    static ModuleViewModel Bills(MainViewModel main) => Module(main,
        "Bills",
        "What each student owes. Search by name, admission number or bill number.",
        "/bills",
        [
            new("Bill no.", e => J.Str(e, "billNumber"), 1),
            new("Student", e => J.Str(e, "studentName"), 2) { Person = PersonKind.Student, IdProperty = "studentId", SubHeader = "Admission no." },
            new("Admission no.", e => J.Str(e, "admissionNumber"), 1),
            new("Class", e => J.Str(e, "className"), 1),
            new("Fee", e => J.Str(e, "feeCategoryName"), 1),
            new("Term", e => J.Str(e, "termName"), 1),
            new("Billed", e => J.Money(e, "originalAmount"), 1),
            new("Paid", e => J.Money(e, "amountPaid"), 1),
            new("Due", e => J.Money(e, "amountDue"), 1),
            new("Status", e => Spaced(J.Str(e, "status")), 1),
        ],
        "No bills yet. Bills appear when a fee template is saved.",
        m =>
        {
            // Recording a payment needs fees.manage and is offered only on rows whose status is
            // not Cancelled, the same status FindBillAsync refuses.
            var actions = new List<ModuleAction>();
            if (main.Me.Can("fees.manage"))
                actions.Add(new ModuleAction("Record a payment", row: true,
                    predicate: row => row.Str("status") != "Cancelled",
                    main: true,
                    run: row => Show(m,
                        build: () => PaymentForm(m, row.Str("billNumber")),
                        done: "Payment recorded.")));
            // Open to every viewer: it shows the Payments page limited to this bill's number.
            actions.Add(new ModuleAction("See payments", row: true,
                run: row =>
                {
                    // A new Payments module is built each time, so the preset search is applied to
                    // a new page.
                    var payments = Payments(main);
                    // If no search field is labelled "Bill no.", SearchBy becomes null.
                    payments.SearchBy = payments.SearchFields.FirstOrDefault(f => f.Label == "Bill no.");
                    payments.Search = row.Str("billNumber");
                    main.Navigate(payments);
                    return Task.CompletedTask;
                }));
            // Same pattern for the billing audit, searched by this bill's number.
            actions.Add(new ModuleAction("Fee history", row: true,
                run: row =>
                {
                    var audit = BillingAudit(main);
                    audit.SearchBy = audit.SearchFields.FirstOrDefault(f => f.Label == "Bill no.");
                    audit.Search = row.Str("billNumber");
                    main.Navigate(audit);
                    return Task.CompletedTask;
                }));
            // The amount change, cancel and generate actions below need fees.manage; other users
            // stop after the three actions above.
            if (!main.Me.Can("fees.manage")) return actions;
            // The new amount starts at the original billed amount, not the amount due, and is sent
            // with PATCH together with the required reason.
            actions.Add(new ModuleAction("Change the amount", row: true,
                run: row => Show(m,
                    build: () => Task.FromResult<FormViewModel?>(new FormViewModel(
                        $"Change the amount: {row}", "The change and your reason are written to the fee history.", "Save",
                        [
                            new NumberField("NewAmount", "New amount", J.Dec(row.Json, "originalAmount")) { Required = true },
                            new TextField("Reason", "Reason") { Required = true },
                        ],
                        form => m.Api.PatchAsync(m.School($"/bills/{row.Id}/amount"), form.JsonBody()))),
                    done: "Amount changed.")));
            // Cancelling is a POST that carries only the required reason.
            actions.Add(new ModuleAction("Cancel the bill", row: true,
                run: row => Show(m,
                    build: () => Task.FromResult<FormViewModel?>(new FormViewModel(
                        $"Cancel the bill: {row}", "A cancelled bill is kept in the history but no longer owed.", "Cancel bill",
                        [new TextField("CancellationReason", "Reason") { Required = true }],
                        form => m.Api.PostAsync(m.School($"/bills/{row.Id}/cancel"), form.JsonBody()))),
                    done: "Bill cancelled.")));
            // Asks the API to make the bills that are missing, then reloads.
            actions.Add(new ModuleAction("Make missing bills", row: false,
                run: async _ =>
                {
                    var r = await m.Api.PostAsync(m.School("/bills/generate"));
                    if (!r.Ok) { m.Error = r.Problems; return; }
                    await m.ReloadAsync();
                    // The count comes from generatedCount when the response is an object and is 0
                    // otherwise; 0 gives the nothing-missing message, and 12 gives "12 bills
                    // made.".
                    var created = r.Data.ValueKind == JsonValueKind.Object ? J.Int(r.Data, "generatedCount") : 0;
                    m.Say(created == 0 ? "Nothing was missing. Every student is already billed."
                        : $"{created:N0} bills made.");
                }));
            return actions;
        },
        searchBy: ["Student", "Admission no.", "Bill no."],
        filterBy: "Status", filterAll: "Any status");

    static ModuleViewModel Payments(MainViewModel main) => Module(main,
        "Payments",
        "Every payment received, newest first. Search by name, admission number, bill number or reference.",
        "/payments",
        [
            new("Date", e => J.Date(e, "paymentDate"), 1),
            new("Bill no.", e => J.Str(e, "billNumber"), 1),
            new("Student", e => J.Str(e, "studentName"), 2) { Person = PersonKind.Student, IdProperty = "studentId", SubHeader = "Admission no." },
            new("Admission no.", e => J.Str(e, "admissionNumber"), 1),
            new("Amount", e => J.Money(e, "amountPaid"), 1),
            new("Method", e => Spaced(J.Str(e, "method")), 1),
            new("Reference", e => J.Str(e, "referenceNo"), 1),
        ],
        "No payments yet.",
        m =>
        {
            // Adding needs fees.manage; viewing details and downloading receipts are open to
            // anyone on the page.
            var actions = new List<ModuleAction>();
            // Opened without a bill number, so the form starts with only the lookup visible.
            if (main.Me.Can("fees.manage"))
                actions.Add(new ModuleAction("Add a payment", row: false,
                    run: _ => Show(m,
                        build: () => PaymentForm(m, null),
                        done: "Payment recorded."), main: true));
            actions.Add(new ModuleAction("View details", row: true,
                run: row =>
                {
                    // The details come from the row's own JSON, without a fetch.
                    var p = row.Json;
                    // The form serves as a read-only sheet: an empty reference or note shows
                    // "None", and the creation time goes through When.
                    var view = new FormViewModel("Payment: " + row.Str("billNumber"), "", "Close",
                        [
                            new InfoField("Student", "Student", J.Str(p, "studentName") + " (" + J.Str(p, "admissionNumber") + ")"),
                            new InfoField("Bill", "Bill number", J.Str(p, "billNumber")),
                            new InfoField("Amount", "Amount paid", J.Money(p, "amountPaid")),
                            new InfoField("Date", "Payment date", J.Date(p, "paymentDate")),
                            new InfoField("Method", "Method", Spaced(J.Str(p, "method"))),
                            new InfoField("Reference", "Reference no.", J.Str(p, "referenceNo") is { Length: > 0 } reference ? reference : "None"),
                            new InfoField("Note", "Note", J.Str(p, "note") is { Length: > 0 } note ? note : "None"),
                            new InfoField("Recorded", "Recorded on", When(p, "createdAt")),
                        ],
                        _ => Task.FromResult(new ApiResult(true, 200, default, null, []))); // only shown to read, nothing is sent
                    // The result of ShowForm is not used, since this sheet changes nothing.
                    m.ShowForm(view);
                    return Task.CompletedTask;
                },
                main: true));
            // The receipt is made with a GET on the payment's receipt path and saved under a name
            // built from the bill number.
            actions.Add(new ModuleAction("Download receipt", row: true,
                run: row => OneFile(m, $"/payments/{row.Id}/receipt", "Receipt " + row.Str("billNumber") + ".pdf",
                    "PDF document (*.pdf)|*.pdf")));
            return actions;
        },
        searchBy: ["Student", "Admission no.", "Bill no.", "Reference"],
        filterBy: "Method", filterAll: "Any method");

    /// <summary>
    /// Read-only list of fee changes: it has no actions, and its items are read from "entries"
    /// instead of "items".
    /// </summary>
    static ModuleViewModel BillingAudit(MainViewModel main) => Module(main,
        "Billing audit",
        "Every change to a bill, newest first, with who made it. Search by name, admission number or bill number.",
        "/lite/fees/audit",
        [
            new("When", e => When(e, "createdAt"), 1),
            new("Student", e => J.Str(e, "student"), 2) { Person = PersonKind.Student, IdProperty = "studentId", SubHeader = "Admission no." },
            new("Admission no.", e => J.Str(e, "admissionNumber"), 1),
            new("Bill no.", e => J.Str(e, "billNumber"), 1),
            new("What happened", e => Spaced(J.Str(e, "action")), 1),
            new("Amount", e => e.TryGetProperty("amount", out var v) && v.ValueKind == JsonValueKind.Number ? J.Money(e, "amount") : "", 1),
            new("Was", e => e.TryGetProperty("oldAmount", out var v) && v.ValueKind == JsonValueKind.Number ? J.Money(e, "oldAmount") : "", 1),
            new("By", e => J.Str(e, "actor"), 1),
            new("Note", e => J.Str(e, "note"), 2),
        ],
        "No fee changes recorded yet.",
        _ => [], itemsProperty: "entries",
        searchBy: ["Student", "Admission no.", "Bill no."],
        filterBy: "What happened", filterAll: "Any change");

    /// <summary>
    /// Lists fee mismatches read from "findings"; any severity other than "problem" is shown as
    /// "Take a look".
    /// </summary>
    static ModuleViewModel FeeChecks(MainViewModel main) => Module(main,
        "Fee checks",
        "Fee records that do not add up. Nothing here means every bill agrees with its payments.",
        "/lite/fees/checks",
        [
            new("Seriousness", e => J.Str(e, "severity") == "problem" ? "Needs fixing" : "Take a look", 1),
            new("Student", e => J.Str(e, "studentName"), 2) { Person = PersonKind.Student, IdProperty = "studentId", SubHeader = "Admission no." },
            new("Admission no.", e => J.Str(e, "admissionNumber"), 1),
            new("Bill no.", e => J.Str(e, "billNumber"), 1),
            new("What is wrong", e => J.Str(e, "message"), 4),
        ],
        "Every bill agrees with its payments. Nothing to fix.",
        m =>
        [
            new ModuleAction("Check again", row: false,
                run: async _ => { await m.ReloadAsync(); m.Say("Checked."); },
                main: true),
            new ModuleAction("Open the bill", row: true,
                predicate: row => row.Str("billNumber").Length > 0,
                run: row =>
                {
                    // Jumps to a new Bills page with its search preset to this row's bill number;
                    // only rows with a non-empty bill number offer this action.
                    var bills = Bills(main);
                    // As on the Bills page, a missing "Bill no." search field leaves SearchBy
                    // null.
                    bills.SearchBy = bills.SearchFields.FirstOrDefault(f => f.Label == "Bill no.");
                    bills.Search = row.Str("billNumber");
                    main.Navigate(bills);
                    return Task.CompletedTask;
                },
                main: true),
        ],
        itemsProperty: "findings", searchBy: ["Student", "Admission no.", "Bill no."],
        filterBy: "Seriousness", filterAll: "All");
}
