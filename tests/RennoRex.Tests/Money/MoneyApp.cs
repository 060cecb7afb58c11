using System.Net.Http.Json;
using System.Text.Json;

namespace RennoRex.Tests.Money;

/// <summary>
/// The school of <see cref="SchoolApp"/> made ready for its money jobs as a school makes itself ready:
/// a class with two students (Ama, with her mother Efua signed in to the parent portal, and Kofi),
/// online fee collection turned on, and a Tuition fee of 400.00 for the first term, billed to both.
/// </summary>
public class MoneyApp : SchoolApp
{
    public Guid ClassId { get; private set; }
    public Guid AmaId { get; private set; }
    public Guid KofiId { get; private set; }
    public Guid TuitionId { get; private set; }
    public string ParentPhone { get; } = Outside.NewPhone();

    /// <summary>Efua Mensah, Ama's mother, signed in to the parent portal with the password mailed to her.</summary>
    public HttpClient Parent { get; private set; } = null!;

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();

        ClassId = await AddClassAsync("Basic 1", [.. SubjectIds]);
        AmaId = Id(await AddStudentAsync(ClassId, "Ama"));
        KofiId = Id(await AddStudentAsync(ClassId, "Kofi", "Boateng", new() { ["Gender"] = "Male" }));

        var (_, password) = await AddParentAsync(ParentPhone, [AmaId], "Efua Mensah", "Mother", $"efua-{Tag}@home.test");
        await ReadAsync(await Admin.PutAsJsonAsync(School("notification-settings"), new { NotificationEmail = AdminEmail, NotificationPhone = AdminPhone }));
        await ReadAsync(await Admin.PutAsJsonAsync(School("fee-settings"), new { CollectFees = true, PassCollectionFeesTaxToParent = true }));

        var tuition = await ReadAsync(await Admin.PostAsJsonAsync(School("fee-categories"), new { Name = "Tuition" }));
        TuitionId = (await ReadAsync(await Admin.PostAsJsonAsync(School("fee-templates"), new
        {
            FeeCategoryId = tuition.GetProperty("id").GetGuid(), AcademicYearId, TermId = TermIds[0], Amount = 400m, ClassRoomIds = new[] { ClassId },
        }))).GetProperty("id").GetGuid();

        Parent = await ParentSignInAsync(ParentPhone, password);
    }

    /// <summary>The student's bill made from a fee template.</summary>
    public async Task<JsonElement> BillAsync(Guid studentId, string category)
    {
        var bills = await ReadAsync(await Admin.GetAsync(School("bills?pageSize=100")));
        return bills.GetProperty("items").EnumerateArray()
            .Single(b => b.GetProperty("studentId").GetGuid() == studentId && b.GetProperty("feeCategoryName").GetString() == category);
    }

    /// <summary>Paystack reports a payment started here paid (see <see cref="Outside.PaystackChargeSuccessAsync"/>).</summary>
    public Task<JsonElement> PaystackPaidAsync(string reference) => Outside.PaystackChargeSuccessAsync(NewClient(), reference);
}
