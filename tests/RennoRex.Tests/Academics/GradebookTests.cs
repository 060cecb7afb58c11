/*
 * Drives the school desk's term workflows end to end against the shared AcademicsApp fixture. Each
 * test builds its own class of same-surname students keyed by first name, moves attendance,
 * scores, remarks, exam candidates or certificates through their states, checks refusals with
 * RefusedAsync, and reads results back from rosters, PDF text or a zip. ReportedClassAsync builds
 * on ClassAsync and ApprovedRemarksAsync to give a class ready for report cards. Because every
 * test here shares the fixture, each uses its own class, and the one school-wide setting changed
 * is restored in a finally block.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using static RennoRex.Tests.Academics.AcademicsApp;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Academics;

/// <summary>The school desk's term work: attendance, scores, remarks, report cards, exam candidates and certificates.</summary>
public class GradebookTests(AcademicsApp app) : IClassFixture<AcademicsApp>
{
    /// <summary>A class taking both subjects, with a student for each first name; the enrolment ids by first name.</summary>
    private async Task<(Guid ClassId, Dictionary<string, JsonElement> Students, Dictionary<string, Guid> Enrolments)> ClassAsync(string name, params string[] firstNames)
    {
        // Each class takes both fixture subjects so scores can be entered in either, and every
        // student shares one surname so rows can be keyed by first name.
        var classId = await app.AddClassAsync(name, [app.Maths, app.English]);
        var students = new Dictionary<string, JsonElement>();
        foreach (var first in firstNames) students[first] = await app.AddStudentAsync(classId, first, "Tetteh");
        // The first word of studentName is the key; two students with the same first name would
        // make ToDictionary throw.
        var enrolments = (await app.EnrolmentsAsync(classId)).ToDictionary(e => Str(e, "studentName").Split(' ')[0], e => Id(e));
        return (classId, students, enrolments);
    }

    /// <summary>
    /// Sorting by first name keeps the text fixed whatever order the roster returns, so it can be
    /// compared with one expected string.
    /// </summary>
    private static string Statuses(Dictionary<string, JsonElement> rows) =>
        string.Join(", ", rows.OrderBy(r => r.Key).Select(r => $"{r.Key} {Str(r.Value, "status")}"));

    [Fact]
    public async Task Attendance_is_marked_submitted_locked_unsubmitted_and_counted_in_the_term_summary()
    {
        // Trace: yesterday the first student is Present and the second Excused, giving
        // upsertedCount 2; today both are Present and the day is submitted, after which a new mark
        // is refused. Unsubmitting reopens the day and the second mark becomes Absent, so the
        // summaries read (2, 0, 0) and (0, 1, 1).
        var (classId, _, enrolments) = await ClassAsync("Attendance class", "Ama", "Kofi");
        // Dates are taken relative to the UTC date at run time rather than fixed on the calendar.
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        // Submit and unsubmit name a class day by year, class, term and date only, without
        // entries.
        object Day(DateOnly date) => new { academicYearId = app.AcademicYearId, classRoomId = classId, termId = app.TermId, date };
        object Marks(DateOnly date, string ama, string kofi) => new
        {
            academicYearId = app.AcademicYearId, classRoomId = classId, termId = app.TermId, date,
            entries = new[] { new { enrollmentId = enrolments["Ama"], status = ama, note = "" }, new { enrollmentId = enrolments["Kofi"], status = kofi, note = "Sick" } },
        };

        Assert.Equal(2, (await app.PutAsync("attendance/mark", Marks(today.AddDays(-1), "Present", "Excused"))).GetProperty("upsertedCount").GetInt32());
        await app.PutAsync("attendance/mark", Marks(today, "Present", "Present"));
        Assert.Equal(HttpStatusCode.NoContent, (await app.Admin.PostAsJsonAsync(app.School("attendance/submit"), Day(today))).StatusCode);
        // Changing a mark on a submitted day is refused with 400 and a message about the
        // submission.
        Assert.Contains("already been submitted", await RefusedAsync(await app.Admin.PutAsJsonAsync(app.School("attendance/mark"), Marks(today, "Present", "Absent"))));
        var roster = await app.GetAsync($"attendance/roster?academicYearId={app.AcademicYearId}&classRoomId={classId}&termId={app.TermId}&date={today:yyyy-MM-dd}");
        Assert.True(roster.GetProperty("isDaySubmitted").GetBoolean());
        Assert.Equal((2, 2), (roster.GetProperty("markedCount").GetInt32(), roster.GetProperty("totalStudents").GetInt32()));
        // After submission every roster row is locked, and both students count as marked.
        Assert.All(roster.GetProperty("students").GetProperty("items").EnumerateArray(), r => Assert.True(r.GetProperty("isLocked").GetBoolean()));

        Assert.Equal(HttpStatusCode.NoContent, (await app.Admin.PostAsJsonAsync(app.School("attendance/unsubmit"), Day(today))).StatusCode);
        // The same date is marked again; the summaries below show it replaced the day's earlier
        // Present rather than adding a third day.
        await app.PutAsync("attendance/mark", Marks(today, "Present", "Absent"));

        // Returns days present, absent and excused for one student over the fixture's term.
        async Task<(int, int, int)> SummaryAsync(string name)
        {
            var summary = await app.GetAsync($"attendance/students/{enrolments[name]}/terms/{app.TermId}/summary");
            return (summary.GetProperty("daysPresent").GetInt32(), summary.GetProperty("daysAbsent").GetInt32(), summary.GetProperty("daysExcused").GetInt32());
        }
        Assert.Equal((2, 0, 0), await SummaryAsync("Ama"));
        Assert.Equal((0, 1, 1), await SummaryAsync("Kofi"));
    }

    [Fact]
    public async Task Scores_are_entered_within_the_weights_submitted_returned_resubmitted_approved_and_closed()
    {
        // With weights 30/70 an exam of 75 is refused. Totals are class work plus exam: 24 + 60 =
        // 84, 20 + 35 = 55, and 15 with no exam. The third student cannot be submitted without an
        // exam; the other two are submitted, the second is returned, re-scored 20 + 45 = 65 and
        // resubmitted, both are approved, then the first is closed.
        var (classId, _, enrolments) = await ClassAsync("Scores class", "Ama", "Kofi", "Yaw");
        // ClassWork and Exam are nullable so an entry can leave one score out, which is sent as
        // null.
        object Scores(params (string Name, decimal? ClassWork, decimal? Exam)[] entries) => new
        {
            academicYearId = app.AcademicYearId, classRoomId = classId, subjectId = app.Maths, termId = app.TermId,
            entries = entries.Select(e => new { enrollmentId = enrolments[e.Name], classWork = e.ClassWork, exam = e.Exam }),
        };

        Assert.Contains("Exam score 75 exceeds the maximum of 70", await RefusedAsync(await app.Admin.PutAsJsonAsync(app.School("assessments/scores"), Scores(("Ama", 24, 75)))));
        Assert.Equal(3, (await app.PutAsync("assessments/scores", Scores(("Ama", 24, 60), ("Kofi", 20, 35), ("Yaw", 15, null)))).GetProperty("savedCount").GetInt32());
        var rows = await app.ScoresAsync(classId, app.Maths);
        Assert.Equal((84m, 55m, 15m), (rows["Ama"].GetProperty("totalScore").GetDecimal(), rows["Kofi"].GetProperty("totalScore").GetDecimal(), rows["Yaw"].GetProperty("totalScore").GetDecimal()));
        // Row reads ids from the roster fetched right after saving; later steps reuse them, so
        // re-saving a returned score must keep its assessment id.
        Guid Row(string name) => rows[name].GetProperty("assessmentId").GetGuid();

        Assert.Contains("both a class-work and an exam score", await RefusedAsync(await app.Admin.PostAsJsonAsync(app.School("assessments/submit"), new { assessmentIds = new[] { Row("Yaw") } })));
        Assert.Equal(2, (await app.PostAsync("assessments/submit", new { assessmentIds = new[] { Row("Ama"), Row("Kofi") } })).GetProperty("updated").GetInt32());
        await app.PostAsync("assessments/return", new { assessmentIds = new[] { Row("Kofi") }, reason = "Check the exam mark" });
        Assert.Equal("Check the exam mark", Str((await app.ScoresAsync(classId, app.Maths))["Kofi"], "returnedReason"));
        await app.PutAsync("assessments/scores", Scores(("Kofi", 20, 45)));
        await app.PostAsync("assessments/submit", new { assessmentIds = new[] { Row("Kofi") } });
        Assert.Equal(2, (await app.PostAsync("assessments/approve", new { assessmentIds = new[] { Row("Ama"), Row("Kofi") } })).GetProperty("approved").GetInt32());
        await app.PostAsync("assessments/close", new { assessmentIds = new[] { Row("Ama") } });

        // Returning an approved score is refused; it has to be unapproved first, as the next test
        // shows.
        Assert.Contains("Approved assessments are locked", await RefusedAsync(await app.Admin.PostAsJsonAsync(app.School("assessments/return"), new { assessmentIds = new[] { Row("Kofi") }, reason = "x" })));
        rows = await app.ScoresAsync(classId, app.Maths);
        Assert.Equal("Ama Closed, Kofi Approved, Yaw Draft", Statuses(rows));
        Assert.Equal(65m, rows["Kofi"].GetProperty("totalScore").GetDecimal());
        Assert.True(rows["Kofi"].GetProperty("isLocked").GetBoolean());
        Assert.True(rows["Ama"].GetProperty("isClosed").GetBoolean());
    }

    [Fact]
    public async Task An_approved_score_and_remark_are_unapproved_returned_and_corrected()
    {
        // Scores of 10 + 20 and 25 + 60 are saved, submitted and approved for two students before
        // any correction.
        var (classId, _, enrolments) = await ClassAsync("Unapprove class", "Esi", "Kojo");
        var scores = await app.ApprovedScoresAsync(classId, app.Maths, (enrolments["Esi"], 10, 20), (enrolments["Kojo"], 25, 60));
        // The roster is read again to pick the first student's assessment id by name, since the
        // helper's list follows roster order.
        var esi = (await app.ScoresAsync(classId, app.Maths))["Esi"].GetProperty("assessmentId").GetGuid();

        Assert.Contains("Approved assessments are locked", await RefusedAsync(await app.Admin.PostAsJsonAsync(app.School("assessments/return"), new { assessmentIds = new[] { esi }, reason = "Typo" })));
        // Unapproving the first score succeeds; the pair is then refused as a whole, because the
        // first is no longer approved, and the second keeps its Approved status.
        Assert.Equal(1, (await app.PostAsync("assessments/unapprove", new { assessmentIds = new[] { esi } })).GetProperty("unapproved").GetInt32());
        Assert.Contains("Only approved", await RefusedAsync(await app.Admin.PostAsJsonAsync(app.School("assessments/unapprove"), new { assessmentIds = scores })));
        await app.PostAsync("assessments/return", new { assessmentIds = new[] { esi }, reason = "Typo" });
        // A returned score can be saved again: 28 + 62 gives 90, and saving leaves the status at
        // Returned.
        await app.PutAsync("assessments/scores", new
        {
            academicYearId = app.AcademicYearId, classRoomId = classId, subjectId = app.Maths, termId = app.TermId,
            entries = new[] { new { enrollmentId = enrolments["Esi"], classWork = 28m, exam = 62m } },
        });
        var rows = await app.ScoresAsync(classId, app.Maths);
        Assert.Equal("Esi Returned, Kojo Approved", Statuses(rows));
        Assert.Equal(90m, rows["Esi"].GetProperty("totalScore").GetDecimal());

        // Remarks follow the same path: an approved remark is unapproved, then returned with a
        // reason, after which it is no longer locked.
        var remark = (await ApprovedRemarksAsync(classId, enrolments, "Esi"))["Esi"];
        Assert.Equal(1, (await app.PostAsync("remarks/unapprove", new { remarkIds = new[] { remark } })).GetProperty("unapproved").GetInt32());
        await app.PostAsync("remarks/return", new { remarkIds = new[] { remark }, reason = "Too short" });
        var remarks = await RemarksAsync(classId);
        Assert.Equal(("Returned", "Too short", false), (Str(remarks["Esi"], "status"), Str(remarks["Esi"], "returnedReason"), remarks["Esi"].GetProperty("isLocked").GetBoolean()));
    }

    /// <summary>
    /// Rows are keyed by first name the same way as ScoresAsync.
    /// </summary>
    private async Task<Dictionary<string, JsonElement>> RemarksAsync(Guid classId) =>
        (await app.GetAsync($"remarks/roster?academicYearId={app.AcademicYearId}&classRoomId={classId}&termId={app.TermId}"))
            .GetProperty("students").GetProperty("items").EnumerateArray().ToDictionary(r => r.GetProperty("fullName").GetString()!.Split(", ")[1]);

    /// <summary>Remarks saved, submitted and approved for the named students; the remark ids by first name.</summary>
    private async Task<Dictionary<string, Guid>> ApprovedRemarksAsync(Guid classId, Dictionary<string, Guid> enrolments, params string[] names)
    {
        // Every named student gets the same conduct, interest and attitude, a remark naming them
        // and 58 days present.
        await app.PutAsync("remarks", new
        {
            academicYearId = app.AcademicYearId, classRoomId = classId, termId = app.TermId,
            entries = names.Select(n => new { enrollmentId = enrolments[n], conduct = "Polite", interest = "Drama", attitude = "Eager", teachersRemarks = $"{n} works hard.", daysPresent = 58 }),
        });
        // Ids are kept only for the named students, so others in the class are left out of
        // submission and approval.
        var ids = (await RemarksAsync(classId)).Where(r => names.Contains(r.Key)).ToDictionary(r => r.Key, r => r.Value.GetProperty("remarkId").GetGuid());
        await app.PostAsync("remarks/submit", new { remarkIds = ids.Values });
        await app.PostAsync("remarks/approve", new { remarkIds = ids.Values });
        return ids;
    }

    [Fact]
    public async Task Remarks_are_entered_submitted_returned_approved_and_closed()
    {
        // The second entry's conduct has spaces around it and its interest is empty; the roster
        // shows the conduct trimmed and the interest stored as null. The third student gets no
        // remark, so after approval and closing 2 of 3 count as completed.
        var (classId, _, enrolments) = await ClassAsync("Remarks class", "Adwoa", "Kwame", "Nii");
        // daysPresent is cast to int? in both elements so the implicitly typed array has one
        // anonymous type and the second can hold null.
        var entries = new[]
        {
            new { enrollmentId = enrolments["Adwoa"], conduct = "Polite", interest = "Music", attitude = "Eager", teachersRemarks = "A fine term.", daysPresent = (int?)60 },
            new { enrollmentId = enrolments["Kwame"], conduct = " Calm ", interest = "", attitude = "", teachersRemarks = "Talks a lot.", daysPresent = (int?)null },
        };

        Assert.Equal(2, (await app.PutAsync("remarks", new { academicYearId = app.AcademicYearId, classRoomId = classId, termId = app.TermId, entries })).GetProperty("saved").GetInt32());
        var rows = await RemarksAsync(classId);
        Assert.Equal(("Calm", JsonValueKind.Null, 60), (Str(rows["Kwame"], "conduct"), rows["Kwame"].GetProperty("interest").ValueKind, rows["Adwoa"].GetProperty("daysPresent").GetInt32()));
        Guid Remark(string name) => rows[name].GetProperty("remarkId").GetGuid();
        var ids = new[] { Remark("Adwoa"), Remark("Kwame") };

        Assert.Equal(2, (await app.PostAsync("remarks/submit", new { remarkIds = ids })).GetProperty("submitted").GetInt32());
        await app.PostAsync("remarks/return", new { remarkIds = new[] { Remark("Kwame") }, reason = "Say something kind" });
        Assert.Equal("Say something kind", Str((await RemarksAsync(classId))["Kwame"], "returnedReason"));
        // A with-expression copies the second entry with new remark text, which the final roster
        // shows.
        await app.PutAsync("remarks", new { academicYearId = app.AcademicYearId, classRoomId = classId, termId = app.TermId, entries = new[] { entries[1] with { teachersRemarks = "A lively member of the class." } } });
        await app.PostAsync("remarks/submit", new { remarkIds = new[] { Remark("Kwame") } });
        Assert.Equal(2, (await app.PostAsync("remarks/approve", new { remarkIds = ids })).GetProperty("approved").GetInt32());
        Assert.Equal(1, (await app.PostAsync("remarks/close", new { remarkIds = new[] { Remark("Adwoa") } })).GetProperty("closed").GetInt32());

        var roster = await app.GetAsync($"remarks/roster?academicYearId={app.AcademicYearId}&classRoomId={classId}&termId={app.TermId}");
        Assert.Equal((2, 3), (roster.GetProperty("completedCount").GetInt32(), roster.GetProperty("totalStudents").GetInt32()));
        rows = await RemarksAsync(classId);
        Assert.Equal("Adwoa Closed, Kwame Approved, Nii Draft", Statuses(rows));
        Assert.Equal("A lively member of the class.", Str(rows["Kwame"], "teachersRemarks"));
    }

    [Fact]
    public async Task A_student_listed_twice_in_one_remarks_save_gets_one_remark_with_the_last_text()
    {
        var (classId, _, enrolments) = await ClassAsync("Twice class", "Yayra");
        // Both entries carry the same enrolment; the save must keep one remark holding the later
        // text.
        var entries = new[] { "First words.", "Last words." }.Select(text => new { enrollmentId = enrolments["Yayra"], teachersRemarks = text });

        await app.PutAsync("remarks", new { academicYearId = app.AcademicYearId, classRoomId = classId, termId = app.TermId, entries });

        Assert.Equal("Last words.", Str((await RemarksAsync(classId))["Yayra"], "teachersRemarks"));
    }

    /// <summary>A class whose first two students have approved Maths and English scores and approved remarks; the third has none.</summary>
    private async Task<(Guid ClassId, Dictionary<string, JsonElement> Students)> ReportedClassAsync(string name)
    {
        // Trace: the first student scores 25 + 60 = 85 in Mathematics and 24 + 60 = 84 in English,
        // the second 20 + 30 = 50 and 18 + 50 = 68; the third has no scores or remark.
        var (classId, students, enrolments) = await ClassAsync(name, "Abla", "Edem", "Selasi");
        await app.ApprovedScoresAsync(classId, app.Maths, (enrolments["Abla"], 25, 60), (enrolments["Edem"], 20, 30));
        await app.ApprovedScoresAsync(classId, app.English, (enrolments["Abla"], 24, 60), (enrolments["Edem"], 18, 50));
        await ApprovedRemarksAsync(classId, enrolments, "Abla", "Edem");
        return (classId, students);
    }

    [Fact]
    public async Task A_students_report_card_shows_the_graded_scores_remarks_and_class_position()
    {
        var (_, students) = await ReportedClassAsync("Report class");

        // The report-card answer is passed to DownloadAsync, and the result is read as PDF text.
        var edem = await PdfTextAsync(await app.DownloadAsync(await app.GetAsync($"students/{Id(students["Edem"])}/report-card?termId={app.TermId}")));

        Assert.Contains("EDEM TETTEH", edem);
        // Each subject line prints class work, exam, total and grade; in these tests 50 grades C,
        // 68 B and 85 A.
        Assert.Contains("Mathematics 20.0 30.0 50.0 C", edem);
        Assert.Contains("English Language 18.0 50.0 68.0 B", edem);
        Assert.Contains("Edem works hard.", edem);
        // Position 2 of 2: the second student's totals are below the first's, and the student
        // without approved scores is not counted.
        Assert.Contains("POSITION 2 out of 2", edem);
        // Only the refusal text is checked for the student with no approved scores, not the status
        // code.
        Assert.Contains("No approved assessment", await (await app.Admin.GetAsync(app.School($"students/{Id(students["Selasi"])}/report-card?termId={app.TermId}"))).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Class_report_cards_are_made_by_a_background_job_for_the_students_that_are_ready()
    {
        var (classId, _) = await ReportedClassAsync("Class report class");

        // Starting the job posts no body; the answer already holds a status and the job id.
        var job = await ReadAsync(await app.Admin.PostAsync(app.School($"classes/{classId}/report-cards/jobs?academicYearId={app.AcademicYearId}&termId={app.TermId}"), null));
        var status = job;
        // Polls every half second up to 120 times, about a minute, stopping at Ready or Failed; a
        // job still running after that fails the Ready assertion below.
        for (var i = 0; i < 120 && Str(status, "status") is not ("Ready" or "Failed"); i++)
        {
            await Task.Delay(500);
            status = await app.GetAsync($"classes/{classId}/report-cards/jobs/{job.GetProperty("jobId")}");
        }

        Assert.Equal("Ready", Str(status, "status"));
        // Three students in the class, two included; the third is listed alone under notReady.
        Assert.Equal((3, 2), (status.GetProperty("totalStudents").GetInt32(), status.GetProperty("includedCount").GetInt32()));
        Assert.Contains("Selasi", Assert.Single(status.GetProperty("notReady").EnumerateArray()).ToString());
        var text = await PdfTextAsync(await app.DownloadAsync(status));
        Assert.Contains("ABLA TETTEH", text);
        Assert.Contains("Mathematics 25.0 60.0 85.0 A", text);
        Assert.Contains("EDEM TETTEH", text);
        // Names print upper-cased in the heading, so this checks the left-out student is absent
        // from the PDF.
        Assert.DoesNotContain("SELASI", text);
    }

    [Fact]
    public async Task The_class_position_is_left_off_report_cards_when_the_school_hides_it()
    {
        var (_, students) = await ReportedClassAsync("Hidden position class");
        var path = $"students/{Id(students["Abla"])}/report-card?termId={app.TermId}";
        Assert.Contains("POSITION 1 out of 2", await PdfTextAsync(await app.DownloadAsync(await app.GetAsync(path))));

        // The setting is school-wide on a shared fixture, so the finally block turns it back on
        // even when an assertion fails, keeping the other report-card tests seeing POSITION.
        await app.PutAsync("report-card-settings", new { showPositionOnReportCard = false });
        try
        {
            Assert.False((await app.GetAsync("report-card-settings")).GetProperty("showPositionOnReportCard").GetBoolean());
            var hidden = await PdfTextAsync(await app.DownloadAsync(await app.GetAsync(path)));
            Assert.DoesNotContain("POSITION", hidden);
            Assert.Contains("Mathematics 25.0 60.0 85.0 A", hidden);
        }
        finally
        {
            await app.PutAsync("report-card-settings", new { showPositionOnReportCard = true });
        }
    }

    [Fact]
    public async Task A_students_assessment_history_lists_only_approved_scores_with_their_grades()
    {
        var (classId, students, enrolments) = await ClassAsync("History class", "Dede");
        // Mathematics is approved at 25 + 60 = 85, while English is only saved at 10 + 20 and
        // never submitted, so the history lists one row with grade A and remark Excellent.
        await app.ApprovedScoresAsync(classId, app.Maths, (enrolments["Dede"], 25, 60));
        await app.PutAsync("assessments/scores", new
        {
            academicYearId = app.AcademicYearId, classRoomId = classId, subjectId = app.English, termId = app.TermId,
            entries = new[] { new { enrollmentId = enrolments["Dede"], classWork = 10m, exam = 20m } },
        });

        var history = await app.GetAsync($"students/{Id(students["Dede"])}/assessments?academicYearId={app.AcademicYearId}");

        var row = Assert.Single(history.GetProperty("items").EnumerateArray());
        Assert.Equal(("Mathematics", 85m, "A", "Excellent", "Term 1"),
            (Str(row, "subjectName"), row.GetProperty("totalScore").GetDecimal(), Str(row, "grade"), Str(row, "gradeRemark"), Str(row, "termName")));
    }

    /// <summary>
    /// One page of up to 100 candidates for the class in the fixture's year.
    /// </summary>
    private async Task<List<JsonElement>> CandidatesAsync(Guid classId) =>
        (await app.GetAsync($"exam-candidates?classRoomId={classId}&academicYearId={app.AcademicYearId}&pageSize=100")).GetProperty("items").EnumerateArray().ToList();

    /// <summary>Subjects registered and an index number given, then confirmed.</summary>
    private async Task<JsonElement> ConfirmedAsync(JsonElement candidate, string indexNumber)
    {
        // Subjects are set before the index number, and confirmation comes last; its JSON answer
        // is returned.
        await app.PutAsync($"exam-candidates/{Id(candidate)}/subjects", new { coreSubjectIds = new[] { app.Maths }, electiveSubjectIds = new[] { app.English } });
        await app.PutAsync($"exam-candidates/{Id(candidate)}/index-number", new { indexNumber, notes = "Centre 12" });
        return await app.PostAsync($"exam-candidates/{Id(candidate)}/confirm");
    }

    [Fact]
    public async Task Exam_candidates_are_marked_registered_given_index_numbers_confirmed_and_removed()
    {
        // Trace: all three students are marked as draft candidates, one is deleted, one is
        // confirmed with an index number and another only gets subjects, which leaves it
        // Submitted. Reusing the confirmed index number is refused, as is changing a confirmed
        // candidate's subjects.
        var (classId, _, _) = await ClassAsync("JHS 3 " + app.Tag, "Akos", "Bright", "Comfort");

        var marked = await app.PostAsync("exam-candidates/bulk-mark", new { classRoomId = classId, academicYearId = app.AcademicYearId });
        Assert.Equal((3, 0), (marked.GetProperty("created").GetInt32(), marked.GetProperty("alreadyMarked").GetInt32()));
        var byName = (await CandidatesAsync(classId)).ToDictionary(c => Str(c, "studentName").Split(' ')[0]);
        Assert.All(byName.Values, c => Assert.Equal("Draft", Str(c, "registrationStatus")));

        Assert.Equal(HttpStatusCode.NoContent, (await app.Admin.DeleteAsync(app.School($"exam-candidates/{Id(byName["Comfort"])}"))).StatusCode);
        // The index number is a fixed prefix plus the first three characters of the fixture's Tag.
        var confirmed = await ConfirmedAsync(byName["Akos"], "0101010" + app.Tag[..3]);
        await app.PutAsync($"exam-candidates/{Id(byName["Bright"])}/subjects", new { coreSubjectIds = new[] { app.Maths }, electiveSubjectIds = Array.Empty<Guid>() });
        Assert.Contains("already assigned", await RefusedAsync(await app.Admin.PutAsJsonAsync(app.School($"exam-candidates/{Id(byName["Bright"])}/index-number"), new { indexNumber = "0101010" + app.Tag[..3] })));
        Assert.Contains("locked", await RefusedAsync(await app.Admin.PutAsJsonAsync(app.School($"exam-candidates/{Id(byName["Akos"])}/subjects"), new { coreSubjectIds = new[] { app.English } })));

        Assert.Equal(("Confirmed", "0101010" + app.Tag[..3], true), (Str(confirmed, "registrationStatus"), Str(confirmed, "indexNumber"), confirmed.GetProperty("slipAvailable").GetBoolean()));
        Assert.Equal(["Mathematics"], confirmed.GetProperty("coreSubjects").EnumerateArray().Select(s => Str(s, "subjectName")));
        Assert.Equal(["Akos Confirmed", "Bright Submitted"], (await CandidatesAsync(classId)).Select(c => $"{Str(c, "studentName").Split(' ')[0]} {Str(c, "registrationStatus")}").Order());
        // Confirming creates a certificate record, whose id comes in the answer and which is
        // already approved.
        var slip = await app.GetAsync($"certificates/{confirmed.GetProperty("certificateId")}");
        Assert.Equal(("Bece", "Approved"), (Str(slip, "type"), Str(slip, "status")));
    }

    [Fact]
    public async Task Registration_slips_and_the_class_list_are_printed_for_exam_candidates()
    {
        var (classId, _, _) = await ClassAsync("JHS 3 slips " + app.Tag, "Dzifa", "Elikem", "Fafa");
        await app.PostAsync("exam-candidates/bulk-mark", new { classRoomId = classId, academicYearId = app.AcademicYearId });
        var byName = (await CandidatesAsync(classId)).ToDictionary(c => Str(c, "studentName").Split(' ')[0]);
        // Two of the three candidates are confirmed; the third stays unconfirmed.
        var dzifa = await ConfirmedAsync(byName["Dzifa"], "2020001" + app.Tag[..3]);
        var elikem = await ConfirmedAsync(byName["Elikem"], "2020002" + app.Tag[..3]);

        var slip = await PdfTextAsync(await app.DownloadAsync(await app.GetAsync($"exam-candidates/{Id(dzifa)}/download")));
        var list = await PdfTextAsync(await app.BytesAsync($"exam-candidates/class-list?classRoomId={classId}&academicYearId={app.AcademicYearId}"));
        // All three ids are sent for the bulk download, but only the two confirmed candidates'
        // slips appear; the third is left out rather than refused.
        var slips = await PdfTextAsync(await app.BytesAsync($"exam-candidates/bulk-download?ids={Id(dzifa)}&ids={Id(elikem)}&ids={Id(byName["Fafa"])}"));

        Assert.Contains("2020001" + app.Tag[..3], slip);
        Assert.Contains("Dzifa Tetteh", slip);
        Assert.Contains("Mathematics", slip);
        Assert.Contains("3 candidate(s)", list);
        Assert.Contains("2020002" + app.Tag[..3], list);
        Assert.Contains("Fafa Tetteh", list);
        // The class list includes every candidate, the unconfirmed one shown as Pending.
        Assert.Contains("Pending", list);
        Assert.Contains("2020001" + app.Tag[..3], slips);
        Assert.Contains("2020002" + app.Tag[..3], slips);
        Assert.DoesNotContain("Fafa", slips);
    }

    /// <summary>
    /// A certificate body with one signatory; the title is the only part the tests vary.
    /// </summary>
    private object Certificate(Guid studentId, string title) => new
    {
        studentId, type = "AcademicExcellence", title, achievementText = "for coming first in Mathematics.", academicYearId = app.AcademicYearId,
        termId = app.TermId, paperSize = "A4", signatory1Name = "Mrs Adjoa Boateng", signatory1Title = "Head Teacher",
    };

    [Fact]
    public async Task A_certificate_is_previewed_created_returned_edited_approved_and_printed()
    {
        var (_, students, _) = await ClassAsync("Certificate class", "Gifty");
        var gifty = Id(students["Gifty"]);

        // Preview is a POST that answers with PDF bytes at once; the PDF is marked PREVIEW and
        // shows the title upper-cased.
        var preview = await PdfTextAsync(await ReadBytesAsync(await app.Admin.PostAsJsonAsync(app.School("certificates/preview"), new
        {
            studentId = gifty, type = "AcademicExcellence", title = "Best in Maths", achievementText = "for coming first in Mathematics.", academicYearId = app.AcademicYearId, paperSize = "A4",
        })));
        Assert.Contains("PREVIEW", preview);
        Assert.Contains("BEST IN MATHS", preview);
        Assert.Contains("Gifty Tetteh", preview);

        // Trace: a new certificate starts as Submitted, is returned with a reason, becomes
        // Submitted again when edited, and refuses edits once approved; the final PDF shows the
        // edited title, its certificate number and the signatory, and no preview mark.
        var created = await app.PostAsync("certificates", Certificate(gifty, "Best in Maths"));
        Assert.Equal("Submitted", Str(created, "status"));
        await app.PostAsync($"certificates/{Id(created)}/return", new { reason = "Spell the subject out" });
        // The certificate is fetched twice, once for each field compared.
        Assert.Equal(("Returned", "Spell the subject out"), (Str(await app.GetAsync($"certificates/{Id(created)}"), "status"), Str(await app.GetAsync($"certificates/{Id(created)}"), "returnedReason")));
        var edited = await app.PutAsync($"certificates/{Id(created)}", Certificate(gifty, "Best in Mathematics"));
        Assert.Equal("Submitted", Str(edited, "status"));
        var approved = await app.PostAsync($"certificates/{Id(created)}/approve");

        Assert.Equal("Approved", Str(approved, "status"));
        Assert.Contains("can no longer be edited", await RefusedAsync(await app.Admin.PutAsJsonAsync(app.School($"certificates/{Id(created)}"), Certificate(gifty, "Changed"))));
        var pdf = await PdfTextAsync(await app.DownloadAsync(await app.GetAsync($"certificates/{Id(created)}/download")));
        Assert.Contains("BEST IN MATHEMATICS", pdf);
        Assert.Contains($"CERTIFICATE NO. {Str(approved, "certificateNumber")}", pdf);
        Assert.Contains("Mrs Adjoa Boateng", pdf);
        Assert.DoesNotContain("PREVIEW", pdf);
    }

    private static async Task<byte[]> ReadBytesAsync(HttpResponseMessage response)
    {
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode}: {await response.Content.ReadAsStringAsync()}");
        return await response.Content.ReadAsByteArrayAsync();
    }

    [Fact]
    public async Task Certificates_are_made_for_several_students_as_a_batch_submitted_approved_together_and_listed()
    {
        var (_, students, _) = await ClassAsync("Batch certificate class", "Hawa", "Issah", "Jemima");

        // Bulk creation makes one certificate per student under one batch id; submitting the batch
        // updates all three, and they are then approved together by id.
        var batch = await app.PostAsync("certificates/bulk", new
        {
            studentIds = students.Values.Select(Id), type = "Attendance", title = "Perfect Attendance", achievementText = "for being present every day.", academicYearId = app.AcademicYearId, paperSize = "A5",
        });
        var batchId = batch.GetProperty("batchId").GetGuid();
        var ids = batch.GetProperty("certificates").EnumerateArray().Select(Id).ToList();
        Assert.Equal(3, ids.Count);
        Assert.Equal(3, (await app.PostAsync($"certificates/batches/{batchId}/submit")).GetProperty("updated").GetInt32());
        Assert.Equal(3, (await app.PostAsync("certificates/approve-bulk", new { certificateIds = ids })).GetProperty("approved").GetInt32());

        // Filtering by batch and Approved status lists the three, each with a distinct certificate
        // number.
        var listed = (await app.GetAsync($"certificates?batchId={batchId}&status=Approved")).GetProperty("items").EnumerateArray().ToList();
        Assert.Equal(["Hawa Tetteh", "Issah Tetteh", "Jemima Tetteh"], listed.Select(c => Str(c, "studentName")).Order());
        Assert.Equal(3, listed.Select(c => Str(c, "certificateNumber")).Distinct().Count());
        var jemima = listed.Single(c => Str(c, "studentName") == "Jemima Tetteh");
        var pdf = await PdfTextAsync(await app.DownloadAsync(await app.GetAsync($"certificates/{Id(jemima)}/download")));
        Assert.Contains("PERFECT ATTENDANCE", pdf);
        Assert.Contains("Jemima Tetteh", pdf);
        Assert.Contains(Str(jemima, "certificateNumber"), pdf);
    }

    [Fact]
    public async Task A_students_approved_certificates_are_downloaded_as_one_zip()
    {
        var (_, students, _) = await ClassAsync("Zip class", "Kukua");
        var kukua = Id(students["Kukua"]);
        // Two certificates are created and approved and a third left unapproved, so the zip holds
        // two entries named by title and certificate number, and the profile counts two approved
        // certificates.
        var first = await app.PostAsync($"certificates/{Id(await app.PostAsync("certificates", Certificate(kukua, "Best in Maths")))}/approve");
        var second = await app.PostAsync($"certificates/{Id(await app.PostAsync("certificates", Certificate(kukua, "Neatest Books")))}/approve");
        await app.PostAsync("certificates", Certificate(kukua, "Not yet approved"));

        // Disposing the archive also disposes the MemoryStream it wraps.
        using var zip = new ZipArchive(new MemoryStream(await app.BytesAsync($"students/{kukua}/certificates/download")));

        Assert.Equal(new[] { $"Best in Maths - {Str(first, "certificateNumber")}.pdf", $"Neatest Books - {Str(second, "certificateNumber")}.pdf" },
            zip.Entries.Select(e => e.FullName).Order());
        using var entry = new MemoryStream();
        // GetEntry returns null for a missing name, so a missing entry throws here.
        await zip.GetEntry($"Neatest Books - {Str(second, "certificateNumber")}.pdf")!.Open().CopyToAsync(entry);
        Assert.Contains("NEATEST BOOKS", await PdfTextAsync(entry.ToArray()));
        Assert.Equal(2, (await app.GetAsync($"students/{kukua}/profile")).GetProperty("approvedCertCount").GetInt32());
    }
}
