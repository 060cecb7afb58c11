/*
 * Drives the school timetable and the BECE practice-question bank over HTTP against the shared
 * AcademicsApp fixture, checking the JSON, status codes and PDF text that come back. The private
 * helpers build on one another in order: NewStructureAsync makes a period group,
 * TimetabledClassAsync puts a class on it with a teacher per subject, and SavedTimetableAsync
 * saves two lessons for that class. Names carry app.Tag, so each test finds its own records among
 * those other tests leave in the same fixture. The practice-question tests switch the bank on,
 * queue the AI reply for a topic, then generate, and check that drafts stay hidden from schools
 * until published.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using static RennoRex.Tests.Academics.AcademicsApp;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Academics;

/// <summary>Class timetables from period structures to the printed grid and a teacher's week; and the BECE practice questions.</summary>
public class TimetableTests(AcademicsApp app) : IClassFixture<AcademicsApp>
{
    /// <summary>
    /// Every teacher gets the surname Agyeman, so the assertions expect names such as "Yaw
    /// Agyeman".
    /// </summary>
    private Task<JsonElement> NewTeacherAsync(string firstName) => app.AddStaffAsync(firstName, "Agyeman");

    /// <summary>A structure of two lessons around a break.</summary>
    private async Task<(Guid Group, Guid First, Guid Break, Guid Second)> NewStructureAsync(string name)
    {
        var group = Id(await app.PostAsync("timetable/period-groups", new { name = name + " " + app.Tag }));
        // The local function captures the new group's id, so every period is posted into that
        // group.
        async Task<Guid> Period(string periodName, string start, string end, int order, bool teaching) =>
            Id(await app.PostAsync($"timetable/period-groups/{group}/periods", new { name = periodName, startTime = start, endTime = end, order, isTeachingPeriod = teaching }));
        // The awaits run left to right, so the periods are made in the order 1, 2, 3, and their
        // times follow each other. The middle period is the non-teaching break from 08:45 to
        // 09:15.
        return (group, await Period("Lesson 1", "08:00", "08:45", 1, true), await Period("Break", "08:45", "09:15", 2, false), await Period("Lesson 2", "09:15", "10:00", 3, true));
    }

    /// <summary>A class on the structure with Maths taught by one teacher and English by another; its class-subject ids by subject name.</summary>
    private async Task<(Guid ClassId, Dictionary<string, Guid> Subjects)> TimetabledClassAsync(string name, Guid group, JsonElement mathsTeacher, JsonElement englishTeacher)
    {
        // The class starts with only Maths and English, so the subject lookup below holds exactly
        // those two names.
        var classId = await app.AddClassAsync(name + " " + app.Tag, [app.Maths, app.English]);
        // The class must be put on the structure before lessons can be placed in its periods;
        // success is a bare 204.
        Assert.Equal(HttpStatusCode.NoContent, (await app.Admin.PutAsJsonAsync(app.School($"timetable/classes/{classId}/period-group"), new { timetablePeriodGroupId = group })).StatusCode);
        // Keyed by subjectName; ToDictionary throws if a name repeats, so each subject may appear
        // on the class only once.
        var subjects = (await app.GetAsync($"timetable/classes/{classId}/subjects")).EnumerateArray().ToDictionary(s => Str(s, "subjectName"), s => s.GetProperty("classSubjectId").GetGuid());
        await app.PutAsync($"timetable/subjects/{subjects["Mathematics"]}/teacher", new { teacherId = Id(mathsTeacher) });
        await app.PutAsync($"timetable/subjects/{subjects["English Language"]}/teacher", new { teacherId = Id(englishTeacher) });
        return (classId, subjects);
    }

    /// <summary>
    /// Day numbers run from 1 for Monday, as the printed grid and the teacher's week show. The room
    /// label is optional and is sent as null when not given.
    /// </summary>
    private static object Slot(int day, Guid period, Guid classSubject, string? room = null) =>
        new { dayOfWeek = day, timetablePeriodId = period, classSubjectId = classSubject, roomLabel = room };

    [Fact]
    public async Task Period_structures_and_their_periods_are_made_edited_listed_and_deleted()
    {
        // Only the break's id is kept, because it is the one period that gets edited.
        var (group, _, pause, _) = await NewStructureAsync("Morning");

        await app.PutAsync($"timetable/period-groups/{group}", new { name = "Morning session " + app.Tag });
        // The break now ends at 09:30 while Lesson 2 still starts at 09:15. The listing below
        // shows that the overlap is stored as sent.
        await app.PutAsync($"timetable/periods/{pause}", new { name = "Long break", startTime = "08:45", endTime = "09:30", order = 2, isTeachingPeriod = false });
        var extra = Id(await app.PostAsync($"timetable/period-groups/{group}/periods", new { name = "Lesson 3", startTime = "09:30", endTime = "10:15", order = 4, isTeachingPeriod = true }));
        // Lesson 3 is made and deleted again, so the listing must show only the original three
        // periods.
        Assert.Equal(HttpStatusCode.NoContent, (await app.Admin.DeleteAsync(app.School($"timetable/periods/{extra}"))).StatusCode);

        var periods = (await app.GetAsync($"timetable/period-groups/{group}/periods")).EnumerateArray()
            .Select(p => $"{Str(p, "order")} {Str(p, "name")} {Str(p, "startTime")}-{Str(p, "endTime")} {p.GetProperty("isTeachingPeriod").GetBoolean()}").ToList();
        // Times come back with seconds, and the list is ordered by the order field.
        Assert.Equal(["1 Lesson 1 08:00:00-08:45:00 True", "2 Long break 08:45:00-09:30:00 False", "3 Lesson 2 09:15:00-10:00:00 True"], periods);
        var classId = await app.AddClassAsync("Structured class " + app.Tag);
        // Putting one class on the structure is what makes classRoomCount 1 and blocks the delete
        // below.
        await ReadAsync(await app.Admin.PutAsJsonAsync(app.School($"timetable/classes/{classId}/period-group"), new { timetablePeriodGroupId = group }));
        var listed = (await app.GetAsync("timetable/period-groups")).EnumerateArray().Single(g => Id(g) == group);
        Assert.Equal(("Morning session " + app.Tag, 1), (Str(listed, "name"), listed.GetProperty("classRoomCount").GetInt32()));
        // A structure still used by a class is refused, with a message naming the reason.
        Assert.Contains("still use this period structure", await RefusedAsync(await app.Admin.DeleteAsync(app.School($"timetable/period-groups/{group}"))));

        // A structure no class uses deletes cleanly and drops out of the list.
        var (unused, _, _, _) = await NewStructureAsync("Unused");
        Assert.Equal(HttpStatusCode.NoContent, (await app.Admin.DeleteAsync(app.School($"timetable/period-groups/{unused}"))).StatusCode);
        Assert.DoesNotContain((await app.GetAsync("timetable/period-groups")).EnumerateArray(), g => Id(g) == unused);
    }

    [Fact]
    public async Task A_class_is_given_a_period_structure_a_teacher_for_each_subject_and_weekly_lessons()
    {
        var (group, _, _, _) = await NewStructureAsync("Assigned");
        var kwaku = await NewTeacherAsync("Kwaku");
        var (classId, subjects) = await TimetabledClassAsync("Assigned class", group, kwaku, kwaku);

        // The reply is the subject row, so it carries the teacher's name as well as the new count.
        var weekly = await app.PutAsync($"timetable/subjects/{subjects["Mathematics"]}/weekly-frequency", new { weeklyFrequency = 4 });

        Assert.Equal(("Kwaku Agyeman", 4), (Str(weekly, "teacherName"), weekly.GetProperty("weeklyFrequency").GetInt32()));
        Assert.Equal(group, (await app.GetAsync($"timetable/classes/{classId}/period-group")).GetProperty("periodGroupId").GetGuid());
        var read = (await app.GetAsync($"timetable/classes/{classId}/subjects")).EnumerateArray()
            .Select(s => $"{Str(s, "subjectName")} {Str(s, "teacherName")} {s.GetProperty("weeklyFrequency").GetInt32()}").Order();
        // English was never set and reads 1, the count a subject has until it is changed.
        Assert.Equal(["English Language Kwaku Agyeman 1", "Mathematics Kwaku Agyeman 4"], read);
        // 21 is one above the accepted range of 1 to 20 and is refused.
        Assert.Contains("between 1 and 20", await RefusedAsync(await app.Admin.PutAsJsonAsync(app.School($"timetable/subjects/{subjects["Mathematics"]}/weekly-frequency"), new { weeklyFrequency = 21 })));
    }

    [Fact]
    public async Task A_timetable_is_generated_saved_checked_for_teacher_clashes_and_copied_to_the_next_term()
    {
        var (group, _, pause, _) = await NewStructureAsync("Generated");
        var (maths, english) = (await NewTeacherAsync("Yaw"), await NewTeacherAsync("Efo"));
        // Both classes share the same two teachers, so a lesson of class B placed on class A's
        // Maths slot clashes.
        var (classA, a) = await TimetabledClassAsync("Class A", group, maths, english);
        var (classB, b) = await TimetabledClassAsync("Class B", group, maths, english);
        // 5 Maths plus 3 English lessons give the 8 lessons checked below.
        await app.PutAsync($"timetable/subjects/{a["Mathematics"]}/weekly-frequency", new { weeklyFrequency = 5 });
        await app.PutAsync($"timetable/subjects/{a["English Language"]}/weekly-frequency", new { weeklyFrequency = 3 });

        var generated = await app.PostAsync($"timetable/classes/{classA}/generate", new { termId = app.TermId });
        var slots = generated.GetProperty("slots").EnumerateArray().ToList();
        // No shortfalls means the generator found a place for every weekly lesson.
        Assert.Empty(generated.GetProperty("shortfalls").EnumerateArray());
        Assert.Equal((8, 5, 3), (slots.Count, slots.Count(s => Str(s, "subjectName") == "Mathematics"), slots.Count(s => Str(s, "subjectName") == "English Language")));
        // Lessons go only into teaching periods, never into the break.
        Assert.DoesNotContain(slots, s => s.GetProperty("timetablePeriodId").GetGuid() == pause);
        // 8 distinct day and period pairs for 8 slots means no slot holds two lessons.
        Assert.Equal(8, slots.Select(s => (s.GetProperty("dayOfWeek").GetInt32(), s.GetProperty("timetablePeriodId").GetGuid())).Distinct().Count());

        var saved = await app.PutAsync($"timetable/classes/{classA}", new
        {
            termId = app.TermId,
            slots = slots.Select(s => Slot(s.GetProperty("dayOfWeek").GetInt32(), s.GetProperty("timetablePeriodId").GetGuid(), s.GetProperty("classSubjectId").GetGuid(), "Room 1")),
        });
        Assert.Equal(8, saved.GetArrayLength());
        Assert.Equal(8, (await app.GetAsync($"timetable/classes/{classA}?termId={app.TermId}")).GetArrayLength());
        // Generating again counts the saved lessons: every subject has its weekly count, so nothing is added.
        var again = await app.PostAsync($"timetable/classes/{classA}/generate", new { termId = app.TermId });
        // Re-running the generator still returns the 8 saved lessons and reports no shortfall.
        Assert.Equal((8, 0), (again.GetProperty("slots").GetArrayLength(), again.GetProperty("shortfalls").GetArrayLength()));

        var mathsSlot = slots.First(s => Str(s, "subjectName") == "Mathematics");
        var (day, period) = (mathsSlot.GetProperty("dayOfWeek").GetInt32(), mathsSlot.GetProperty("timetablePeriodId").GetGuid());
        // The clash check only reports; it saves nothing, which is why the save below is refused
        // separately.
        var clashes = await app.PostAsync($"timetable/classes/{classB}/clashes", new { termId = app.TermId, slots = new[] { Slot(day, period, b["Mathematics"]) } });
        var clash = Assert.Single(clashes.EnumerateArray());
        Assert.Equal($"Yaw Agyeman is already teaching Class A {app.Tag} at this time.", Str(clash, "message"));
        // Saving the same clashing slot is refused with the clash message.
        Assert.Contains("already teaching", await RefusedAsync(await app.Admin.PutAsJsonAsync(app.School($"timetable/classes/{classB}"), new { termId = app.TermId, slots = new[] { Slot(day, period, b["Mathematics"]) } })));
        // A lesson on the break is refused even without any teacher clash.
        Assert.Contains("non-teaching period", await RefusedAsync(await app.Admin.PutAsJsonAsync(app.School($"timetable/classes/{classB}"), new { termId = app.TermId, slots = new[] { Slot(1, pause, b["English Language"]) } })));

        // The copy targets the second term; it comes back with no unresolved slots, since both
        // terms use the same periods.
        var copied = await app.PostAsync($"timetable/classes/{classA}/copy", new { sourceTermId = app.TermId, destinationTermId = app.TermIds[1] });
        var copies = copied.GetProperty("slots").EnumerateArray().ToList();
        Assert.Empty(copied.GetProperty("unresolved").EnumerateArray());
        Assert.All(copies, s => Assert.True(s.GetProperty("isCopied").GetBoolean()));
        // Rows are flattened to text and sorted, so the comparison ignores the order the server
        // returns them in.
        string Grid(IEnumerable<JsonElement> list) => string.Join(", ", list.Select(s => $"{Str(s, "dayOfWeek")} {Str(s, "periodName")} {Str(s, "subjectName")} {Str(s, "roomLabel")}").Order());
        Assert.Equal(Grid(saved.EnumerateArray()), Grid(copies));
    }

    /// <summary>Maths on Monday's first lesson and English on Tuesday's second, saved for a class of the structure.</summary>
    private async Task<(Guid ClassId, JsonElement Teacher)> SavedTimetableAsync(string name)
    {
        var (group, first, _, second) = await NewStructureAsync(name);
        // One teacher teaches both subjects, so their week holds both saved lessons.
        var teacher = await NewTeacherAsync(name);
        var (classId, subjects) = await TimetabledClassAsync(name + " class", group, teacher, teacher);
        // Maths goes on Monday's first lesson in the Lab, English on Tuesday's second lesson with
        // no room.
        await app.PutAsync($"timetable/classes/{classId}", new
        {
            termId = app.TermId, slots = new[] { Slot(1, first, subjects["Mathematics"], "Lab"), Slot(2, second, subjects["English Language"]) },
        });
        return (classId, teacher);
    }

    [Fact]
    public async Task A_class_timetable_is_printed_as_a_grid()
    {
        var (classId, _) = await SavedTimetableAsync("Printed");

        var text = await PdfTextAsync(await app.BytesAsync($"timetable/classes/{classId}/pdf?termId={app.TermId}"));

        // The PDF prints the title in capitals, so the expected text is uppercased too.
        Assert.Contains(("Timetable - Printed class " + app.Tag).ToUpperInvariant(), text);
        Assert.Contains("Term 1", text);
        Assert.Contains("Monday", text);
        Assert.Contains("Lesson 1", text);
        // The break is printed as a row of the grid even though no lesson is placed in it.
        Assert.Contains("Break", text);
        Assert.Contains("Mathematics", text);
        Assert.Contains("English Language", text);
        Assert.Contains("Printed Agyeman", text);
        Assert.Contains("Lab", text);
    }

    [Fact]
    public async Task A_teacher_signed_in_with_their_invitation_sees_their_week()
    {
        var (_, teacher) = await SavedTimetableAsync("Scheduled");
        var email = Str(teacher, "email");
        // The invitation grants only timetable.view, which is enough for the teacher to read their
        // own schedule.
        await app.PostAsync($"users/invite/staff/{Id(teacher)}", new { role = "Member", permissions = new[] { "timetable.view" } });
        var temporary = Outside.ValueAfter(await Outside.MailAsync(email, "Invitation to"), "Temporary password:");
        var client = await app.SignInAsync(email, temporary);
        // The temporary password is changed first; the schedule is read only after the change.
        await ReadAsync(await client.PutAsJsonAsync(app.School("auth/password-change"), new { currentPassword = temporary, newPassword = "T3acher!Pass", confirmPassword = "T3acher!Pass" }));

        var week = (await ReadAsync(await client.GetAsync(app.School($"timetable/my-schedule?termId={app.TermId}")))).EnumerateArray()
            .Select(e => $"{Str(e, "dayOfWeek")} {Str(e, "periodName")} {Str(e, "startTime")} {Str(e, "className")} {Str(e, "subjectName")}").ToList();

        // The week lists the two lessons, Monday first and then Tuesday, with each period's start
        // time.
        Assert.Equal([$"1 Lesson 1 08:00:00 Scheduled class {app.Tag} Mathematics", $"2 Lesson 2 09:15:00 Scheduled class {app.Tag} English Language"], week);
        // The admin account has no staff record, so asking for its own schedule is refused.
        Assert.Contains("isn't linked to a staff record", await RefusedAsync(await app.Admin.GetAsync(app.School($"timetable/my-schedule?termId={app.TermId}"))));
    }

    // ── Practice questions ──────────────────────────────────────────────────────────────────

    /// <summary>Multiple-choice questions drafted by the AI (the stand-in answers with the JSON left for the topic).</summary>
    private async Task<List<JsonElement>> GeneratedAsync(string topic)
    {
        // The question bank is switched on platform-wide through an app-information key before
        // anything is generated.
        await ReadAsync(await app.Platform.PutAsJsonAsync("/platform/app-information", new { key = "BeceQuestionBankEnabled", value = "true" }));
        // The queued reply is keyed by topic and wrapped in a json code fence. The second
        // question's option "9 " carries a trailing space.
        await Outside.LeaveAiReplyAsync(topic, "```json\n" + JsonSerializer.Serialize(new[]
        {
            new { questionText = $"What is 7 x 8? ({topic})", options = new[] { "54", "56", "58", "64" }, correctAnswer = "56", markingGuide = (string?)null },
            new { questionText = $"What is 81 / 9? ({topic})", options = new[] { "7", "8", "9 ", "10" }, correctAnswer = "9", markingGuide = (string?)null },
        }) + "\n```");
        // Two multiple-choice questions are asked for, one for each entry in the queued reply.
        var made = await ReadAsync(await app.Platform.PostAsJsonAsync("/platform/practice-questions/generate", new
        {
            subject = "Mathematics", level = "Jhs3", topic, type = "MultipleChoice", count = 2,
        }));
        return made.EnumerateArray().ToList();
    }

    [Fact]
    public async Task Practice_questions_are_drafted_by_the_AI_and_kept_as_drafts()
    {
        var topic = "Times tables " + app.Tag;

        var made = await GeneratedAsync(topic);

        // Both questions come back as drafts with all four options.
        Assert.Equal([($"What is 7 x 8? ({topic})", "Draft", 4), ($"What is 81 / 9? ({topic})", "Draft", 4)],
            made.Select(q => (Str(q, "questionText"), Str(q, "status"), q.GetProperty("options").GetArrayLength())));
        var kept = (await ReadAsync(await app.Platform.GetAsync($"/platform/practice-questions?topic={Uri.EscapeDataString(topic)}"))).GetProperty("items").EnumerateArray()
            .OrderBy(q => Str(q, "questionText")).ToList();
        Assert.Equal([$"What is 7 x 8? ({topic})", $"What is 81 / 9? ({topic})"], kept.Select(q => Str(q, "questionText")));
        Assert.All(kept, q => Assert.Equal(("Draft", "Jhs3", "Mathematics", true), (Str(q, "status"), Str(q, "level"), Str(q, "subject"), q.GetProperty("isAiGenerated").GetBoolean())));
        Assert.Equal(("56", "54|56|58|64"), (Str(kept[0], "correctAnswer"), string.Join("|", kept[0].GetProperty("options").EnumerateArray().Select(o => o.GetString()))));
        // The stored option reads "9", so the trailing space from the AI reply is trimmed on save.
        Assert.Equal("7|8|9|10", string.Join("|", kept[1].GetProperty("options").EnumerateArray().Select(o => o.GetString())));
        // Schools' own listing shows nothing while the questions are still drafts.
        Assert.Empty((await app.GetAsync($"practice-questions?topic={Uri.EscapeDataString(topic)}")).GetProperty("items").EnumerateArray());
    }

    [Fact]
    public async Task Published_practice_questions_are_browsed_by_schools_and_printed_as_a_worksheet_and_answer_key()
    {
        var topic = "Division " + app.Tag;
        var ids = (await GeneratedAsync(topic)).Select(Id).ToList();
        // Publishing both questions at once is what makes them visible to schools.
        await ReadAsync(await app.Platform.PostAsJsonAsync("/platform/practice-questions/bulk-publish", new { ids }));

        var browsed = (await app.GetAsync($"practice-questions?topic={Uri.EscapeDataString(topic)}&level=Jhs3")).GetProperty("items").EnumerateArray().ToList();
        // The ids go as repeated ids= parameters, one per question.
        var query = string.Join("&", ids.Select(id => $"ids={id}"));
        var worksheet = await PdfTextAsync(await app.BytesAsync($"practice-questions/worksheet-pdf?{query}"));
        var answers = await PdfTextAsync(await app.BytesAsync($"practice-questions/answer-key-pdf?{query}"));

        Assert.Equal(ids.Order(), browsed.Select(Id).Order());
        Assert.All(browsed, q => Assert.Equal("Published", Str(q, "status")));
        Assert.Contains($"What is 7 x 8? ({topic})", worksheet);
        Assert.Contains($"What is 81 / 9? ({topic})", worksheet);
        // On the worksheet the options are lettered A to D in the order they were given.
        Assert.Contains("A) 54 B) 56 C) 58 D) 64", worksheet);
        Assert.DoesNotContain("FOR TEACHER USE ONLY", worksheet);
        Assert.Contains("FOR TEACHER USE ONLY", answers);
        // The answer key shows only the correct option with its letter: B for 56 and C for 9, but
        // no wrong option such as A) 54.
        Assert.Contains("B) 56", answers);
        Assert.Contains("C) 9", answers);
        Assert.DoesNotContain("A) 54", answers);
    }
}
