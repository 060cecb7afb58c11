/*
 * Exercises the school admin's student and parent endpoints end to end over HTTP through the
 * shared AcademicsApp fixture. Each test creates its own classes and students and puts app.Tag
 * into names, so searches and counts see only that test's records. Responses are read as
 * JsonElement and checked with the Str and Id helpers. Workbooks are built and read with
 * ClosedXML, and PDF sheets are turned into text before they are checked. Parent tests also read
 * mailed passwords and texted codes through Outside, and sign parents in from fresh clients.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using static RennoRex.Tests.Academics.AcademicsApp;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Academics;

/// <summary>The school desk's student and parent records: the forms, lists, sheets, workbooks and links.</summary>
public class StudentRecordsTests(AcademicsApp app) : IClassFixture<AcademicsApp>
{
    /// <summary>
    /// Adds a student through the form with a PNG photo and checks several results of that one
    /// call. The student gets an admission number of S plus four digits and Active status, and the
    /// photo downloads as the same bytes that were sent. The class's single enrolment carries the
    /// full name, Active status and the fixture's academic year.
    /// </summary>
    [Fact]
    public async Task A_student_added_by_form_with_a_photo_gets_an_admission_number_and_is_enrolled_in_the_class()
    {
        var classId = await app.AddClassAsync("Add class");

        var student = await app.AddStudentAsync(classId, "Kojo", photo: Png);

        Assert.Matches("^S[0-9]{4}$", Str(student, "admissionNumber"));
        Assert.Equal("Active", Str(student, "status"));
        Assert.Equal(Png, await app.DownloadAsync(Str(student, "imageUrl")));
        var enrolment = Assert.Single(await app.EnrolmentsAsync(classId));
        // Only the first name is passed here, so the expected "Kojo Mensah" depends on the last
        // name AddStudentAsync supplies by default.
        Assert.Equal(("Kojo Mensah", "Active", app.AcademicYearId),
            (Str(enrolment, "studentName"), Str(enrolment, "status"), enrolment.GetProperty("academicYearId").GetGuid()));
    }

    /// <summary>
    /// Searching last names for the tag plus "owu" matches Owusu and Owusuansah in both classes but
    /// not Boateng, so three students come back from two classes. The class filter returns only the
    /// three students of the first class.
    /// </summary>
    [Fact]
    public async Task Students_are_searched_by_last_name_filtered_by_class_and_viewed()
    {
        var classId = await app.AddClassAsync("Search class");
        var other = await app.AddClassAsync("Search other class");
        // The app.Tag prefix on each last name keeps the search from matching students made by
        // other tests that share the fixture.
        var ama = await app.AddStudentAsync(classId, "Ama", app.Tag + "Owusu");
        await app.AddStudentAsync(classId, "Kofi", app.Tag + "Owusuansah");
        await app.AddStudentAsync(classId, "Yaw", app.Tag + "Boateng");
        await app.AddStudentAsync(other, "Esi", app.Tag + "Owusu");

        var found = await app.GetAsync($"students?searchField=LastName&search={app.Tag}owu");
        var inClass = await app.GetAsync($"students?classId={classId}");
        var profile = await app.GetAsync($"students/{Id(ama)}/profile");

        // Order() sorts the first names, so the check does not depend on the order the search
        // returns them.
        Assert.Equal(["Ama", "Esi", "Kofi"], found.GetProperty("items").EnumerateArray().Select(s => Str(s, "firstName")).Order());
        Assert.Equal(3, inClass.GetProperty("totalCount").GetInt32());
        Assert.All(inClass.GetProperty("items").EnumerateArray(), s => Assert.Equal("Search class", Str(s, "className")));
        // The profile's emergency name is expected to be "Efua" plus the student's last name,
        // which comes from how AddStudentAsync fills in the emergency contact.
        Assert.Equal((Str(ama, "admissionNumber"), "Efua " + app.Tag + "Owusu", classId),
            (Str(profile, "admissionNumber"), Str(profile, "emergencyName"), profile.GetProperty("currentClassId").GetGuid()));
    }

    /// <summary>
    /// Edits every text field through a multipart PUT and replaces the photo, then reads the
    /// profile back to confirm each value and the new image.
    /// </summary>
    [Fact]
    public async Task A_student_is_edited_by_form_with_a_new_photo()
    {
        var student = await app.AddStudentAsync(await app.AddClassAsync("Edit class"), "Abena");
        // One extra zero byte makes these bytes differ from Png, so the download check shows that
        // this uploaded file was the one stored.
        var photo = Png.Concat(new byte[] { 0 }).ToArray();

        var form = Form(new()
        {
            ["firstName"] = "Abena", ["lastName"] = "Asante", ["otherNames"] = "Serwaa", ["dateOfBirth"] = "2013-09-12", ["gender"] = "Female",
            ["religion"] = "Christian", ["address"] = "Kumasi", ["emergencyName"] = "Yaw Asante", ["emergencyNumber"] = "0201112223",
            ["emergencyRelationship"] = "Father", ["whatsAppNumber"] = "020 111 2223", ["notes"] = "Asthma",
        }, photo);
        await ReadAsync(await app.Admin.PutAsync(app.School($"students/{Id(student)}"), form));

        var profile = await app.GetAsync($"students/{Id(student)}/profile");
        // The [..10] slice keeps only the yyyy-MM-dd part, so a time suffix on the returned date
        // of birth does not fail the check.
        Assert.Equal(("Asante", "Serwaa", "Christian", "Yaw Asante", "0201112223", "Asthma", "2013-09-12"),
            (Str(profile, "lastName"), Str(profile, "otherNames"), Str(profile, "religion"), Str(profile, "emergencyName"),
             Str(profile, "whatsAppNumber"), Str(profile, "notes"), Str(profile, "dateOfBirth")[..10]));
        Assert.Equal(photo, await app.DownloadAsync(Str(profile, "imageUrl")));
    }

    /// <summary>
    /// Suspending a student keeps them on the class list with Suspended status. A second suspend is
    /// refused with an "already suspended" message.
    /// </summary>
    [Fact]
    public async Task A_suspended_student_stays_on_the_roll_and_cannot_be_suspended_twice()
    {
        var classId = await app.AddClassAsync("Suspend class");
        var student = await app.AddStudentAsync(classId, "Kwesi");
        await app.AddStudentAsync(classId, "Adjoa");

        var suspended = await app.PostAsync($"students/{Id(student)}/suspend");
        // The repeat goes through app.Admin and RefusedAsync, so the refusal text can be read and
        // checked.
        var again = await AcademicsApp.RefusedAsync(await app.Admin.PostAsync(app.School($"students/{Id(student)}/suspend"), null));

        Assert.Equal("Suspended", Str(suspended, "status"));
        Assert.Contains("already suspended", again);
        var listed = (await app.GetAsync($"students?classId={classId}")).GetProperty("items").EnumerateArray().ToList();
        // The class list is expected in first-name order, Adjoa before Kwesi, with the suspended
        // student still present.
        Assert.Equal(["Adjoa Active", "Kwesi Suspended"], listed.Select(s => $"{Str(s, "firstName")} {Str(s, "status")}"));
    }

    /// <summary>
    /// Withdrawing an enrolment moves the student off the class list and into the archive. The
    /// archive keeps the Withdrawn status, the last class name and an archivedAt time.
    /// </summary>
    [Fact]
    public async Task A_withdrawn_student_leaves_the_list_for_the_archive()
    {
        var classId = await app.AddClassAsync("Archive class");
        var leaver = await app.AddStudentAsync(classId, "Fiifi", app.Tag + "Leaver");
        await app.AddStudentAsync(classId, "Stayer", app.Tag + "Stayer");

        // Withdrawal takes enrolment ids, not student ids, so the leaver's enrolment in this class
        // is looked up first.
        await app.PostAsync("enrollments/withdraw", new { enrollmentIds = new[] { await app.EnrolmentOfAsync(classId, leaver) } });

        // The archive search by the tag must return exactly one student, because Stayer was never
        // withdrawn.
        var archived = Assert.Single((await app.GetAsync($"students/archived?searchField=LastName&search={app.Tag}")).GetProperty("items").EnumerateArray());
        Assert.Equal((Id(leaver), "Withdrawn", "Archive class"), (Id(archived), Str(archived, "status"), Str(archived, "className")));
        Assert.NotEqual(JsonValueKind.Null, archived.GetProperty("archivedAt").ValueKind);
        Assert.Equal(["Stayer"], (await app.GetAsync($"students?classId={classId}")).GetProperty("items").EnumerateArray().Select(s => Str(s, "firstName")));
    }

    /// <summary>
    /// Prints a data-sheet PDF for one student and a bulk PDF for two. It checks the extracted text
    /// for the right admission numbers and emergency names in each.
    /// </summary>
    [Fact]
    public async Task Student_data_sheets_are_printed_for_one_student_and_for_several_with_their_photos()
    {
        var classId = await app.AddClassAsync("Data sheet class");
        var ama = await app.AddStudentAsync(classId, "Ama", "Darko", photo: Png);
        var kofi = await app.AddStudentAsync(classId, "Kofi", "Annan", photo: Png);

        // Both endpoints answer with a file reference, which DownloadAsync turns into PDF bytes
        // before the text is extracted.
        var one = await PdfTextAsync(await app.DownloadAsync(await app.GetAsync($"students/{Id(ama)}/data")));
        var both = await PdfTextAsync(await app.DownloadAsync(await app.PostAsync("students/data/bulk", new { ids = new[] { Id(ama), Id(kofi) } })));

        Assert.Contains(Str(ama, "admissionNumber"), one);
        Assert.Contains("Efua Darko", one);
        // Kofi's admission number must be missing from the single sheet, which shows the
        // one-student print holds nobody else.
        Assert.DoesNotContain(Str(kofi, "admissionNumber"), one);
        Assert.Contains(Str(ama, "admissionNumber"), both);
        Assert.Contains(Str(kofi, "admissionNumber"), both);
        Assert.Contains("Efua Annan", both);
    }

    /// <summary>
    /// Exports two of three students to Excel and reads the workbook back. It expects a title row,
    /// a header row, then one row for each selected student.
    /// </summary>
    [Fact]
    public async Task Selected_students_are_exported_to_a_workbook()
    {
        var classId = await app.AddClassAsync("Export class");
        var ama = await app.AddStudentAsync(classId, "Ama", "Adjei");
        var kofi = await app.AddStudentAsync(classId, "Kofi", "Frimpong");
        await app.AddStudentAsync(classId, "Left", "Out");

        var file = await app.PostAsync("students/excel/bulk", new { ids = new[] { Id(ama), Id(kofi) } });

        using var book = new XLWorkbook(new MemoryStream(await app.DownloadAsync(file)));
        var sheet = book.Worksheet("Students");
        // Row 1 holds a title that starts with the school name, and row 2 holds the headings, with
        // Class in column 9.
        Assert.StartsWith("Hillside School " + app.Tag, sheet.Cell(1, 1).GetString());
        Assert.Equal(("Admission No.", "Class"), (sheet.Cell(2, 1).GetString(), sheet.Cell(2, 9).GetString()));
        // Data starts at row 3, so the row count is the last used row minus 2. For example, with
        // two students the last row is 4, and Range(3, 2) gives rows 3 and 4. Each row joins
        // columns 1, 2, 3, 9 and 16 and is sorted, so the check ignores row order.
        var rows = Enumerable.Range(3, sheet.LastRowUsed()!.RowNumber() - 2)
            .Select(r => string.Join("|", sheet.Cell(r, 1).GetString(), sheet.Cell(r, 2).GetString(), sheet.Cell(r, 3).GetString(), sheet.Cell(r, 9).GetString(), sheet.Cell(r, 16).GetString()))
            .Order().ToList();
        // "Left Out" is not among the expected rows, which proves only the selected ids are
        // exported.
        Assert.Equal(new[] { $"{Str(ama, "admissionNumber")}|Ama|Adjei|Export class|0241234567", $"{Str(kofi, "admissionNumber")}|Kofi|Frimpong|Export class|0241234567" }.Order(), rows);
    }

    /// <summary>
    /// The downloaded template must have 18 headings on the Students sheet and begin with the four
    /// shown. It must also list the school's classes on the Instructions sheet at row 8, column 2.
    /// </summary>
    [Fact]
    public async Task The_bulk_import_template_names_the_columns_and_the_schools_classes()
    {
        // The class is added first so the template has it to list.
        await app.AddClassAsync("Template class");

        using var book = new XLWorkbook(new MemoryStream(await app.DownloadAsync(await app.GetAsync("students/bulk-import/template"))));

        var header = book.Worksheet("Students").Row(1).CellsUsed().Select(c => c.GetString()).ToList();
        Assert.Equal(18, header.Count);
        Assert.Equal(["First Name*", "Last Name*", "Other Names", "Date of Birth*"], header.Take(4));
        Assert.Contains("Template class", book.Worksheet("Instructions").Cell(8, 2).GetString());
    }

    /// <summary>
    /// Imports a generated workbook twice. A file with one bad row is refused as a whole, and then
    /// the two good rows import and are enrolled.
    /// </summary>
    [Fact]
    public async Task Students_are_imported_from_a_workbook_and_a_row_naming_an_unknown_class_stops_the_file()
    {
        var classId = await app.AddClassAsync("Import class " + app.Tag);
        // The starred headings are the required columns, matching the names the template uses.
        string[] header = ["First Name*", "Last Name*", "Date of Birth*", "Gender*", "Class*", "Address*", "Emergency Name*", "Emergency Phone*", "Emergency Relationship*"];
        // These rows test lenient parsing: a day-first date, an ISO date, a class name in
        // different letter case, and a phone number without its leading zero.
        string[][] rows =
        [
            ["Akua", "Osei", "15/03/2015", "Female", "import class " + app.Tag, "Tema", "Yaa Osei", "244000001", "Mother"],
            ["Kwabena", "Appiah", "2014-07-22", "Male", "Import class " + app.Tag, "Ho", "Kojo Appiah", "0244000002", "Father"],
        ];

        // The third data row names a class that does not exist. The header counts as row 1, so
        // this row is reported as row 4.
        var refused = await ImportAsync(header, [.. rows, ["Yaw", "Nobody", "01/01/2015", "Male", "No such class", "Ho", "Ama", "244000003", "Aunt"]]);
        Assert.Equal((3, 0), (refused.GetProperty("totalRows").GetInt32(), refused.GetProperty("successCount").GetInt32()));
        var rowError = Assert.Single(refused.GetProperty("rowErrors").EnumerateArray());
        Assert.Equal((4, "Yaw Nobody"), (rowError.GetProperty("rowNumber").GetInt32(), Str(rowError, "identifier")));
        // No enrolment exists after the refusal, so the two valid rows in the same file were not
        // saved either.
        Assert.Empty(await app.EnrolmentsAsync(classId));

        var imported = await ImportAsync(header, rows);

        Assert.Equal((2, 2, 0), (imported.GetProperty("totalRows").GetInt32(), imported.GetProperty("successCount").GetInt32(), imported.GetProperty("failureCount").GetInt32()));
        var enrolled = (await app.EnrolmentsAsync(classId)).ToDictionary(e => Str(e, "studentName"));
        Assert.Equal(["Akua Osei", "Kwabena Appiah"], enrolled.Keys.Order());
        var akua = await app.GetAsync($"students/{enrolled["Akua Osei"].GetProperty("studentId")}/profile");
        // The stored emergency number gained a leading zero (244000001 became 0244000001), and
        // 15/03/2015 was read as 15 March 2015.
        Assert.Equal(("0244000001", "2015-03-15"), (Str(akua, "emergencyNumber"), Str(akua, "dateOfBirth")[..10]));
    }

    /// <summary>
    /// Writes the header and rows into a Students sheet, saves the workbook to memory, and posts it
    /// as the multipart field "file". It returns the import report.
    /// </summary>
    private async Task<JsonElement> ImportAsync(string[] header, string[][] rows)
    {
        using var book = new XLWorkbook();
        var sheet = book.Worksheets.Add("Students");
        // Prepend puts the header first, and Select supplies a 0-based index r, so sheet row r + 1
        // starts at 1 for the header. Columns are shifted by one in the same way.
        foreach (var (line, r) in rows.Prepend(header).Select((line, r) => (line, r)))
            for (var c = 0; c < line.Length; c++)
                sheet.Cell(r + 1, c + 1).Value = line[c];
        var bytes = new MemoryStream();
        book.SaveAs(bytes);
        // ToArray copies the whole stream no matter where its position is after SaveAs.
        var form = new MultipartFormDataContent { { new ByteArrayContent(bytes.ToArray()), "file", "students.xlsx" } };
        return await ReadAsync(await app.Admin.PostAsync(app.School("students/bulk-import"), form));
    }

    /// <summary>
    /// Adds an uncle with a photo and a driver without one, changes the uncle's phone, deactivates
    /// the driver, and reads the list back.
    /// </summary>
    [Fact]
    public async Task Pickup_persons_are_added_edited_and_deactivated_for_a_student()
    {
        var student = await app.AddStudentAsync(await app.AddClassAsync("Pickup class"), "Ekow");
        var path = app.School($"students/{Id(student)}/pickup-persons");

        var uncle = await ReadAsync(await app.Admin.PostAsync(path, Form(new() { ["name"] = "Kobby Mensah", ["relationship"] = "Uncle", ["phoneNumber"] = "0245550001" }, Png)));
        var driver = await ReadAsync(await app.Admin.PostAsync(path, Form(new() { ["name"] = "Ato Driver", ["relationship"] = "Driver", ["phoneNumber"] = "0245550002" })));
        // The PUT sends every field again, including isActive, alongside the changed phone number.
        await ReadAsync(await app.Admin.PutAsync($"{path}/{Id(uncle)}", Form(new() { ["name"] = "Kobby Mensah", ["relationship"] = "Uncle", ["phoneNumber"] = "0245550009", ["isActive"] = "true" })));
        // Deactivation answers 204 No Content with no body, so the status code is checked instead
        // of reading JSON.
        Assert.Equal(HttpStatusCode.NoContent, (await app.Admin.PostAsync($"{path}/{Id(driver)}/deactivate", null)).StatusCode);

        var listed = (await ReadAsync(await app.Admin.GetAsync(path))).EnumerateArray()
            .Select(p => $"{Str(p, "name")} {Str(p, "phoneNumber")} {p.GetProperty("isActive").GetBoolean()}").ToList();
        // The list is expected in creation order, and the deactivated driver stays listed with
        // isActive False.
        Assert.Equal(["Kobby Mensah 0245550009 True", "Ato Driver 0245550002 False"], listed);
        Assert.Equal(Png, await app.DownloadAsync(Str(uncle, "photoUrl")));
    }

    /// <summary>
    /// A bulk delete of two students removes only the one without blocking records. The student
    /// checked in for pickup at the gate is kept and reported under failed with a reason.
    /// </summary>
    [Fact]
    public async Task Bulk_delete_keeps_a_student_picked_up_at_the_gate_and_deletes_the_others()
    {
        var classId = await app.AddClassAsync("Leavers class");
        var (pickedUp, other) = (Id(await app.AddStudentAsync(classId, "Esi")), Id(await app.AddStudentAsync(classId, "Kweku")));
        // The pickup check-in writes a visitor-log entry for this student, and that entry is what
        // blocks the deletion.
        await ReadAsync(await app.Admin.PostAsync(app.School("visitor-log/check-in-pickup"), Form(new() { ["StudentId"] = pickedUp.ToString(), ["VisitorName"] = "Kofi Mensah" })));

        // A DELETE with a JSON body needs an HttpRequestMessage, because HttpClient.DeleteAsync
        // takes no content.
        var result = await ReadAsync(await app.Admin.SendAsync(
            new HttpRequestMessage(HttpMethod.Delete, app.School("students")) { Content = JsonContent.Create(new { Ids = new[] { pickedUp, other } }) }));

        Assert.Equal(1, result.GetProperty("deleted").GetInt32());
        var failed = Assert.Single(result.GetProperty("failed").EnumerateArray());
        Assert.Equal((pickedUp, "Student has visitor-log entries or store orders and cannot be deleted."), (Id(failed), Str(failed, "reason")));
        Assert.Equal(HttpStatusCode.NotFound, (await app.Admin.GetAsync(app.School($"students/{other}/profile"))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await app.Admin.GetAsync(app.School($"students/{pickedUp}/profile"))).StatusCode);
        // The deleted student's enrolment goes with them; the kept one's stays.
        Assert.Equal((0, 1), (await app.DbAsync(db => db.Enrollments.CountAsync(e => e.StudentId == other)),
            await app.DbAsync(db => db.Enrollments.CountAsync(e => e.StudentId == pickedUp))));
    }

    // ── Parents ─────────────────────────────────────────────────────────────────────────────

    private async Task<(JsonElement Parent, string Phone, string Email, JsonElement[] Children)> NewParentAsync(string name)
    {
        // Builds a parent for the given name with two children in a new class, a fresh phone and
        // an email made unique by the tag. Both children take the name as their last name, and the
        // parent is linked to both as Mother.
        var classId = await app.AddClassAsync($"{name} class");
        JsonElement[] children = [await app.AddStudentAsync(classId, "Nana", name), await app.AddStudentAsync(classId, "Kakra", name)];
        var phone = Outside.NewPhone();
        var email = $"{name.ToLowerInvariant()}-{app.Tag}@parents.test";
        var (parent, _) = await app.AddParentAsync(phone, children.Select(Id), $"{name} {app.Tag}", "Mother", email);
        return (parent, phone, email, children);
    }

    /// <summary>
    /// Signs a parent in from a new client, so no admin cookies or earlier session affect the
    /// result.
    /// </summary>
    private async Task<HttpResponseMessage> ParentSignInAsync(string phone, string password) =>
        await app.NewClient().PostAsJsonAsync("/parent/auth/password-login", new { phoneNumber = phone, password });

    [Fact]
    public async Task A_parent_is_added_with_two_children_and_signs_in_to_the_portal_with_the_mailed_password()
    {
        var (parent, phone, email, children) = await NewParentAsync("Addo");

        Assert.Equal(children.Select(Id).Order(), parent.GetProperty("students").EnumerateArray().Select(s => s.GetProperty("studentId").GetGuid()).Order());
        Assert.All(parent.GetProperty("students").EnumerateArray(), s => Assert.Equal("Mother", Str(s, "relationship")));
        // The portal password is the text after "Password:" in the mailed login message. A wrong
        // password gets 401 and the mailed one gets 200.
        var password = Outside.ValueAfter(await Outside.MailAsync(email, "parent portal login"), "Password:");
        Assert.Equal(HttpStatusCode.Unauthorized, (await ParentSignInAsync(phone, "not-the-password")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await ParentSignInAsync(phone, password)).StatusCode);
    }

    /// <summary>
    /// Linking a parent whose phone is registered at another school needs a code texted to that
    /// phone. Without a code the add is refused, a wrong code is refused too, and the texted code
    /// links the student.
    /// </summary>
    [Fact]
    public async Task A_parent_registered_at_another_school_is_linked_with_the_code_they_are_sent()
    {
        var phone = Outside.NewPhone();
        var password = await ParentAtAnotherSchoolAsync(phone);
        var classId = await app.AddClassAsync("Linked class");
        var student = await app.AddStudentAsync(classId, "Linked", "Owusu");
        // code is typed string? so that later with-expressions can set it to a string. The same
        // anonymous object is reused through with for each attempt.
        var body = new { name = "Mansa Owusu", phoneNumber = phone, studentIds = new[] { Id(student) }, code = (string?)null };

        Assert.Contains("registered elsewhere", await RefusedAsync(await app.Admin.PostAsJsonAsync(app.School("parents"), body)));
        var otp = await app.PostAsync("parents/link-otp", new { phoneNumber = phone });
        // requiresConfirmation tells the admin that a code was sent and must be entered.
        Assert.True(otp.GetProperty("requiresConfirmation").GetBoolean());
        var code = await Outside.CodeTextedToAsync(phone, "link a student to your parent account");
        Assert.Contains("Invalid or expired", await RefusedAsync(await app.Admin.PostAsJsonAsync(app.School("parents"), body with { code = "000000" })));

        var linked = await app.PostAsync("parents", body with { code = code });

        Assert.Equal(phone, Str(linked, "phoneNumber"));
        Assert.Equal([Id(student)], linked.GetProperty("students").EnumerateArray().Select(s => s.GetProperty("studentId").GetGuid()));
        var listed = await app.GetAsync($"parents?searchCategory=Phone&search={phone}");
        // The phone search returns one parent with one child, which is the count of links at this
        // school only.
        Assert.Equal(1, Assert.Single(listed.GetProperty("items").EnumerateArray()).GetProperty("studentCount").GetInt32());

        // A sibling needs no new code once the parent is linked at this school, and the portal shows the children of both schools.
        var sibling = await app.AddStudentAsync(classId, "Sibling", "Owusu");
        // The second add repeats the body with only the sibling and no code.
        var both = await app.PostAsync("parents", body with { studentIds = new[] { Id(sibling) } });
        Assert.Equal(new[] { Id(student), Id(sibling) }.Order(), both.GetProperty("students").EnumerateArray().Select(s => s.GetProperty("studentId").GetGuid()).Order());
        var me = await ReadAsync(await (await app.ParentSignInAsync(phone, password)).GetAsync("/parent/auth/me"));
        // The count of three is River at the other school plus the two children linked here.
        Assert.Equal(3, me.GetProperty("students").GetArrayLength());
    }

    /// <summary>
    /// Editing a parent can change the name, email and children directly. A new phone number is
    /// refused until a code sent to that number is supplied.
    /// </summary>
    [Fact]
    public async Task A_parent_is_edited_and_their_phone_changed_with_the_code_sent_to_the_new_number()
    {
        var (parent, _, _, children) = await NewParentAsync("Boakye");
        var newPhone = Outside.NewPhone();
        var renamed = $"Boakye Renamed {app.Tag}";

        // The phone stays the same in this first edit, so no code is needed, and the children are
        // cut to the first one, as Aunt.
        var edited = await app.PutAsync($"parents/{Id(parent)}", new
        {
            name = renamed, phoneNumber = Str(parent, "phoneNumber"), email = $"boakye2-{app.Tag}@parents.test",
            students = new[] { new { studentId = Id(children[0]), relationship = "Aunt" } },
        });
        Assert.Equal((renamed, 1), (Str(edited, "name"), edited.GetProperty("students").GetArrayLength()));

        var change = new { name = renamed, phoneNumber = newPhone, email = $"boakye2-{app.Tag}@parents.test", code = (string?)null,
            students = children.Select(c => new { studentId = Id(c), relationship = "Aunt" }) };
        // This change puts both children back and sets the new phone. Without a code it is refused
        // as needing the parent's confirmation.
        Assert.Contains("needs their confirmation", await RefusedAsync(await app.Admin.PutAsJsonAsync(app.School($"parents/{Id(parent)}"), change)));
        await app.PostAsync($"parents/{Id(parent)}/phone-change-otp", new { phoneNumber = newPhone });
        // The text sent to the new number is found by the parent's new name.
        var code = await Outside.CodeTextedToAsync(newPhone, renamed);
        await app.PutAsync($"parents/{Id(parent)}", change with { code = code });

        var read = await app.GetAsync($"parents/{Id(parent)}");
        Assert.Equal((newPhone, $"boakye2-{app.Tag}@parents.test", 2), (Str(read, "phoneNumber"), Str(read, "email"), read.GetProperty("students").GetArrayLength()));
        Assert.All(read.GetProperty("students").EnumerateArray(), s => Assert.Equal("Aunt", Str(s, "relationship")));
    }

    /// <summary>
    /// A search by name plus tag finds one active parent with two children. Deactivating the parent
    /// turns sign-in with the same password into 401, and activating them again restores it.
    /// </summary>
    [Fact]
    public async Task Parents_are_listed_by_name_viewed_and_deactivated_which_stops_their_sign_in()
    {
        var (parent, phone, email, _) = await NewParentAsync("Quaye");
        var password = Outside.ValueAfter(await Outside.MailAsync(email, "parent portal login"), "Password:");

        var listed = Assert.Single((await app.GetAsync($"parents?search=Quaye {app.Tag}")).GetProperty("items").EnumerateArray());
        Assert.Equal((Id(parent), 2, true), (Id(listed), listed.GetProperty("studentCount").GetInt32(), listed.GetProperty("isActive").GetBoolean()));
        Assert.Equal(email, Str(await app.GetAsync($"parents/{Id(parent)}"), "email"));

        Assert.False((await app.PostAsync($"parents/{Id(parent)}/deactivate")).GetProperty("isActive").GetBoolean());
        Assert.Equal(HttpStatusCode.Unauthorized, (await ParentSignInAsync(phone, password)).StatusCode);
        Assert.True((await app.PostAsync($"parents/{Id(parent)}/activate")).GetProperty("isActive").GetBoolean());
        Assert.Equal(HttpStatusCode.OK, (await ParentSignInAsync(phone, password)).StatusCode);
    }

    /// <summary>Another school, set up from the console, whose admin adds a parent with this phone number; their mailed portal password.</summary>
    private async Task<string> ParentAtAnotherSchoolAsync(string phone)
    {
        // Creates Riverside with its own admin and sets it up. That admin then adds a class and a
        // boy whose emergency contact carries this phone.
        var (school, _, admin) = await app.AddSchoolWithAdminAsync("Riverside");
        await SetUpSchoolAsync(admin, school);
        var classId = await app.AddClassAsync("River class", at: (admin, school));
        var child = await app.AddStudentAsync(classId, "River", "Owusu", new() { ["Gender"] = "Male", ["EmergencyName"] = "Mansa Owusu", ["EmergencyNumber"] = phone }, at: (admin, school));
        // The phone is part of the email, so each call gets its own inbox.
        var email = $"owusu-{phone}-{app.Tag}@parents.test";
        // enablePasswordLogin makes the other school mail a portal password, which is returned so
        // the parent can sign in later.
        await ReadAsync(await admin.PostAsJsonAsync($"/school/{school}/parents", new { name = "Mansa Owusu", phoneNumber = phone, email, studentIds = new[] { Id(child) }, enablePasswordLogin = true }));
        return Outside.ValueAfter(await Outside.MailAsync(email, "parent portal login"), "Password:");
    }
}
