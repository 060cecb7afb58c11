/*
 * Integration tests that drive the school API through the fixture's admin and platform clients and
 * check classes, subjects, academic years, terms, enrolments, assessment weights and grading
 * systems. Each test creates its own rows, mostly with names ending in app.Tag, then reads them
 * back through detail, list or select endpoints to show that what a write returned was actually
 * stored. Refusals are checked by sending a raw request through app.Admin and matching a fragment
 * of the message that RefusedAsync returns. All tests share one AcademicsApp fixture, and several
 * make a new current year, so none of them caches which year is current.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using static RennoRex.Tests.Academics.AcademicsApp;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Academics;

/// <summary>
/// How the school's year is set up: classes, subjects, academic years and terms, enrolment and promotion,
/// assessment weights and grading systems. Several tests open a new current year, so each reads the
/// current year when it needs it.
/// </summary>
public class SchoolYearTests(AcademicsApp app) : IClassFixture<AcademicsApp>
{
    /// <summary>
    /// Fetches the academic-year select list fresh on every call; callers filter it for isCurrent
    /// because another test on the shared fixture may have switched the current year since the last
    /// read.
    /// </summary>
    private async Task<List<JsonElement>> YearsAsync() => (await app.GetAsync("academic-years/select")).EnumerateArray().ToList();

    /// <summary>
    /// Posts a one-year span named from its start, so start 2040 gives "2040/2041" with endYear
    /// 2041, and returns the new id. Passing isCurrent true makes it the school's current year,
    /// which the backfill, promotion and switching tests depend on.
    /// </summary>
    private async Task<Guid> NewYearAsync(int start, bool isCurrent) =>
        Id(await app.PostAsync("academic-years", new { name = $"{start}/{start + 1}", startYear = start, endYear = start + 1, isCurrent }));

    /// <summary>
    /// Sorts the subject names with the default string order and joins them with commas, so
    /// assertions don't depend on the order the server returns; Maths and English give "English
    /// Language, Mathematics".
    /// </summary>
    private static string Names(JsonElement subjects) =>
        string.Join(", ", subjects.EnumerateArray().Select(s => Str(s, "subjectName")).Order());

    [Fact]
    public async Task A_class_is_made_with_its_subjects_read_back_active_and_edited()
    {
        var made = await app.PostAsync("classes", new { className = "Basic 4 " + app.Tag, classCode = "B4", subjectIds = new[] { app.Maths, app.English } });

        // The create response already carries the linked subjects, their count and an active flag,
        // so this checks all three before reading anything back.
        Assert.Equal((2, "English Language, Mathematics", true), (made.GetProperty("subjectCount").GetInt32(), Names(made.GetProperty("subjects")), made.GetProperty("isActive").GetBoolean()));
        var read = await app.GetAsync($"classes/{Id(made)}");
        Assert.Equal(("B4", 2, true), (Str(read, "classCode"), read.GetProperty("subjectCount").GetInt32(), read.GetProperty("isActive").GetBoolean()));
        // The second class name differs from the first only in letter case, so this refusal shows
        // that class names are compared without regard to case.
        Assert.Contains("already exists", await RefusedAsync(await app.Admin.PostAsJsonAsync(app.School("classes"), new { className = "basic 4 " + app.Tag })));

        // The edit sends English alone, so the class's subject list is replaced and Mathematics is
        // dropped rather than kept alongside it.
        var edited = await app.PutAsync($"classes/{Id(made)}", new { className = "Basic 4A " + app.Tag, classCode = "B4A", subjectIds = new[] { app.English } });

        Assert.Equal(("Basic 4A " + app.Tag, "English Language"), (Str(edited, "className"), Names(edited.GetProperty("subjects"))));
        read = await app.GetAsync($"classes/{Id(made)}");
        Assert.Equal(("B4A", "English Language"), (Str(read, "classCode"), Names(read.GetProperty("subjects"))));
        // The select list must show the new name, not only the detail endpoint.
        Assert.Contains((await app.GetAsync("classes/select")).EnumerateArray(), c => Str(c, "className") == "Basic 4A " + app.Tag);
    }

    [Fact]
    public async Task A_subject_is_created_edited_offered_for_selection_and_deactivated()
    {
        var made = await app.PostAsync("subjects", new { subjectName = "Science " + app.Tag, subjectCode = "SCI", isCore = true });
        // A new subject is offered for selection as soon as it is created.
        Assert.Contains((await app.GetAsync("subjects/select")).EnumerateArray(), s => Id(s) == Id(made));

        var edited = await app.PutAsync($"subjects/{Id(made)}", new { subjectName = "Integrated Science " + app.Tag, subjectCode = "ISC", isCore = false, isActive = true });
        Assert.Equal(("Integrated Science " + app.Tag, "ISC", false), (Str(edited, "subjectName"), Str(edited, "subjectCode"), edited.GetProperty("isCore").GetBoolean()));
        var classId = await app.AddClassAsync("Science class " + app.Tag, [Id(made)]);
        // Filtering by the current year and a class limits the select list to that class's
        // subjects in that year; the class was made with only this subject, so exactly one name is
        // expected.
        var offered = await app.GetAsync($"subjects/select?academicYearId={(await YearsAsync()).First(y => y.GetProperty("isCurrent").GetBoolean()).GetProperty("id")}&classRoomId={classId}");
        Assert.Equal(["Integrated Science " + app.Tag], offered.EnumerateArray().Select(s => Str(s, "subjectName")));

        Assert.False((await app.PostAsync($"subjects/{Id(made)}/deactivate")).GetProperty("isActive").GetBoolean());

        // Once deactivated, the subject drops out of both the select list and the active-only
        // page.
        Assert.DoesNotContain((await app.GetAsync("subjects/select")).EnumerateArray(), s => Id(s) == Id(made));
        Assert.DoesNotContain((await app.GetAsync("subjects?activeOnly=true&pageSize=100")).GetProperty("items").EnumerateArray(), s => Id(s) == Id(made));
        // A class that names a deactivated subject is refused as invalid, so deactivation also
        // blocks new links.
        Assert.Contains("invalid", await RefusedAsync(await app.Admin.PostAsJsonAsync(app.School("classes"), new { className = "Too late " + app.Tag, subjectIds = new[] { Id(made) } })));
    }

    [Fact]
    public async Task An_academic_year_is_created_edited_listed_for_selection_and_deleted_unless_students_are_enrolled_in_it()
    {
        var year = await NewYearAsync(2040, isCurrent: false);
        // The edit moves the year's start and end as well as its name, and keeps it non-current.
        var edited = await app.PutAsync($"academic-years/{year}", new { name = "2041/2042", startYear = 2041, endYear = 2042, isCurrent = false });
        Assert.Equal(("2041/2042", 2041, false), (Str(edited, "name"), edited.GetProperty("startYear").GetInt32(), edited.GetProperty("isCurrent").GetBoolean()));
        Assert.Contains(await YearsAsync(), y => Id(y) == year && Str(y, "name") == "2041/2042");
        // Creating and editing non-current years must leave exactly one current year in the list.
        Assert.Single(await YearsAsync(), y => y.GetProperty("isCurrent").GetBoolean());

        // A second year is made only so that an enrolment can tie a student to it.
        var used = await NewYearAsync(2045, isCurrent: false);
        var student = await app.AddStudentAsync(await app.AddClassAsync("Year class " + app.Tag), "Nhyira");
        await app.PostAsync("enrollments", new { studentId = Id(student), classRoomId = student.GetProperty("currentClassId"), academicYearId = used });

        // The year with no enrolments deletes with 204 and then reads as 404, while the enrolled
        // year below is refused.
        Assert.Equal(HttpStatusCode.NoContent, (await app.Admin.DeleteAsync(app.School($"academic-years/{year}"))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await app.Admin.GetAsync(app.School($"academic-years/{year}"))).StatusCode);
        Assert.Contains("enrollments tied to it", await RefusedAsync(await app.Admin.DeleteAsync(app.School($"academic-years/{used}"))));
    }

    [Fact]
    public async Task A_new_current_year_is_backfilled_with_the_class_subjects_of_the_year_before()
    {
        // 2100 is made current first, so the class created next gets its subject links in the
        // 2100/2101 year.
        await NewYearAsync(2100, isCurrent: true);
        var classId = await app.AddClassAsync("Backfill class " + app.Tag, [app.Maths, app.English]);
        var next = await NewYearAsync(2101, isCurrent: true);
        // Once 2101 becomes current the class shows no subjects, which shows that class subject
        // links belong to a single year and are not carried over automatically.
        Assert.Equal(0, (await app.GetAsync($"classes/{classId}")).GetProperty("subjectCount").GetInt32());

        var backfilled = await app.PostAsync($"academic-years/{next}/backfill-class-subjects");

        // Backfill copies the two links from the year before and names that year in its response.
        Assert.Equal((2, "2100/2101"), (backfilled.GetProperty("classSubjectsCopied").GetInt32(), Str(backfilled, "copiedFromAcademicYearName")));
        Assert.Equal("English Language, Mathematics", Names((await app.GetAsync($"classes/{classId}")).GetProperty("subjects")));
        // A second backfill copies nothing, so links already present in the target year are not
        // duplicated.
        Assert.Equal(0, (await app.PostAsync($"academic-years/{next}/backfill-class-subjects")).GetProperty("classSubjectsCopied").GetInt32());
    }

    [Fact]
    public async Task The_terms_of_the_current_year_are_replaced()
    {
        // terms/change replaces the current year's terms with the list sent, here two semesters in
        // order 1 and 2.
        var changed = await app.PostAsync("terms/change", new { terms = new[] { new { name = "Semester 1", order = 1 }, new { name = "Semester 2", order = 2 } } });

        Assert.Equal(["Semester 1", "Semester 2"], changed.EnumerateArray().Select(t => Str(t, "name")));
        var current = (await YearsAsync()).First(y => y.GetProperty("isCurrent").GetBoolean()).GetProperty("id").GetGuid();
        Assert.All(changed.EnumerateArray(), t => Assert.Equal(current, t.GetProperty("academicYearId").GetGuid()));
        Assert.Equal(["Semester 1", "Semester 2"], (await app.GetAsync("terms/select")).EnumerateArray().Select(t => Str(t, "name")));
        var all = (await app.GetAsync("terms?pageSize=100")).GetProperty("items").EnumerateArray().ToList();
        // Every term that is not one of the new ones must now be inactive, so the replaced terms
        // are switched off rather than left running.
        Assert.All(all.Where(t => !changed.EnumerateArray().Any(c => Id(c) == Id(t))), t => Assert.False(t.GetProperty("isActive").GetBoolean()));
        // Two terms sharing order 1 are refused, so term order must be unique within a change.
        Assert.Contains("unique", await RefusedAsync(await app.Admin.PostAsJsonAsync(app.School("terms/change"), new { terms = new[] { new { name = "A", order = 1 }, new { name = "B", order = 1 } } })));
    }

    [Fact]
    public async Task The_next_academic_year_is_opened_with_new_terms_and_the_class_subjects_carried_over()
    {
        await app.AddClassAsync("Carried class " + app.Tag, [app.Maths, app.English]);
        // Totals subjectCount across the listed classes before the change, giving the number of
        // class-subject links expected to move into the new year.
        var links = (await app.GetAsync("classes?pageSize=100")).GetProperty("items").EnumerateArray().Sum(c => c.GetProperty("subjectCount").GetInt32());

        var opened = await app.PostAsync("terms/change-structure", new
        {
            academicYearStartYear = 2300, terms = new[] { new { name = "First Term", order = 1 }, new { name = "Second Term", order = 2 }, new { name = "Third Term", order = 3 } },
        });

        // Opening 2300 names the year "2300/2301" and reports one copied link for each link
        // counted above.
        Assert.Equal(("2300/2301", links), (Str(opened, "academicYearName"), opened.GetProperty("classSubjectsCopied").GetInt32()));
        Assert.Equal(["First Term", "Second Term", "Third Term"], opened.GetProperty("terms").EnumerateArray().Select(t => Str(t, "name")));
        // The newly opened year must be the only current one, and its id must match the one the
        // change returned.
        var current = Assert.Single(await YearsAsync(), y => y.GetProperty("isCurrent").GetBoolean());
        Assert.Equal((opened.GetProperty("academicYearId").GetGuid(), "2300/2301"), (Id(current), Str(current, "name")));
        // Counts taken again after the change read the new current year and must equal the earlier
        // total, showing that every link was carried over.
        Assert.Equal(links, (await app.GetAsync("classes?pageSize=100")).GetProperty("items").EnumerateArray().Sum(c => c.GetProperty("subjectCount").GetInt32()));
        // Opening the same start year a second time is refused.
        Assert.Contains("already exists", await RefusedAsync(await app.Admin.PostAsJsonAsync(app.School("terms/change-structure"), new { academicYearStartYear = 2300, terms = new[] { new { name = "T", order = 1 } } })));
    }

    [Fact]
    public async Task A_terms_attendance_settings_are_saved()
    {
        // Uses the fixture's second term, so the test needs no term of its own.
        var term = app.TermIds[1];

        var saved = await app.PutAsync($"terms/{term}/attendance-settings", new { totalSchoolDays = 64, useRemarksForAttendance = true });

        Assert.Equal((64, true), (saved.GetProperty("totalSchoolDays").GetInt32(), saved.GetProperty("useRemarksForAttendance").GetBoolean()));
        var read = (await app.GetAsync("terms?pageSize=100")).GetProperty("items").EnumerateArray().Single(t => Id(t) == term);
        Assert.Equal((64, true), (read.GetProperty("totalSchoolDays").GetInt32(), read.GetProperty("useRemarksForAttendance").GetBoolean()));
        // A body with zero school days is refused; the day count must be above zero.
        Assert.Contains("greater than zero", await RefusedAsync(await app.Admin.PutAsJsonAsync(app.School($"terms/{term}/attendance-settings"), new { totalSchoolDays = 0 })));
    }

    [Fact]
    public async Task Students_are_enrolled_moved_graduated_and_withdrawn()
    {
        var from = await app.AddClassAsync("Enrol from " + app.Tag);
        var to = await app.AddClassAsync("Enrol to " + app.Tag);
        var moved = await app.AddStudentAsync(from, "Moved");
        var graduated = await app.AddStudentAsync(from, "Graduated");
        var withdrawn = await app.AddStudentAsync(from, "Withdrawn");
        // Local helper that picks the single enrolment row belonging to the given student from
        // rows read earlier.
        Guid EnrolmentOf(List<JsonElement> rows, JsonElement student) => Id(rows.Single(e => e.GetProperty("studentId").GetGuid() == Id(student)));
        // The rows are read before any change so that their ids still refer to the original
        // enrolments in the source class.
        var rows = await app.EnrolmentsAsync(from);

        // change-class is keyed by student, while graduate and withdraw below take lists of
        // enrolment ids.
        var change = await app.PostAsync("enrollments/change-class", new { studentId = Id(moved), newClassRoomId = to });
        await app.PostAsync("enrollments/graduate", new { enrollmentIds = new[] { EnrolmentOf(rows, graduated) } });
        await app.PostAsync("enrollments/withdraw", new { enrollmentIds = new[] { EnrolmentOf(rows, withdrawn) } });

        Assert.Equal(to, change.GetProperty("enrollment").GetProperty("classRoomId").GetGuid());
        // Formats each row as name then status, sorted; the expected strings show each student's
        // full name ending in Mensah.
        string Rows(List<JsonElement> list) => string.Join(", ", list.Select(e => $"{Str(e, "studentName")} {Str(e, "status")}").Order());
        // The moved student no longer appears under the source class, so a class change moves the
        // enrolment instead of leaving a row behind.
        Assert.Equal("Graduated Mensah Graduated, Withdrawn Mensah Withdrawn", Rows(await app.EnrolmentsAsync(from)));
        Assert.Equal("Moved Mensah Active", Rows(await app.EnrolmentsAsync(to)));
        // The student profile's current class follows the class change.
        Assert.Equal(to, (await app.GetAsync($"students/{Id(moved)}/profile")).GetProperty("currentClassId").GetGuid());
        // A graduated student is refused a class change.
        Assert.Contains("can't change classes", await RefusedAsync(await app.Admin.PostAsJsonAsync(app.School("enrollments/change-class"), new { studentId = Id(graduated), newClassRoomId = to })));

        // The withdrawn student comes back another year, into the other class.
        var later = await NewYearAsync(2400, isCurrent: false);
        // A withdrawn student can enrol again in a different year and class, and the new row
        // starts Active in 2400/2401.
        var enrolled = await app.PostAsync("enrollments", new { studentId = Id(withdrawn), classRoomId = to, academicYearId = later });
        Assert.Equal(("Active", "2400/2401"), (Str(enrolled, "status"), Str(enrolled, "academicYearName")));
        // A second enrolment of the same student in the same year is refused even for a different
        // class.
        Assert.Contains("already enrolled", await RefusedAsync(await app.Admin.PostAsJsonAsync(app.School("enrollments"), new { studentId = Id(withdrawn), classRoomId = from, academicYearId = later })));
    }

    [Fact]
    public async Task A_class_is_promoted_into_the_next_current_year()
    {
        var from = await app.AddClassAsync("Promote from " + app.Tag);
        var to = await app.AddClassAsync("Promote to " + app.Tag);
        var ekua = await app.AddStudentAsync(from, "Ekua");
        await app.AddStudentAsync(from, "Kweku");
        // Both students' enrolment ids in the source class are collected before promotion.
        var enrolments = (await app.EnrolmentsAsync(from)).Select(Id).ToList();
        // 2200 is made current before promoting, and the promotion targets that year explicitly.
        var next = await NewYearAsync(2200, isCurrent: true);

        await app.PostAsync("enrollments/promote", new { enrollmentIds = enrolments, targetClassRoomId = to, targetAcademicYearId = next });

        // Every source enrolment becomes Promoted, while new Active rows appear in the target
        // class for 2200/2201.
        Assert.All(await app.EnrolmentsAsync(from), e => Assert.Equal("Promoted", Str(e, "status")));
        var promoted = await app.EnrolmentsAsync(to, next);
        Assert.Equal(["Ekua Mensah Active 2200/2201", "Kweku Mensah Active 2200/2201"], promoted.Select(e => $"{Str(e, "studentName")} {Str(e, "status")} {Str(e, "academicYearName")}").Order());
        Assert.Equal(to, (await app.GetAsync($"students/{Id(ekua)}/profile")).GetProperty("currentClassId").GetGuid());
        // Promoting the same enrolments again is refused even with a different target class.
        Assert.Contains("already been promoted", await RefusedAsync(await app.Admin.PostAsJsonAsync(app.School("enrollments/promote"), new { enrollmentIds = enrolments, targetClassRoomId = from, targetAcademicYearId = next })));
    }

    [Fact]
    public async Task The_assessment_weights_are_changed_and_totalled()
    {
        var weights = await app.PutAsync("assessment-weight", new { classScore = 40, examScore = 60 });

        // The total is the sum of the two parts, here 40 + 60 = 100.
        Assert.Equal((40m, 60m, 100m), (weights.GetProperty("classScore").GetDecimal(), weights.GetProperty("examScore").GetDecimal(), weights.GetProperty("totalScore").GetDecimal()));
        Assert.Equal(100m, (await app.GetAsync("assessment-weight")).GetProperty("totalScore").GetDecimal());
        // A class score of zero is refused; each part must be above zero.
        Assert.Contains("greater than 0", await RefusedAsync(await app.Admin.PutAsJsonAsync(app.School("assessment-weight"), new { classScore = 0, examScore = 60 })));

        var weights2 = await app.PutAsync("assessment-weight", new { classScore = 25.5m, examScore = 70 });
        // The second save returns the same id, so the single weight record is updated in place;
        // the total becomes 25.5 + 70 = 95.5, showing it need not reach 100.
        Assert.Equal((Id(weights), 95.5m), (Id(weights2), (await app.GetAsync("assessment-weight")).GetProperty("totalScore").GetDecimal()));
    }

    [Fact]
    public async Task Grading_systems_are_created_copied_from_a_template_made_default_and_deleted()
    {
        // Three bands whose upper bounds stop 0.01 below the next band's lower bound.
        var scales = new[]
        {
            new { grade = "1", minScore = 75m, maxScore = 100m, remark = "Highest", order = 1 },
            new { grade = "2", minScore = 50m, maxScore = 74.99m, remark = "Higher", order = 2 },
            new { grade = "3", minScore = 0m, maxScore = 49.99m, remark = "Lowest", order = 3 },
        };
        var custom = await app.PostAsync("grading-systems", new { name = "Three bands " + app.Tag, type = "Percentage", isDefault = false, scales });
        var spare = await app.PostAsync("grading-systems", new { name = "Spare " + app.Tag, type = "Percentage", isDefault = false, scales });
        // The template is created through the platform client at its own route, with property
        // names in Pascal case.
        var template = await ReadAsync(await app.Platform.PostAsJsonAsync("/platform/grading-system-templates", new
        {
            Name = "Pass or fail " + app.Tag, Type = "Percentage", IsDefault = false,
            Scales = new[] { new { Grade = "P", MinScore = 50m, MaxScore = 100m, Remark = "Pass", Order = 1 }, new { Grade = "F", MinScore = 0m, MaxScore = 49.99m, Remark = "Fail", Order = 2 } },
        }));
        var copied = await app.PostAsync($"grading-systems/from-template/{Id(template)}");
        // A system copied from a template keeps the template's name, is flagged isSystem, and
        // lists its grades in the order P, F.
        Assert.Equal(("Pass or fail " + app.Tag, true, "P, F"), (Str(copied, "name"), copied.GetProperty("isSystem").GetBoolean(), string.Join(", ", copied.GetProperty("scales").EnumerateArray().Select(s => Str(s, "grade")))));
        // Copying the same template a second time is refused.
        Assert.Contains("already set up", await RefusedAsync(await app.Admin.PostAsync(app.School($"grading-systems/from-template/{Id(template)}"), null)));

        Assert.True((await app.PostAsync($"grading-systems/{Id(custom)}/default")).GetProperty("isDefault").GetBoolean());
        Assert.Equal(HttpStatusCode.NoContent, (await app.Admin.DeleteAsync(app.School($"grading-systems/{Id(spare)}"))).StatusCode);

        var systems = (await app.GetAsync("grading-systems")).EnumerateArray().ToList();
        // After custom is made default it is the only default, so setting one default clears the
        // flag on any other.
        Assert.Equal([Id(custom)], systems.Where(s => s.GetProperty("isDefault").GetBoolean()).Select(Id));
        Assert.DoesNotContain(systems, s => Id(s) == Id(spare));
        // Each band is printed with the 0.## format, so 100.00 shows as "100" while 74.99 keeps
        // its decimals.
        Assert.Equal("1 75-100 Highest, 2 50-74.99 Higher, 3 0-49.99 Lowest", string.Join(", ", systems.Single(s => Id(s) == Id(custom)).GetProperty("scales").EnumerateArray()
            .OrderBy(s => s.GetProperty("order").GetInt32()).Select(s => $"{Str(s, "grade")} {s.GetProperty("minScore").GetDecimal():0.##}-{s.GetProperty("maxScore").GetDecimal():0.##} {Str(s, "remark")}")));
        // The default system cannot be deleted, and a system copied from a template cannot be
        // deleted either.
        Assert.Contains("Set another grading system as default", await RefusedAsync(await app.Admin.DeleteAsync(app.School($"grading-systems/{Id(custom)}"))));
        Assert.Contains("cannot be deleted", await RefusedAsync(await app.Admin.DeleteAsync(app.School($"grading-systems/{Id(copied)}"))));
    }

    [Fact]
    public async Task The_current_year_is_switched_back_and_forth_by_edit_and_by_the_setup_step()
    {
        // The two years are made current one after the other, so the second, 2611, ends up
        // current.
        var (first, second) = (await NewYearAsync(2610, isCurrent: true), await NewYearAsync(2611, isCurrent: true));
        foreach (var (year, start) in new[] { (first, 2610), (second, 2611) })
        {
            // Editing a year with isCurrent true switches the current year to it, leaving exactly
            // one current year.
            Assert.True((await app.PutAsync($"academic-years/{year}", new { name = $"{start}/{start + 1}", startYear = start, endYear = start + 1, isCurrent = true })).GetProperty("isCurrent").GetBoolean());
            Assert.Equal(year, Id(Assert.Single(await YearsAsync(), y => y.GetProperty("isCurrent").GetBoolean())));
        }

        foreach (var (year, start) in new[] { (first, 2610), (second, 2611) })
        {
            // The setup step is sent a name and span that match an existing year; the single
            // current id that follows is that year's, so the step makes the existing year current
            // instead of adding a new one.
            await app.PostAsync("setup/three/academic-year", new { name = $"{start}/{start + 1}", startYear = start, endYear = start + 1 });
            Assert.Equal(year, Id(Assert.Single(await YearsAsync(), y => y.GetProperty("isCurrent").GetBoolean())));
        }
    }
}
