/*
 * Extends the SchoolApp fixture with a 30/70 split between class work and exams and the ids of two
 * subjects found by name, then adds helpers that send the admin client's requests to school paths
 * and return the parsed JSON. Listing helpers key enrolments and roster rows for lookup, and
 * ApprovedScoresAsync chains save, read-back, submit and approve so a test can start from approved
 * scores.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace RennoRex.Tests.Academics;

/// <summary>
/// The school of <see cref="SchoolApp"/> with its class work and exams weighted 30/70, and the calls the
/// school desk makes for enrolments and scores, read back as JSON.
/// </summary>
public class AcademicsApp : SchoolApp
{
    public Guid Maths { get; private set; }
    public Guid English { get; private set; }
    public Guid TermId => TermIds[0];

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        // Scores are checked against these weights, so an exam mark above 70 is refused.
        await PutAsync("assessment-weight", new { classScore = 30, examScore = 70 });
        // Both lookups throw if a subject name is missing, and ToDictionary throws if two subjects
        // share a name.
        var subjects = (await GetAsync("subjects/select")).EnumerateArray().ToDictionary(s => s.GetProperty("subjectName").GetString()!, Id);
        (Maths, English) = (subjects["Mathematics"], subjects["English Language"]);
    }

    public async Task<JsonElement> GetAsync(string path) => await ReadAsync(await Admin.GetAsync(School(path)));

    /// <summary>
    /// A missing body is sent as an empty JSON object, so action calls such as approvals still post
    /// {}.
    /// </summary>
    public async Task<JsonElement> PostAsync(string path, object? body = null) =>
        await ReadAsync(await Admin.PostAsJsonAsync(School(path), body ?? new { }));

    public async Task<JsonElement> PutAsync(string path, object body) => await ReadAsync(await Admin.PutAsJsonAsync(School(path), body));

    /// <summary>The errors of a call that must be refused with 400.</summary>
    public static async Task<string> RefusedAsync(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        // The message carries the status code and body, so a call that was not refused shows what
        // came back.
        Assert.True(response.StatusCode == System.Net.HttpStatusCode.BadRequest, $"{(int)response.StatusCode}: {body}");
        return body;
    }

    /// <summary>
    /// Reads one page of at most 100 enrolments; the academic year filter is added only when one is
    /// given.
    /// </summary>
    public async Task<List<JsonElement>> EnrolmentsAsync(Guid classId, Guid? yearId = null) =>
        (await GetAsync($"enrollments?classRoom={classId}&pageSize=100" + (yearId is null ? "" : $"&academicYear={yearId}")))
            .GetProperty("items").EnumerateArray().ToList();

    /// <summary>
    /// Single throws unless the student has exactly one enrolment in the class for the fixture's
    /// academic year.
    /// </summary>
    public async Task<Guid> EnrolmentOfAsync(Guid classId, JsonElement student) =>
        (await EnrolmentsAsync(classId, AcademicYearId)).Single(e => e.GetProperty("studentId").GetGuid() == Id(student)).GetProperty("id").GetGuid();

    /// <summary>The score roster's rows for a class, subject and term, by student first name.</summary>
    public async Task<Dictionary<string, JsonElement>> ScoresAsync(Guid classId, Guid subjectId, Guid? termId = null) =>
        (await GetAsync($"assessments/roster?academicYearId={AcademicYearId}&classRoomId={classId}&subjectId={subjectId}&termId={termId ?? TermId}&pageSize=100"))
            .GetProperty("students").GetProperty("items").EnumerateArray()
            .ToDictionary(r => r.GetProperty("fullName").GetString()!.Split(", ")[1]);

    /// <summary>Scores (class work, exam) entered for each enrolment, then submitted and approved; the assessment ids.</summary>
    public async Task<List<Guid>> ApprovedScoresAsync(Guid classId, Guid subjectId, params (Guid Enrolment, decimal ClassWork, decimal Exam)[] scores)
    {
        await PutAsync("assessments/scores", new
        {
            academicYearId = AcademicYearId, classRoomId = classId, subjectId, termId = TermId,
            entries = scores.Select(s => new { enrollmentId = s.Enrolment, classWork = s.ClassWork, exam = s.Exam }),
        });
        // The ids are read back from the roster and kept only for the enrolments just scored; they
        // are submitted before being approved, the order the score workflow follows.
        var ids = (await ScoresAsync(classId, subjectId)).Values
            .Where(r => scores.Any(s => s.Enrolment == r.GetProperty("enrollmentId").GetGuid()))
            .Select(r => r.GetProperty("assessmentId").GetGuid()).ToList();
        await PostAsync("assessments/submit", new { assessmentIds = ids });
        await PostAsync("assessments/approve", new { assessmentIds = ids });
        return ids;
    }

    public static string Str(JsonElement row, string name) => row.GetProperty(name).ToString();

    public async Task<byte[]> BytesAsync(string path)
    {
        using var response = await Admin.GetAsync(School(path));
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} for {path}: {await response.Content.ReadAsStringAsync()}");
        return await response.Content.ReadAsByteArrayAsync();
    }
}
