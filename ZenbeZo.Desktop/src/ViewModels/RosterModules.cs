/*
 * Builds the permission-gated navigation entries for the roster pages (marks, attendance, report
 * cards and remarks) and describes each page as a RosterSpec. A spec maps JSON roster rows to
 * columns, builds a summary line from the top-level response, and supplies the page's actions.
 * Save actions read the edited rows from the RosterViewModel and check their cells. They then add
 * an entries list to the body from v.Context() and send it through v.SendAsync. Marks and remarks
 * also get the shared approval actions, which pick row ids by status. Report card actions either
 * fetch a single download URL or start a server job and poll it.
 */
using System.Text.Json;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

public static class RosterModules
{
    /// <summary>
    /// The choices for the attendance Status column. The first one is also the value that "Mark
    /// everyone present" writes.
    /// </summary>
    private static readonly string[] AttendanceStatuses = { "Present", "Absent", "Excused" };

    /// Read a nullable number typed into a cell. Blank means none.
    private static bool TryNumber(string text, out decimal? value)
    {
        // Blank input returns true with a null value, which callers send as "no mark". A parse
        // failure also leaves value null but returns false.
        value = null;
        if (string.IsNullOrWhiteSpace(text)) return true;
        // The current culture is tried first and the invariant culture second, so "7,5" in a
        // comma-decimal culture and "7.5" both give 7.5. Thousands separators are not allowed. In
        // an en-US culture, "1,5" fails both attempts instead of being read as 15.
        if (decimal.TryParse(text.Trim(), System.Globalization.NumberStyles.Number & ~System.Globalization.NumberStyles.AllowThousands,
            System.Globalization.CultureInfo.CurrentCulture, out var d)
            || decimal.TryParse(text.Trim(), System.Globalization.NumberStyles.Number & ~System.Globalization.NumberStyles.AllowThousands,
            System.Globalization.CultureInfo.InvariantCulture, out d))
        { value = d; return true; }
        // False tells the caller the cell is not a number, and the whole save is then stopped.
        return false;
    }

