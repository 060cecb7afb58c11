/*
 * Calls the school API the Lite host offers, with the request bodies and form fields the desktop
 * sends, and checks what comes back. Each test builds its own classes, students and fees through
 * the collection fixture, then finds its rows by id or name among data other tests left in the
 * shared store. ApprovedMarksAsync takes one student's English marks through save, submit and
 * approve. ReadBackAsync checks that each of a list of reads answers 200 with JSON and shows what
 * was stored. Money and Row turn answers into short texts, so each expected value reads as one
 * string.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace ZenbeZo.Host.Tests;

/// <summary>The online school API as the Lite host offers it, called with the bodies the desktop sends.</summary>
[Collection("lite school")]
public class LiteSchoolApiTests(LiteSchool school)
{
    private HttpClient Owner => school.Owner;

    /// <summary>
    /// Paths are relative to the fixture's school, under /school/{id}/.
    /// </summary>
    private Task<JsonElement> GetAsync(string path) => Owner.GetFromJsonAsync<JsonElement>(school.School(path));

    /// <summary>
    /// Files are fetched through the downloadUrl the answer gives, not through a path built here.
    /// </summary>
    private async Task<byte[]> DownloadAsync(JsonElement file) => await Owner.GetByteArrayAsync(file.Str("downloadUrl"));

    /// <summary>Marks entered, submitted and approved for one student in English.</summary>
    private async Task<Guid> ApprovedMarksAsync(Guid classId, Guid enrolmentId, decimal classWork, decimal exam)
    {
        // Saving the scores makes an assessment for the enrolment in English for the fixture's
        // year and term.
        await Owner.PutAsJsonAsync(school.School("assessments/scores"), new
        {
            academicYearId = school.YearId, classRoomId = classId, subjectId = school.English, termId = school.TermId,
            entries = new[] { new { enrollmentId = enrolmentId, classWork, exam } },
        }).OkAsync();
        var roster = await GetAsync($"assessments/roster?academicYearId={school.YearId}&classRoomId={classId}&subjectId={school.English}&termId={school.TermId}");
        // The roster supplies the assessment ids, and the same ids are then submitted and approved
        // in that order.
        var ids = roster.GetProperty("students").GetProperty("items").EnumerateArray().Select(s => s.GetProperty("assessmentId").GetGuid()).ToArray();
        await Owner.PostAsJsonAsync(school.School("assessments/submit"), new { assessmentIds = ids }).OkAsync();
        await Owner.PostAsJsonAsync(school.School("assessments/approve"), new { assessmentIds = ids }).OkAsync();
        // Single fails the helper if the class holds more than one student, so callers pass a
        // class made for the test.
        return ids.Single();
    }

    [Fact]
    public async Task The_setup_steps_one_to_four_are_read_back_as_chosen()
    {
        var subjects = await GetAsync("setup/one/subjects");
        // Order sorts the ids: the English template id ends in 1 and Maths in 2, so the sorted
        // list matches the array.
        Assert.Equal(new[] { LiteSchool.EnglishTemplate, LiteSchool.MathsTemplate }, subjects.EnumerateArray().Select(s => s.GetGuid()).Order());
        Assert.Equal(LiteSchool.BeceTemplate, (await GetAsync("setup/two/grading")).GetProperty("gradingId").GetGuid());
        var year = await GetAsync("setup/three/academic-year");
        Assert.Equal(school.YearId, year.GetProperty("id").GetGuid());
        // The year made in setup step three is the current one.
        Assert.True(year.GetProperty("isCurrent").GetBoolean());
        var terms = await GetAsync("terms/select");
        // Terms are compared after sorting by their order field, so the order the answer comes in
        // doesn't matter.
        Assert.Equal(new[] { "First Term", "Second Term", "Third Term" }, terms.EnumerateArray().OrderBy(t => t.GetProperty("order").GetInt32()).Select(t => t.Str("name")));
    }

    [Fact]
    public async Task A_class_is_made_with_its_subjects_and_listed()
    {
        var id = await school.NewClassAsync("Basic 3");

        // The class is found by id on a page of up to 100, among the classes other tests have
        // made.
        var listed = (await GetAsync("classes?pageSize=100")).GetProperty("items").EnumerateArray().Single(c => c.GetProperty("id").GetGuid() == id);
        Assert.Equal("Basic 3", listed.Str("className"));
        // NewClassAsync gives each class English and Mathematics, hence two subjects.
        Assert.Equal(2, listed.GetProperty("subjectCount").GetInt32());
        Assert.Contains((await GetAsync("classes/select")).EnumerateArray(), c => c.GetProperty("id").GetGuid() == id);
    }

    [Fact]
    public async Task A_student_added_by_form_gets_an_admission_number_and_is_enrolled_in_the_class()
    {
        var classId = await school.NewClassAsync("Student class");

        var student = await school.NewStudentAsync(classId, "Kojo");

        // Admission numbers are S followed by four digits.
        Assert.Matches("^S[0-9]{4}$", student.Str("admissionNumber"));
        Assert.Equal("Active", student.Str("status"));
        // Adding a student by form enrols them in the given class for the current year, so this
        // new class has exactly one enrolment.
        var enrolment = Assert.Single(await school.EnrolmentsAsync(classId));
        Assert.Equal("Kojo Mensah", enrolment.Str("studentName"));
        Assert.Equal(school.YearId, enrolment.GetProperty("academicYearId").GetGuid());
        var profile = await GetAsync($"students/{student.Str("id")}/profile");
        Assert.Contains("Kojo", profile.ToString());
    }

    [Fact]
    public async Task Enrolments_move_promote_graduate_and_withdraw_with_the_names_the_desktop_sends()
    {
        var from = await school.NewClassAsync("Enrol from");
        var to = await school.NewClassAsync("Enrol to");
        var moved = await school.NewStudentAsync(from, "Moved");
        var promoted = await school.NewStudentAsync(from, "Promoted");
        var graduated = await school.NewStudentAsync(from, "Graduated");
        var withdrawn = await school.NewStudentAsync(from, "Withdrawn");

        // Changing class takes the student id, while promote, graduate and withdraw take enrolment
        // ids looked up in the source class.
        await Owner.PostAsJsonAsync(school.School("enrollments/change-class"), new { studentId = moved.Str("id"), newClassRoomId = to }).OkAsync();
        await Owner.PostAsJsonAsync(school.School("enrollments/promote"), new
        {
            enrollmentIds = new[] { await school.EnrolmentOfAsync(from, promoted) }, targetClassRoomId = to, targetAcademicYearId = school.YearId,
        }).OkAsync();
        await Owner.PostAsJsonAsync(school.School("enrollments/graduate"), new { enrollmentIds = new[] { await school.EnrolmentOfAsync(from, graduated) } }).OkAsync();
        await Owner.PostAsJsonAsync(school.School("enrollments/withdraw"), new { enrollmentIds = new[] { await school.EnrolmentOfAsync(from, withdrawn) } }).OkAsync();

        // Rows are sorted as text, so the comparison doesn't depend on the order the list comes
        // in.
        string Rows(List<JsonElement> rows) => string.Join(", ", rows.Select(e => $"{e.Str("studentName")} {e.Str("status")}").Order());
        // Graduated and withdrawn students keep their rows in the source class with their new
        // status, while the moved and promoted ones show as Active in the target class.
        Assert.Equal("Graduated Mensah Graduated, Withdrawn Mensah Withdrawn", Rows(await school.EnrolmentsAsync(from)));
        Assert.Equal("Moved Mensah Active, Promoted Mensah Active", Rows(await school.EnrolmentsAsync(to)));


        // The withdrawn student comes back the next academic year, into the other class.
        var start = DateTime.UtcNow.Year + 1;
        // The next year is made with isCurrent false, so the fixture's year stays current for the
        // other tests.
        var nextYear = await Owner.PostAsJsonAsync(school.School("academic-years"),
            new { name = $"{start}/{start + 1}", startYear = start, endYear = start + 1, isCurrent = false }).OkAsync();
        await Owner.PostAsJsonAsync(school.School("enrollments"),
            new { studentId = withdrawn.Str("id"), classRoomId = to, academicYearId = nextYear.Str("id") }).OkAsync();
        // The class's enrolment list isn't filtered by year, so the new-year row appears beside
        // the two from this year.
        Assert.Equal("Moved Mensah Active, Promoted Mensah Active, Withdrawn Mensah Active", Rows(await school.EnrolmentsAsync(to)));
    }

    [Fact]
    public async Task Attendance_is_marked_submitted_and_counted_in_the_term_summary()
    {
        var classId = await school.NewClassAsync("Attendance class");
        var enrolment = await school.EnrolmentOfAsync(classId, await school.NewStudentAsync(classId, "Absent"));
        // One anonymous day object supplies the fields for both marking and submitting, so both
        // calls name the same class, term and date.
        var day = new { academicYearId = school.YearId, classRoomId = classId, termId = school.TermId, date = DateOnly.FromDateTime(DateTime.UtcNow) };

        var marked = await Owner.PutAsJsonAsync(school.School("attendance/mark"), new
        {
            day.academicYearId, day.classRoomId, day.termId, day.date, entries = new[] { new { enrollmentId = enrolment, status = "Absent" } },
        }).OkAsync();
        await Owner.PostAsJsonAsync(school.School("attendance/submit"), day).OkAsync();

        // One entry sent, one row written.
        Assert.Equal(1, marked.GetProperty("upsertedCount").GetInt32());
        // The date goes into the query as yyyy-MM-dd.
        var roster = await GetAsync($"attendance/roster?academicYearId={school.YearId}&classRoomId={classId}&termId={school.TermId}&date={day.date:yyyy-MM-dd}");
        Assert.True(roster.GetProperty("isDaySubmitted").GetBoolean());
        var row = Assert.Single(roster.GetProperty("students").GetProperty("items").EnumerateArray());
        Assert.Equal("Absent", row.Str("status"));
        // Submitting the day locks its rows.
        Assert.True(row.GetProperty("isLocked").GetBoolean());
        var summary = await GetAsync($"attendance/students/{enrolment}/terms/{school.TermId}/summary");
        // The absence counts in the term summary: no days present, one absent.
        Assert.Equal((0, 1), (summary.GetProperty("daysPresent").GetInt32(), summary.GetProperty("daysAbsent").GetInt32()));
    }

    [Fact]
    public async Task Marks_are_weighted_totalled_submitted_and_approved()
    {
        var classId = await school.NewClassAsync("Marks class");
        var enrolment = await school.EnrolmentOfAsync(classId, await school.NewStudentAsync(classId, "Marked"));
        var weight = await GetAsync("assessment-weight");
        // 30 for class work plus 70 for the exam, set by the fixture, make 100.
        Assert.Equal(100m, weight.GetProperty("totalScore").GetDecimal());

        // 24 and 60 lie within those maxima and add up to 84.
        var assessment = await ApprovedMarksAsync(classId, enrolment, classWork: 24, exam: 60);

        var roster = await GetAsync($"assessments/roster?academicYearId={school.YearId}&classRoomId={classId}&subjectId={school.English}&termId={school.TermId}");
        Assert.Equal((30m, 70m), (roster.GetProperty("classWorkMax").GetDecimal(), roster.GetProperty("examMax").GetDecimal()));
        var row = Assert.Single(roster.GetProperty("students").GetProperty("items").EnumerateArray());
        Assert.Equal(assessment, row.GetProperty("assessmentId").GetGuid());
        Assert.Equal(84m, row.GetProperty("totalScore").GetDecimal());
        Assert.Equal("Approved", row.Str("status"));
    }

    [Fact]
    public async Task Report_cards_are_made_for_a_student_and_as_a_class_job()
    {
        var classId = await school.NewClassAsync("Report class");
        var student = await school.NewStudentAsync(classId, "Reported");
        await ApprovedMarksAsync(classId, await school.EnrolmentOfAsync(classId, student), classWork: 24, exam: 60);

        // The one student's report card is fetched through its download link and read as text.
        var one = Pdf.Text(await DownloadAsync(await GetAsync($"students/{student.Str("id")}/report-card?termId={school.TermId}")));
        // The student's name is printed in capitals.
        Assert.Contains("REPORTED MENSAH", one);
        // The English row shows class work, exam and total, each with one decimal place.
        Assert.Contains("English Language 24.0 60.0 84.0", one);

        // The class job runs in the background, and its first answer carries the job id and a
        // status.
        var job = await Owner.PostAsync(school.School($"classes/{classId}/report-cards/jobs?academicYearId={school.YearId}&termId={school.TermId}"), null).OkAsync();
        var status = job;
        // Polls every 100 ms, at most 100 times (about ten seconds), until the job is Ready or
        // Failed. A job still running after that fails the Ready check below.
        for (var i = 0; i < 100 && status.Str("status") is not ("Ready" or "Failed"); i++)
        {
            await Task.Delay(100);
            status = await GetAsync($"classes/{classId}/report-cards/jobs/{job.Str("jobId")}");
        }
        Assert.Equal("Ready", status.Str("status"));
        // Only the one student in the class is included.
        Assert.Equal(1, status.GetProperty("includedCount").GetInt32());
        Assert.Contains("English Language 24.0 60.0 84.0", Pdf.Text(await DownloadAsync(status)));
    }

    [Fact]
    public async Task Fees_bill_the_class_take_payments_with_a_receipt_and_adjust_bills()
    {
        var classId = await school.NewClassAsync("Fees class");
        await school.NewStudentAsync(classId, "Payer");
        await school.NewStudentAsync(classId, "Leaver");
        var category = await school.NewFeeAsync(classId, "Tuition", 500m);
        var bills = await school.BillsAsync(category);
        // Saving the fee bills both students 500 each.
        Assert.Equal(new[] { 500m, 500m }, bills.Select(b => b.GetProperty("amountDue").GetDecimal()));
        var payer = bills.Single(b => b.Str("studentName") == "Payer Mensah").Str("id");
        var leaver = bills.Single(b => b.Str("studentName") == "Leaver Mensah").Str("id");

        var payment = await Owner.PostAsJsonAsync(school.School("payments"), new { studentBillId = payer, amountPaid = 200m, method = "Cash" }).OkAsync();
        var receipt = Pdf.Text(await DownloadAsync(await GetAsync($"payments/{payment.Str("id")}/receipt")));
        // The receipt shows the 200 taken and the 300 left of the 500.
        Assert.Contains("GHS 200.00", receipt);
        Assert.Contains("GHS 300.00", receipt);
        // A 50 exclusion goes on the payer's bill, and a changed amount and then a cancellation go
        // on the leaver's.
        await Owner.PostAsJsonAsync(school.School($"bills/{payer}/exclude"), new { exclusionAmount = 50m, exclusionReason = "Sibling discount" }).OkAsync();
        await Owner.PatchAsJsonAsync(school.School($"bills/{leaver}/amount"), new { newAmount = 450m, reason = "Scholarship" }).OkAsync();
        await Owner.PostAsJsonAsync(school.School($"bills/{leaver}/cancel"), new { cancellationReason = "Left the school" }).OkAsync();

        var after = (await school.BillsAsync(category)).ToDictionary(b => b.Str("id"));
        // Payer: 500 less the 50 exclusion less 200 paid leaves 250 due, and the bill counts as
        // partly paid.
        Assert.Equal((250m, "PartiallyPaid"), (after[payer].GetProperty("amountDue").GetDecimal(), after[payer].Str("status")));
        // Leaver: the original amount now reads 450 from the change, while cancelling brings the
        // amount due to 0.
        Assert.Equal((450m, 0m, "Cancelled"),
            (after[leaver].GetProperty("originalAmount").GetDecimal(), after[leaver].GetProperty("amountDue").GetDecimal(), after[leaver].Str("status")));

        // A student who joins after the fee was saved is billed by "Make missing bills".
        await school.NewStudentAsync(classId, "Latecomer");
        // Generating makes one bill, for the student who joined after the fee was saved, so the
        // category ends with three.
        var generated = await Owner.PostAsync(school.School("bills/generate"), null).OkAsync();
        Assert.Equal(1, generated.GetProperty("generatedCount").GetInt32());
        Assert.Equal(3, (await school.BillsAsync(category)).Count);
    }

    /// <summary>Each read answers with JSON, and what the test picks out of the answer is what it stored.</summary>
    private async Task ReadBackAsync(params (string Path, Func<JsonElement, string> Read, string Stored)[] reads)
    {
        foreach (var (path, read, stored) in reads)
        {
            using var answer = await Owner.GetAsync(school.School(path));
            var body = await answer.Content.ReadAsStringAsync();
            // A failure names the path along with the status and body.
            Assert.True(answer.StatusCode == HttpStatusCode.OK, $"{path}: {(int)answer.StatusCode} {body}");
            Assert.Equal("application/json", answer.Content.Headers.ContentType!.MediaType);
            // Both sides carry the path, so a mismatch shows which read it was.
            Assert.Equal($"{path}: {stored}", $"{path}: {read(JsonDocument.Parse(body).RootElement)}");
        }
    }

    /// <summary>The row of a page with that id, as <paramref name="show"/> puts it.</summary>
    private static string Row(JsonElement page, object id, Func<JsonElement, string> show) =>
        show(page.GetProperty("items").EnumerateArray().Single(i => i.Str("id") == id.ToString()));

    /// <summary>
    /// Two decimal places in the invariant culture, so 120.5 reads 120.50 and the separator is
    /// always a point whatever the machine's culture.
    /// </summary>
    private static string Money(JsonElement e, string name) => e.GetProperty(name).GetDecimal().ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// Some endpoints take URL-encoded form fields rather than JSON, as the desktop's forms send
    /// them.
    /// </summary>
    private static FormUrlEncodedContent Form(params (string Field, string Value)[] fields) =>
        new(fields.Select(f => KeyValuePair.Create(f.Field, f.Value)));

    [Fact]
    public async Task The_school_settings_and_academic_lists_are_read_back_as_saved()
    {
        // Each setting is saved through its own PUT before the reads below check it.
        await Owner.PutAsJsonAsync(school.School("settings"), new { primaryColor = "#0A5C36", secondaryColor = "#F2C94C" }).OkAsync();
        await Owner.PutAsJsonAsync(school.School("notification-settings"), new
        {
            notificationEmail = "office@akwaaba.test", notificationPhone = "0241234567", attendanceAbsentSmsEnabled = true, smsLowBalanceAlertThreshold = 50,
        }).OkAsync();
        // Among the fee settings, only passCollectionFeesTaxToParent is read back below.
        await Owner.PutAsJsonAsync(school.School("fee-settings"), new { collectFees = false, passCollectionFeesTaxToParent = true }).OkAsync();
        await Owner.PutAsJsonAsync(school.School("report-card-settings"), new { showPositionOnReportCard = false }).OkAsync();
        var group = await Owner.PostAsJsonAsync(school.School("timetable/period-groups"), new { name = "Lower primary day" }).OkAsync();
        // Assigning Basic 1 to the new period group gives the group one classroom.
        await Owner.PutAsJsonAsync(school.School($"timetable/classes/{school.Basic1}/period-group"), new { timetablePeriodGroupId = group.Str("id") }).OkAsync();
        var start = DateTime.UtcNow.Year;

        // hasNotificationContact reads True because an email and a phone were saved just before,
        // the period group counts its one class, and BECE is the default grading from setup.
        await ReadBackAsync(
            ("profile", p => $"{p.Str("name")}; {p.Str("address")}", "Akwaaba Basic School; Box 1, Kumasi"),
            ("settings", c => $"{c.Str("primaryColor")} {c.Str("secondaryColor")}", "#0A5C36 #F2C94C"),
            ("notification-settings", n =>
                $"{n.Str("notificationEmail")} {n.Str("notificationPhone")} {n.Str("attendanceAbsentSmsEnabled")} {n.Str("smsLowBalanceAlertThreshold")}",
                "office@akwaaba.test 0241234567 True 50"),
            ("fee-settings", f => $"{f.Str("passCollectionFeesTaxToParent")} {f.Str("hasNotificationContact")}", "True True"),
            ("report-card-settings", r => r.Str("showPositionOnReportCard"), "False"),
            ("timetable/period-groups",
                g => g.EnumerateArray().Where(x => x.Str("id") == group.Str("id")).Select(x => $"{x.Str("name")} {x.Str("classRoomCount")}").Single(),
                "Lower primary day 1"),
            ("grading-systems", g => g.EnumerateArray().Single(x => x.GetProperty("isDefault").GetBoolean()).Str("name"), "BECE Grading"),
            ("academic-years?pageSize=100", y => Row(y, school.YearId, x => $"{x.Str("name")} {x.Str("isCurrent")}"), $"{start}/{start + 1} True"),
            ("subjects?pageSize=100", s => $"{Row(s, school.English, x => x.Str("subjectName"))}, {Row(s, school.Maths, x => x.Str("subjectName"))}",
                "English Language, Mathematics"));

        // Back to the report cards the other tests read.
        await Owner.PutAsJsonAsync(school.School("report-card-settings"), new { showPositionOnReportCard = true }).OkAsync();
    }

    [Fact]
    public async Task Staff_pay_expenses_stock_and_the_charts_are_read_back_as_recorded_and_the_dashboard_counts_the_school()
    {
        var classId = await school.NewClassAsync("Reads class");
        var kept = await school.NewStudentAsync(classId, "Kept");
        var leaving = await school.NewStudentAsync(classId, "Leaving");
        // The graduated student has left the class before the fee is made, and the gender chart
        // below counts only the remaining girl.
        await Owner.PostAsJsonAsync(school.School("enrollments/graduate"), new { enrollmentIds = new[] { await school.EnrolmentOfAsync(classId, leaving) } }).OkAsync();
        var bill = (await school.BillsAsync(await school.NewFeeAsync(classId, "Reads fee", 200m))).Single(b => b.Str("studentName") == "Kept Mensah");
        // Dated 15 January 2020, the payment lands in a past week's bucket on the weekly fees
        // chart, which holds just this 80.
        await Owner.PostAsJsonAsync(school.School("payments"), new { studentBillId = bill.Str("id"), amountPaid = 80m, method = "Cash", paymentDate = "2020-01-15" }).OkAsync();

        var spending = await Owner.PostAsJsonAsync(school.School("expenses/categories"), new { name = "Stationery" }).OkAsync();
        // The expense is a form post with the amount as the text 120.50 and a February 2020 date,
        // so the monthly chart for 2020 has the single bucket 2020-02-01.
        var expense = await Owner.PostAsync(school.School("expenses"), Form(("expenseCategoryId", spending.Str("id")), ("description", "Chalk and markers"),
            ("amountMajor", "120.50"), ("expenseDate", "2020-02-10"), ("paymentMethod", "Cash"))).OkAsync();

        var stock = await Owner.PostAsJsonAsync(school.School("inventory/categories"), new { name = "Uniforms" }).OkAsync();
        var item = await Owner.PostAsJsonAsync(school.School("inventory/items"), new { categoryId = stock.Str("id"), name = "School sweater", unitOfMeasure = "piece" }).OkAsync();
        // 10 on hand, less the 3 given to a student, leaves 7.
        var variant = await Owner.PostAsJsonAsync(school.School($"inventory/items/{item.Str("id")}/variants"), new { label = "Size 8", quantityOnHand = 10 }).OkAsync();
        await Owner.PostAsJsonAsync(school.School("inventory/dispersals"),
            new { variantId = variant.Str("id"), quantity = 3, recipientType = "Student", recipientStudentId = kept.Str("id") }).OkAsync();

        // Staff are added by form too, with isTeacher sent as the text true.
        var staff = await Owner.PostAsync(school.School("staff"), Form(("firstName", "Kofi"), ("lastName", "Boateng"), ("gender", "Male"),
            ("email", "kofi@akwaaba.test"), ("phoneNumber", "0241234568"), ("address", "Kumasi"), ("emergencyName", "Akua Boateng"),
            ("emergencyNumber", "0241234569"), ("isTeacher", "true"))).OkAsync();
        await Owner.PutAsJsonAsync(school.School($"payroll/staff/{staff.Str("id")}/profile"),
            new { basicSalaryMajor = 1000m, payoutChannel = "MobileMoney", momoNetwork = "MTN", momoNumber = "0241234568" }).OkAsync();
        // Custom rates: 5.5% employee SSNIT, 5% tier 2, 13% employer, and PAYE of 0% up to 500 and
        // 10% above it with no upper bound.
        await Owner.PutAsJsonAsync(school.School("payroll/statutory-rates"), new
        {
            ssnitEmployeeTier1RatePercent = 5.5m, tier2EmployeeRatePercent = 5m, ssnitEmployerRatePercent = 13m,
            payeBands = new[]
            {
                new { fromMajor = 0m, toMajor = (decimal?)500m, ratePercent = 0m }, new { fromMajor = 500m, toMajor = (decimal?)null, ratePercent = 10m },
            },
        }).OkAsync();
        // The January 2020 run is made after the salary profile and the rates, and it counts the
        // one staff member.
        var run = await Owner.PostAsJsonAsync(school.School("payroll/runs"), new { year = 2020, month = 1 }).OkAsync();
        // The loan is recorded after the run, and its remaining balance reads back as the full 500
        // principal.
        var loan = await Owner.PostAsJsonAsync(school.School("payroll/loans"), new
        {
            staffId = staff.Str("id"), description = "Rent advance", principalAmountMajor = 500m, deductionType = "FixedAmount", deductionValue = 100m,
            settlementMode = "ManualSettlement", issuedDate = "2020-01-20",
        }).OkAsync();

        // The graduated student has left, so the chart counts one girl in the class; 3 of the 10 sweaters were issued.
        await ReadBackAsync(
            ("dashboard/charts/gender-ratio",
                g => g.EnumerateArray().Where(c => c.Str("className") == "Reads class").Select(c => $"{c.Str("male")} {c.Str("female")}").Single(), "0 1"),
            // 15 January 2020 was a Wednesday; its week starts on the Sunday.
            ($"dashboard/charts/fees-weekly?academicYearId={school.YearId}", f => Money(f.EnumerateArray().Single(w => w.Str("bucket") == "2020-01-12"), "value"), "80.00"),
            ("dashboard/charts/expenses-monthly?from=2020-01-01&to=2020-12-31",
                e => string.Join(", ", e.EnumerateArray().Select(m => $"{m.Str("bucket")} {Money(m, "value")}")), "2020-02-01 120.50"),
            ("students/archived?pageSize=100", s => Row(s, leaving.Str("id"), x => $"{x.Str("firstName")} {x.Str("status")}"), "Leaving Graduated"),
            ("expenses/categories?pageSize=100", c => Row(c, spending.Str("id"), x => x.Str("name")), "Stationery"),
            ("expenses?pageSize=100", e => Row(e, expense.Str("id"), x => $"{x.Str("expenseCategoryName")}: {x.Str("description")} {Money(x, "amountMajor")}"),
                "Stationery: Chalk and markers 120.50"),
            ("inventory/categories?pageSize=100", c => Row(c, stock.Str("id"), x => x.Str("name")), "Uniforms"),
            ("inventory/items?pageSize=100", i => Row(i, item.Str("id"), x => $"{x.Str("categoryName")}: {x.Str("name")}, "
                + string.Join(", ", x.GetProperty("variants").EnumerateArray().Select(v => $"{v.Str("label")} {v.Str("quantityOnHand")}"))),
                "Uniforms: School sweater, Size 8 7"),
            ($"inventory/dispersals?itemId={item.Str("id")}",
                d => string.Join(", ", d.GetProperty("items").EnumerateArray().Select(x => $"{x.Str("quantity")} {x.Str("variantLabel")} to {x.Str("recipientStudentName")}")),
                "3 Size 8 to Kept Mensah"),
            ("staff?pageSize=100", s => Row(s, staff.Str("id"), x => $"{x.Str("firstName")} {x.Str("lastName")} {x.Str("gender")} {x.Str("isTeacher")}"),
                "Kofi Boateng Male True"),
            ("payroll/statutory-rates", r =>
            {
                // The effective rates are read back, and isCustomized shows they are the school's
                // own.
                var rates = r.GetProperty("effective");
                // toMajor goes through Str, so 500 stays unformatted and the open band's null
                // prints as nothing, giving 500.00-.
                var bands = rates.GetProperty("payeBands").EnumerateArray().Select(b => $"{Money(b, "fromMajor")}-{b.Str("toMajor")} at {Money(b, "ratePercent")}");
                return $"{r.Str("isCustomized")} {Money(rates, "ssnitEmployeeTier1RatePercent")} {Money(rates, "tier2EmployeeRatePercent")} "
                    + $"{Money(rates, "ssnitEmployerRatePercent")}; {string.Join(", ", bands)}";
            }, "True 5.50 5.00 13.00; 0.00-500 at 0.00, 500.00- at 10.00"),
            // Basic 1000 less SSNIT 5.5% (55) and tier 2 5% (50), and 10% PAYE on the 395 of the 895 above 500: 855.50.
            ("payroll/runs?pageSize=100", r => Row(r, run.Str("id"), x => $"{x.Str("staffCount")} {Money(x, "grossTotalMajor")} {Money(x, "netTotalMajor")}"),
                "1 1000.00 855.50"),
            ("payroll/loans?pageSize=100", l => Row(l, loan.Str("id"), x =>
                $"{x.Str("staffName")}: {x.Str("description")} {Money(x, "principalAmountMajor")} {Money(x, "remainingBalanceMajor")} {x.Str("settlementMode")}"),
                "Kofi Boateng: Rent advance 500.00 500.00 ManualSettlement"));

        var dashboard = await GetAsync("dashboard");
        // pageSize=1 keeps each list small, while its totalCount gives the whole count the
        // dashboard must match.
        Assert.Equal((await GetAsync("students?pageSize=1")).GetProperty("totalCount").GetInt32(), dashboard.GetProperty("studentCount").GetInt32());
        Assert.Equal((await GetAsync("classes?pageSize=1")).GetProperty("totalCount").GetInt32(), dashboard.GetProperty("classRoomCount").GetInt32());
    }
}
