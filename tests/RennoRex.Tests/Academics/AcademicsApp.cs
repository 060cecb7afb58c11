using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;

namespace RennoRex.Tests.Academics;

/// <summary>
/// The school of <see cref="SchoolApp"/> with its class work and exams weighted 30/70, and the calls the
/// school desk makes for classes, students and scores, read back as JSON.
/// </summary>
public class AcademicsApp : SchoolApp
{
    /// <summary>A 1x1 PNG.</summary>
    public static readonly byte[] Photo = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");

    public Guid Maths { get; private set; }
    public Guid English { get; private set; }
    public Guid TermId => TermIds[0];

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        await PutAsync("assessment-weight", new { classScore = 30, examScore = 70 });
        var subjects = (await GetAsync("subjects/select")).EnumerateArray().ToDictionary(s => s.GetProperty("subjectName").GetString()!, Id);
        (Maths, English) = (subjects["Mathematics"], subjects["English Language"]);
    }

    /// <summary>
    /// Each client comes from an address of its own, as each browser or phone does: the sign-in limits are
    /// kept per address in the Redis that every test run on this machine shares.
    /// </summary>
    protected override void ConfigureClient(HttpClient client)
    {
        base.ConfigureClient(client);
        client.DefaultRequestHeaders.Add("X-Forwarded-For", $"10.{Random.Shared.Next(256)}.{Random.Shared.Next(256)}.{Random.Shared.Next(1, 255)}");
    }

    public async Task<JsonElement> GetAsync(string path) => await ReadAsync(await Admin.GetAsync(School(path)));

    public async Task<JsonElement> PostAsync(string path, object? body = null) =>
        await ReadAsync(await Admin.PostAsJsonAsync(School(path), body ?? new { }));

    public async Task<JsonElement> PutAsync(string path, object body) => await ReadAsync(await Admin.PutAsJsonAsync(School(path), body));

    /// <summary>The errors of a call that must be refused with 400.</summary>
    public static async Task<string> RefusedAsync(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == System.Net.HttpStatusCode.BadRequest, $"{(int)response.StatusCode}: {body}");
        return body;
    }

    public async Task<Guid> NewClassAsync(string name, params Guid[] subjectIds) =>
        (await PostAsync("classes", new { className = name, subjectIds })).GetProperty("id").GetGuid();

    /// <summary>The desk's add-student form, which enrols the student in the class for the current year.</summary>
    public async Task<JsonElement> NewStudentAsync(Guid classId, string firstName, string lastName = "Mensah", byte[]? photo = null,
        string emergencyNumber = "0241234567")
    {
        var form = Form(new()
        {
            ["firstName"] = firstName, ["lastName"] = lastName, ["dateOfBirth"] = "2014-03-01", ["gender"] = "Female",
            ["address"] = "Accra", ["emergencyName"] = "Efua " + lastName, ["emergencyNumber"] = emergencyNumber,
            ["emergencyRelationship"] = "Mother", ["currentClassId"] = classId.ToString(),
        }, photo);
        return await ReadAsync(await Admin.PostAsync(School("students"), form));
    }

    /// <summary>A multipart form as a browser sends it, with an optional PNG under "photo".</summary>
    public static MultipartFormDataContent Form(Dictionary<string, string> fields, byte[]? photo = null)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields) form.Add(new StringContent(value), name);
        if (photo is not null)
        {
            var file = new ByteArrayContent(photo);
            file.Headers.ContentType = new("image/png");
            form.Add(file, "photo", "photo.png");
        }
        return form;
    }

    public async Task<List<JsonElement>> EnrolmentsAsync(Guid classId, Guid? yearId = null) =>
        (await GetAsync($"enrollments?classRoom={classId}&pageSize=100" + (yearId is null ? "" : $"&academicYear={yearId}")))
            .GetProperty("items").EnumerateArray().ToList();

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
        var ids = (await ScoresAsync(classId, subjectId)).Values
            .Where(r => scores.Any(s => s.Enrolment == r.GetProperty("enrollmentId").GetGuid()))
            .Select(r => r.GetProperty("assessmentId").GetGuid()).ToList();
        await PostAsync("assessments/submit", new { assessmentIds = ids });
        await PostAsync("assessments/approve", new { assessmentIds = ids });
        return ids;
    }

    /// <summary>A stored file by the link RennoRex gives (an absolute /files/{id} address or a path).</summary>
    public async Task<byte[]> DownloadAsync(string link)
    {
        var path = Uri.TryCreate(link, UriKind.Absolute, out var uri) ? uri.PathAndQuery : link;
        using var response = await Admin.GetAsync(path);
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} for {link}");
        return await response.Content.ReadAsByteArrayAsync();
    }

    public Task<byte[]> DownloadAsync(JsonElement file) => DownloadAsync(file.GetProperty("downloadUrl").GetString()!);

    public async Task<byte[]> BytesAsync(string path)
    {
        using var response = await Admin.GetAsync(School(path));
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} for {path}: {await response.Content.ReadAsStringAsync()}");
        return await response.Content.ReadAsByteArrayAsync();
    }

    public static Guid Id(JsonElement row) => row.GetProperty("id").GetGuid();

    public static string Str(JsonElement row, string name) => row.GetProperty(name).ToString();

    /// <summary>The text of a PDF in the order it was drawn (pdftotext -raw), each run of white space made one space.</summary>
    public static string PdfText(byte[] pdf)
    {
        var file = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(file, pdf);
            using var process = Process.Start(new ProcessStartInfo("pdftotext", $"-raw {file} -") { RedirectStandardOutput = true })!;
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return string.Join(' ', output.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