    private static string Num(JsonElement e, string name)
    {
        // A missing property or a non-number such as JSON null gives an empty cell, not "0".
        if (!e.TryGetProperty(name, out var v) || v.ValueKind != JsonValueKind.Number) return "";
        // Shows up to two decimals with no trailing zeros, so 12.50 shows as "12.5" and 7 as "7".
        // It uses the current culture, so TryNumber's first attempt can read the text back.
        return v.GetDecimal().ToString("0.##", System.Globalization.CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Items are yielded lazily, in this order. Each lambda builds a new RosterViewModel only when
    /// the entry is opened, so every visit starts with a fresh page.
    /// </summary>
    public static IEnumerable<NavItem> For(MainViewModel main)
    {
        if (main.Me.Can("assessments.view"))
            yield return new NavItem("Marks", () => new RosterViewModel(main, Marks(main)));
        if (main.Me.Can("attendance.view"))
            yield return new NavItem("Attendance", () => new RosterViewModel(main, Attendance(main)));
        // Report cards really come off an approved assessment, so a user who
        // cannot see assessments has no business with the page either.
        if (main.Me.Can("assessments.view"))
            yield return new NavItem("Report cards", () => new RosterViewModel(main, ReportCards()));
        if (main.Me.Can("remarks.view"))
            yield return new NavItem("Remarks", () => new RosterViewModel(main, Remarks(main)));
    }

    /// Report card generation. It is asynchronous server-side, so the action polls the job.
    private static RosterSpec ReportCards() => new()
    {
        Title = "Report cards",
        Lead = "Choose the year, term and class. Open one student's report card, or make the whole class in one file. Only approved marks and remarks appear.",
        RosterPath = "/remarks/roster",
        Columns = new(new RosterCol[]
        {
            new("Student", e => J.Str(e, "fullName"), CellKind.ReadOnly, Star: 3) { Student = true, Sub = e => J.Str(e, "admissionNumber") },
            new("Remarks", e => J.Str(e, "status"), CellKind.ReadOnly),
        }),
        Summary = top => $"{J.Int(top, "totalStudents"):N0} students in this class.",
        Actions = v => new[]
        {
            new ModuleAction("Open the selected student's report card", false, async _ =>
            {
                // Acts on the row picked in the list, not on the rows that have been edited.
                var row = v.Selected;
                if (row is null) { v.Error = "Choose a student in the list first."; return; }
                v.Error = "";
                // The URL combines the row's studentId with the chosen term. The server replies
                // with a downloadUrl rather than the file itself.
                var r = await v.Api.GetAsync(v.School($"/students/{J.Id(row.Json, "studentId")}/report-card?termId={v.Term!.Id}"));
                if (!r.Ok) { v.Error = r.Problems; return; }
                // The saved file is named from the row's string form.
                await v.SaveAndOpenAsync(J.Str(r.Data, "downloadUrl"), $"Report card {row}.pdf");
            }),
            new ModuleAction("Make report cards for the whole class", false, async _ =>
            {
                // The class job needs all three choices, unlike the single-student action, which
                // only uses the term.
                if (v.Class is null || v.Year is null || v.Term is null)
                { v.Error = "Choose the year, term and class first."; return; }
                v.Error = "";
                v.Notice = "Making the report cards. This can take a minute.";
                // Starting the job only queues it. The reply carries a jobId that the loop below
                // uses for polling.
                var started = await v.Api.PostAsync(v.School($"/classes/{v.Class.Id}/report-cards/jobs?academicYearId={v.Year.Id}&termId={v.Term.Id}"));
                if (!started.Ok) { v.Notice = ""; v.Error = started.Problems; return; }
                // This id goes into every status request.
                var jobId = J.Str(started.Data, "jobId");
                // Check until it is ready. A few minutes is plenty for one class.
                for (var attempt = 0; attempt < 240; attempt++)
                {
                    // Each pass asks the job endpoint for its current state. A failed request
                    // stops polling at once.
                    var status = await v.Api.GetAsync(v.School($"/classes/{v.Class.Id}/report-cards/jobs/{jobId}"));
                    if (!status.Ok) { v.Notice = ""; v.Error = status.Problems; return; }
                    var state = J.Str(status.Data, "status");
                    if (state == "Ready")
                    {
                        // notReady is counted only when it is an array. A missing or non-array
                        // value counts as zero left out.
                        var missed = status.Data.TryGetProperty("notReady", out var got) && got.ValueKind == JsonValueKind.Array ? got.GetArrayLength() : 0;
                        v.Notice = missed == 0
                            ? "The report cards are ready."
                            : $"The report cards are ready. {missed:N0} students were left out because their marks or remarks are not approved yet.";
                        await v.SaveAndOpenAsync(J.Str(status.Data, "downloadUrl"), $"Report cards {v.Class.Name}.pdf");
                        return;
                    }
                    // The server's failureReason is shown when it is non-empty, otherwise a
                    // generic message. Any state other than Ready or Failed keeps the loop going.
                    if (state == "Failed") { v.Notice = ""; v.Error = J.Str(status.Data, "failureReason") is { Length: > 0 } why ? why : "The report cards could not be made."; return; }
                    // 240 attempts with a 500 ms pause give about two minutes of waiting, plus the
                    // time the requests take.
                    await Task.Delay(500);
                }
                // Reached only when every attempt saw a state other than Ready or Failed.
                v.Notice = ""; v.Error = "The report cards are taking too long. Try again in a moment.";
            }),
        },
    };

    private static RosterSpec Marks(MainViewModel main) => new()
    {
        Title = "Marks",
        Lead = "Enter class work and exam marks for one subject. Save, then submit for approval.",
        RosterPath = "/assessments/roster",
        NeedsSubject = true,
        Columns = new(new RosterCol[]
        {
            new("Student", e => J.Str(e, "fullName"), CellKind.ReadOnly, Star: 3) { Student = true, Sub = e => J.Str(e, "admissionNumber") },
            new("Class work", e => Num(e, "classWork")),
            new("Exam", e => Num(e, "exam")),
            new("Total", e => Num(e, "totalScore"), CellKind.ReadOnly),
            new("Status", e => J.Str(e, "status"), CellKind.ReadOnly),
        }),
        Summary = top => $"{J.Int(top, "assessedCount"):N0} of {J.Int(top, "totalStudents"):N0} students have marks. Class work is out of {Num(top, "classWorkMax")}, exam out of {Num(top, "examMax")}.",
        Actions = v => new List<ModuleAction>
        {
            new("Save marks", false, async _ =>
            {
                // Only rows in v.Changed are sent. Cells[1] is class work and Cells[2] is exam,
                // following the column order, with Student at index 0.
                var entries = new List<object>();
                foreach (var row in v.Changed)
                {
                    // One bad cell aborts the whole save before anything is sent. Blank cells pass
                    // as null.
                    if (!TryNumber(row.Cells[1], out var cw) || !TryNumber(row.Cells[2], out var ex))
                    { v.Error = $"The marks for {row} must be numbers."; return; }
                    // Rows are keyed by EnrollmentId, and cw and ex may be null for a cleared
                    // mark.
                    entries.Add(new { enrollmentId = row.EnrollmentId, classWork = cw, exam = ex });
                }
                // An empty change set makes no request.
                if (entries.Count == 0) { v.Error = "You have not changed any marks."; return; }
                // The context dictionary carries the page's current selections, and entries is
                // added alongside them.
                var body = v.Context();
                body["entries"] = entries;
                // The count in the success text is the number of rows sent, for example "3 saved."
                // for three edited students.
                await v.SendAsync(v.Api.PutAsync(v.School("/assessments/scores"), body), $"{entries.Count:N0} saved.");
            }),
        }.Concat(ApprovalActions(v, "/assessments", "assessmentId", "assessmentIds", "marks", main.Me.Can("assessments.approve"))),
    };

    private static RosterSpec Attendance(MainViewModel main) => new()
    {
        Title = "Attendance",
        Lead = "Mark each student for one day. Save, then submit the day so it counts.",
        RosterPath = "/attendance/roster",
        NeedsDate = true,
        Columns = new(new RosterCol[]
        {
            new("Student", e => J.Str(e, "fullName"), CellKind.ReadOnly, Star: 3) { Student = true, Sub = e => J.Str(e, "admissionNumber") },
            new("Status", e => J.Str(e, "status"), CellKind.Choice, AttendanceStatuses),
            new("Note", e => J.Str(e, "note"), Star: 2),
        }),
        Summary = top => $"{J.Int(top, "markedCount"):N0} of {J.Int(top, "totalStudents"):N0} marked." + (J.Bool(top, "isDaySubmitted") ? " This day has been submitted." : ""),
        Actions = v =>
        {
            // The list is built per view so that "Reopen the day" can be appended below, depending
            // on permission.
            var actions = new List<ModuleAction>
            {
                new("Mark everyone present", false, _ =>
                {
                    // Fills only the blanks, so it cannot destroy a day in
                    // progress. Nothing is saved until Save attendance runs.
                    foreach (var row in v.Rows.Where(r => string.IsNullOrEmpty(r.Cells[1])))
                        row.Cells[1] = "Present";
                    // The cells were changed in place, so the view is refreshed to show the new
                    // values.
                    v.Refresh();
                    // The action is local only and returns a finished task, because nothing is
                    // awaited.
                    v.Notice = "Everyone who was not marked is now Present. Save to keep it.";
                    return Task.CompletedTask;
                }),
                new("Save attendance", false, async _ =>
                {
                    // Edited rows with a blank status are skipped, so clearing a status is never
                    // sent. Notes are trimmed, and a blank note becomes null.
                    var entries = v.Changed.Where(r => !string.IsNullOrEmpty(r.Cells[1]))
                        .Select(r => new { enrollmentId = r.EnrollmentId, status = r.Cells[1], note = string.IsNullOrWhiteSpace(r.Cells[2]) ? null : r.Cells[2].Trim() })
                        .ToList();
                    // No qualifying rows means no request.
                    if (entries.Count == 0) { v.Error = "You have not changed any attendance."; return; }
                    var body = v.Context();
                    body["entries"] = entries;
                    await v.SendAsync(v.Api.PutAsync(v.School("/attendance/mark"), body), $"{entries.Count:N0} saved.");
                }),
                new("Submit the day", false, async _ =>
                {
                    // Unsaved edits block submission, so the submitted day matches what the server
                    // holds.
                    if (v.Changed.Any()) { v.Error = "Save your changes first, then submit the day."; return; }
                    // Declining the dialog ends the action without a request.
                    if (!v.Confirm("Submit this day?", "Once submitted, the day can only be changed by someone who manages attendance.", "Submit")) return;
                    await v.SendAsync(v.Api.PostAsync(v.School("/attendance/submit"), v.Context()), "The day was submitted.");
                }),
            };
            // Only users with attendance.manage get the reopen action.
            if (main.Me.Can("attendance.manage"))
                actions.Add(new("Reopen the day", false, async _ =>
                {
                    // Reopening also asks for confirmation first.
                    if (!v.Confirm("Reopen this day?", "It can then be marked again and must be submitted again.", "Reopen")) return;
                    await v.SendAsync(v.Api.PostAsync(v.School("/attendance/unsubmit"), v.Context()), "The day was reopened.");
                }));
            return actions;
        },
    };

    /// <summary>
    /// The report card page reuses this module's roster path, so both pages list the same rows.
    /// </summary>
    private static RosterSpec Remarks(MainViewModel main) => new()
    {
        Title = "Remarks",
        Lead = "Conduct, interest, attitude and the teacher's remarks for each student this term. Save, then submit for approval.",
        RosterPath = "/remarks/roster",
        Columns = new(new RosterCol[]
        {
            new("Student", e => J.Str(e, "fullName"), CellKind.ReadOnly, Star: 3) { Student = true, Sub = e => J.Str(e, "admissionNumber") },
            new("Conduct", e => J.Str(e, "conduct")),
            new("Interest", e => J.Str(e, "interest")),
            new("Attitude", e => J.Str(e, "attitude")),
            new("Teacher's remarks", e => J.Str(e, "teachersRemarks"), Star: 3),
            new("Days present", e => Num(e, "daysPresent")),
            new("Status", e => J.Str(e, "status"), CellKind.ReadOnly),
        }),
        Summary = top => $"{J.Int(top, "completedCount"):N0} of {J.Int(top, "totalStudents"):N0} students have remarks."
            + (top.TryGetProperty("totalSchoolDays", out var days) && days.ValueKind == JsonValueKind.Number ? $" The term has {days.GetInt32()} school days." : ""),
        Actions = v => new List<ModuleAction>
        {
            new("Save remarks", false, async _ =>
            {
                // Columns 1 to 4 are free text and column 5 is days present, following the column
                // order.
                var entries = new List<object>();
                foreach (var row in v.Changed)
                {
                    // TryNumber accepts decimals and blanks, and a blank is sent as null.
                    if (!TryNumber(row.Cells[5], out var days))
                    { v.Error = $"Days present for {row} must be a whole number."; return; }
                    // A local helper that trims each text cell and turns blank cells into null.
                    string? Text(int i) => string.IsNullOrWhiteSpace(row.Cells[i]) ? null : row.Cells[i].Trim();
                    // The cast drops any fraction, so 4.7 is sent as 4.
                    entries.Add(new { enrollmentId = row.EnrollmentId, conduct = Text(1), interest = Text(2), attitude = Text(3), teachersRemarks = Text(4), daysPresent = days is null ? (int?)null : (int)days.Value });
                }
                // Nothing changed means no request.
                if (entries.Count == 0) { v.Error = "You have not changed any remarks."; return; }
                var body = v.Context();
                body["entries"] = entries;
                // Saving sends the same entries shape whether a row is new or edited.
                await v.SendAsync(v.Api.PutAsync(v.School("/remarks"), body), $"{entries.Count:N0} saved.");
            }),
        }.Concat(ApprovalActions(v, "/remarks", "remarkId", "remarkIds", "remarks", main.Me.Can("remarks.approve"))),
    };

    /// The approval buttons, shared by every module that carries a status.
    private static IEnumerable<ModuleAction> ApprovalActions(RosterViewModel v, string path, string idProperty, string idsName, string plural, bool canApprove)
    {
        // Collects ids from every row with a matching status, not just the selected row. Rows with
        // an empty id under idProperty are skipped. For example, rows with statuses Draft, Draft
        // and Submitted, where one Draft has no id, give one id for "Draft".
        IEnumerable<Guid> Selected(params string[] statuses)
            => v.Rows.Where(r => statuses.Contains(r.Status) && J.Id(r.Json, idProperty) != Guid.Empty).Select(r => J.Id(r.Json, idProperty));

        // Submit is always offered. The other three actions follow only when canApprove is true.
        yield return new ModuleAction("Submit for approval", false, async _ =>
        {
            // Unsaved edits are refused, so the statuses being read match the server.
            if (v.Changed.Any()) { v.Error = "Save your changes first, then submit."; return; }
            // Both new drafts and returned entries can be submitted.
            var ids = Selected("Draft", "Returned").ToList();
            if (ids.Count == 0) { v.Error = $"There are no {plural} waiting to be submitted."; return; }
            // The ids are posted under the module's own property name, such as assessmentIds or
            // remarkIds.
            await v.SendAsync(v.Api.PostAsync(v.School($"{path}/submit"), new Dictionary<string, object?> { [idsName] = ids }), $"{ids.Count:N0} submitted for approval.");
        });
        // Without approval rights, the enumeration ends after Submit.
        if (!canApprove) yield break;
        yield return new ModuleAction("Approve", false, async _ =>
        {
            // Only entries waiting in Submitted can be approved.
            var ids = Selected("Submitted").ToList();
            // The message uses the module's plural word, such as marks or remarks.
            if (ids.Count == 0) { v.Error = $"There are no submitted {plural} to approve."; return; }
            // The dialog shows the count, and declining sends nothing.
            if (!v.Confirm($"Approve {ids.Count:N0} {plural}?", "Approved entries can no longer be changed, except by sending them back.", "Approve")) return;
            await v.SendAsync(v.Api.PostAsync(v.School($"{path}/approve"), new Dictionary<string, object?> { [idsName] = ids }), $"{ids.Count:N0} approved.");
        });
        yield return new ModuleAction("Send back", false, async _ =>
        {
            // Send back works on the same Submitted set as Approve.
            var ids = Selected("Submitted").ToList();
            if (ids.Count == 0) { v.Error = $"There are no submitted {plural} to send back."; return; }
            // A cancelled reason prompt stops the action. Otherwise the reason is posted with the
            // ids.
            if (!v.AskReason("Send back for correction", $"The teacher sees your reason. {ids.Count:N0} {plural} will be sent back.", out var reason)) return;
            await v.SendAsync(v.Api.PostAsync(v.School($"{path}/return"), new Dictionary<string, object?> { [idsName] = ids, ["reason"] = reason }), $"{ids.Count:N0} sent back.");
        });
        yield return new ModuleAction("Close", false, async _ =>
        {
            // Only Approved entries can be closed.
            var ids = Selected("Approved").ToList();
            if (ids.Count == 0) { v.Error = $"There are no approved {plural} to close."; return; }
            // Closing moves the entries to their final state for the term, and declining sends
            // nothing.
            if (!v.Confirm($"Close {ids.Count:N0} {plural}?", "Closed entries are final for the term and appear on report cards.", "Close")) return;
            await v.SendAsync(v.Api.PostAsync(v.School($"{path}/close"), new Dictionary<string, object?> { [idsName] = ids }), $"{ids.Count:N0} closed.");
        });
    }
}
