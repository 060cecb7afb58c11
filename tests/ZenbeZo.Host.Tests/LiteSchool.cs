using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using ZenbeZo.Core.Data;

namespace ZenbeZo.Host.Tests;

[CollectionDefinition("lite school")]
public sealed class LiteSchoolCollection : ICollectionFixture<LiteSchool>;

/// <summary>
/// One host on one store for the whole collection: set up by the first run, then taken through the
/// desktop's setup guide (subjects, grading, academic year, terms, class work and exams), with two
/// classes. The Owner's client stays signed in; a test that ends the Owner's session signs in again.
/// </summary>
public sealed class LiteSchool : IAsyncLifetime
{
    public const string Password = "owner-pass-1";

    // Template ids from the subject and grading templates the store is set up with.
    public static readonly Guid EnglishTemplate = Guid.Parse("c0000000-0000-0000-0000-000000000001");
    public static readonly Guid MathsTemplate = Guid.Parse("c0000000-0000-0000-0000-000000000002");
    public static readonly Guid BeceTemplate = Guid.Parse("b0000000-0000-0000-0000-000000000001");

    /// <summary>A 1x1 PNG.</summary>
    public static readonly byte[] Photo = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");

    public LiteApp App { get; } = new();

    public HttpClient Owner { get; private set; } = null!;

    public JsonElement Setup { get; private set; }

    public Guid SchoolId { get; private set; }

    public Guid YearId { get; private set; }

    public Guid TermId { get; private set; }

    public Guid English { get; private set; }

    public Guid Maths { get; private set; }

    public Guid Basic1 { get; private set; }

    public Guid Basic2 { get; private set; }

    public async Task InitializeAsync()
    {
        Owner = App.Desktop();
        Setup = await Owner.PostAsJsonAsync("/lite/setup", new
        {
            schoolName = "Akwaaba Basic School", schoolAddress = "Box 1, Kumasi",
            ownerName = "Ama Owusu", ownerUsername = "Ama", ownerPassword = Password,
        }).OkAsync();
        SchoolId = Setup.GetProperty("schoolId").GetGuid();

        // The setup guide's steps, with the bodies the desktop sends.
        var subjects = await Owner.PostAsJsonAsync(School("setup/one/subjects"),
            new { templateIds = new[] { EnglishTemplate, MathsTemplate } }).OkAsync();
        English = IdOf(subjects, "subjectName", "English Language");
        Maths = IdOf(subjects, "subjectName", "Mathematics");
        await Owner.PostAsJsonAsync(School("setup/two/grading"), new { gradingSystemTemplateId = BeceTemplate }).OkAsync();
        var start = DateTime.UtcNow.Year;
        var year = await Owner.PostAsJsonAsync(School("setup/three/academic-year"),
            new { name = $"{start}/{start + 1}", startYear = start, endYear = start + 1 }).OkAsync();
        YearId = year.GetProperty("id").GetGuid();
        var terms = await Owner.PostAsJsonAsync(School("setup/four/terms"), new
        {
            terms = new[] { new { name = "First Term", order = 1 }, new { name = "Second Term", order = 2 }, new { name = "Third Term", order = 3 } },
        }).OkAsync();
        TermId = IdOf(terms, "name", "First Term");
        await Owner.PutAsJsonAsync(School("assessment-weight"), new { classScore = 30, examScore = 70 }).OkAsync();

        Basic1 = await NewClassAsync("Basic 1");
        Basic2 = await NewClassAsync("Basic 2");
    }

    public async Task DisposeAsync()
    {
        await App.DisposeAsync();
        LiteApp.DeleteFolder(App.StoreFolder);
    }

    public string School(string path) => $"/school/{SchoolId}/{path}";

    public Task<HttpResponseMessage> SignInAsync(HttpClient client, string username, string password) =>
        client.PostAsJsonAsync("/lite/auth/login", new { username, password });

    public async Task SignInOwnerAsync() => await SignInAsync(Owner, "ama", Password).OkAsync();

    /// <summary>A new client signed in as that person.</summary>
    public async Task<HttpClient> SignedInAsync(string username, string password)
    {
        var client = App.Desktop();
        await SignInAsync(client, username, password).OkAsync();
        return client;
    }

    /// <summary>A person made by the Owner: their id and temporary password.</summary>
    public async Task<(Guid Id, string Password)> NewUserAsync(string username, string template, string name = "Kwame Asare")
    {
        var made = await Owner.PostAsJsonAsync("/lite/users", new { name, username, template }).OkAsync();
        return (made.GetProperty("user").GetProperty("id").GetGuid(), made.GetProperty("temporaryPassword").GetString()!);
    }

    public async Task<Guid> NewClassAsync(string name) =>
        (await Owner.PostAsJsonAsync(School("classes"), new { className = name, subjectIds = new[] { English, Maths } }).OkAsync())
            .GetProperty("id").GetGuid();

    /// <summary>A student added as the desktop's form sends one, which enrols them in the class.</summary>
    public async Task<JsonElement> NewStudentAsync(Guid classId, string firstName, byte[]? photo = null)
    {
        var form = new MultipartFormDataContent();
        foreach (var (field, value) in new Dictionary<string, string>
        {
            ["firstName"] = firstName, ["lastName"] = "Mensah", ["dateOfBirth"] = "2018-03-01", ["gender"] = "Female",
            ["address"] = "Kumasi", ["emergencyName"] = "Efua Mensah", ["emergencyNumber"] = "0241234567",
            ["emergencyRelationship"] = "Mother", ["currentClassId"] = classId.ToString(),
        })
        {
            form.Add(new StringContent(value), field);
        }
        if (photo is not null)
        {
            var file = new ByteArrayContent(photo);
            file.Headers.ContentType = new("image/png");
            form.Add(file, "photo", "photo.png");
        }
        return await Owner.PostAsync(School("students"), form).OkAsync();
    }

    public async Task<List<JsonElement>> EnrolmentsAsync(Guid classId) =>
        (await Owner.GetFromJsonAsync<JsonElement>(School($"enrollments?classRoom={classId}&pageSize=100")))
            .GetProperty("items").EnumerateArray().ToList();

    public async Task<Guid> EnrolmentOfAsync(Guid classId, JsonElement student) =>
        (await EnrolmentsAsync(classId)).Single(e => e.GetProperty("studentId").GetGuid() == student.GetProperty("id").GetGuid())
            .GetProperty("id").GetGuid();

    /// <summary>A fee of the amount for the class; saving the template bills its students.</summary>
    public async Task<Guid> NewFeeAsync(Guid classId, string category, decimal amount)
    {
        var made = await Owner.PostAsJsonAsync(School("fee-categories"), new { name = category }).OkAsync();
        var categoryId = made.GetProperty("id").GetGuid();
        await Owner.PostAsJsonAsync(School("fee-templates"), new
        {
            feeCategoryId = categoryId, academicYearId = YearId, termId = TermId, amount, classRoomIds = new[] { classId },
        }).OkAsync();
        return categoryId;
    }

    public async Task<List<JsonElement>> BillsAsync(Guid categoryId) =>
        (await Owner.GetFromJsonAsync<JsonElement>(School($"bills?feeCategoryId={categoryId}&pageSize=100")))
            .GetProperty("items").EnumerateArray().ToList();

    /// <summary>Reads or changes the store directly, as the host reads it (the lite clock, a damaged row).</summary>
    public T Store<T>(Func<LiteDbContext, T> work)
    {
        using var db = App.Services.GetRequiredService<LiteAppState>().OpenDatabase();
        var result = work(db);
        db.SaveChanges();
        return result;
    }

    private static Guid IdOf(JsonElement rows, string field, string value) =>
        rows.EnumerateArray().Single(r => r.GetProperty(field).GetString() == value).GetProperty("id").GetGuid();
}

public static class Answers
{
    /// <summary>The body of a successful answer; a failure shows its status and body.</summary>
    public static async Task<JsonElement> OkAsync(this Task<HttpResponseMessage> call)
    {
        using var response = await call;
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} from {response.RequestMessage?.RequestUri}: {body}");
        return body.Length == 0 ? default : JsonDocument.Parse(body).RootElement.Clone();
    }

    /// <summary>The body of an answer that must have this status.</summary>
    public static async Task<string> RefusedAsync(this Task<HttpResponseMessage> call, HttpStatusCode status)
    {
        using var response = await call;
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == status, $"{(int)response.StatusCode} instead of {(int)status}: {body}");
        return body;
    }

    public static string Str(this JsonElement e, string name) => e.GetProperty(name).ToString();
}
