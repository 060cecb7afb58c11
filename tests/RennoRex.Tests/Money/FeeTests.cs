/*
 * Drives the school desk's fee flow over HTTP as the admin of a shared MoneyApp. A category and a
 * template for a class and term make one bill for each student enrolled in that class, and
 * payments, exclusions, amount changes and cancellations then move each bill's paid and due
 * figures. Receipts, statements, summaries and the dashboard read those figures back. The helpers
 * tag every class and category with a random suffix, so a test that filters bills by its own
 * category sees only its own bills. The dashboard tests instead compare against school-wide lists,
 * so they hold whatever the other tests have added.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Money;

/// <summary>
/// The school desk's fees: categories, templates and the bills they make, bill adjustments, payments
/// with their receipts and statements, and the dashboard's money figures. Each test bills a class of
/// its own, so that its figures are its own.
/// </summary>
public class FeeTests(MoneyApp app) : IClassFixture<MoneyApp>
{
    /// <summary>
    /// The one client used for every call in this class.
    /// </summary>
    private readonly HttpClient _admin = app.Admin;

    /// <summary>
    /// Throws if the property is missing or is not a number.
    /// </summary>
    private static decimal Dec(JsonElement e, string name) => e.GetProperty(name).GetDecimal();

    /// <summary>A new class with the named students in it (girls), enrolled in the current year.</summary>
    private async Task<(Guid ClassId, List<Guid> Students)> ClassAsync(params string[] students)
    {
        // The "Class " prefix with six random hex characters keeps class names apart; the gender
        // chart test finds its class by this prefix.
        var classId = await app.AddClassAsync("Class " + Guid.NewGuid().ToString("N")[..6], [.. app.SubjectIds]);
        var ids = new List<Guid>();
        // Ids are added in the same order as the names, which lets tests index students[0] for the
        // first name given. Every student gets the surname Owusu.
        foreach (var student in students) ids.Add(SchoolApp.Id(await app.AddStudentAsync(classId, student, "Owusu")));
        return (classId, ids);
    }

    /// <summary>
    /// The four-character suffix keeps category names distinct, so search and filter results stay
    /// within one test.
    /// </summary>
    private async Task<Guid> CategoryAsync(string name) =>
        (await ReadAsync(_admin.PostAsJsonAsync(app.School("fee-categories"), new { Name = name + " " + Guid.NewGuid().ToString("N")[..4] }))).GetProperty("id").GetGuid();

    /// <summary>
    /// term indexes app.TermIds. With no classIds the template bills no one, which the delete test
    /// relies on.
    /// </summary>
    private Task<JsonElement> TemplateAsync(Guid categoryId, decimal amount, int term, params Guid[] classIds) =>
        ReadAsync(_admin.PostAsJsonAsync(app.School("fee-templates"), new { FeeCategoryId = categoryId, app.AcademicYearId, TermId = app.TermIds[term], Amount = amount, ClassRoomIds = classIds }));

    /// <summary>
    /// Only the first page of up to 100 bills is read. An empty query lists the school's bills
    /// without a filter.
    /// </summary>
    private async Task<List<JsonElement>> BillsAsync(string query) =>
        (await ReadAsync(_admin.GetAsync(app.School("bills?pageSize=100&" + query)))).GetProperty("items").EnumerateArray().ToList();

    /// <summary>
    /// reference and date go out as null when they are left out. date is a "yyyy-MM-dd" string.
    /// </summary>
    private Task<JsonElement> PayAsync(Guid billId, decimal amount, string method = "Cash", string? reference = null, string? date = null) =>
        ReadAsync(_admin.PostAsJsonAsync(app.School("payments"), new { StudentBillId = billId, AmountPaid = amount, Method = method, ReferenceNo = reference, PaymentDate = date }));

    /// <summary>The text of a PDF that a reply's download link leads to, as laid out on the page.</summary>
    private async Task<string> PdfTextAsync(JsonElement file) => await SchoolApp.PdfTextAsync(await app.DownloadAsync(file), layout: true);

    [Fact]
    public async Task Fee_categories_are_created_listed_searched_selected_renamed_and_deleted()
    {
        // A shared tag, so a search for it finds exactly the two categories made here.
        var tag = Guid.NewGuid().ToString("N")[..6];
        var feeding = await ReadAsync(_admin.PostAsJsonAsync(app.School("fee-categories"), new { Name = "Feeding " + tag, Description = "Lunch" }));
        var library = await ReadAsync(_admin.PostAsJsonAsync(app.School("fee-categories"), new { Name = "Library " + tag }));

        var found = await ReadAsync(_admin.GetAsync(app.School("fee-categories?search=" + tag)));
        Assert.Equal(2, found.GetProperty("totalCount").GetInt32());
        // The select list must include the new category among all of the school's categories.
        Assert.Contains((await ReadAsync(_admin.GetAsync(app.School("fee-categories/select")))).EnumerateArray(), c => c.GetProperty("id").GetGuid() == feeding.GetProperty("id").GetGuid());

        // The update replaces both the name and the description, and each change is checked, one
        // from the reply and one from a fresh read.
        var renamed = await ReadAsync(_admin.PutAsJsonAsync(app.School($"fee-categories/{feeding.GetProperty("id")}"), new { Name = "School Feeding " + tag, Description = "Lunch and snack" }));
        Assert.Equal("School Feeding " + tag, renamed.GetProperty("name").GetString());
        Assert.Equal("Lunch and snack", (await ReadAsync(_admin.GetAsync(app.School($"fee-categories/{feeding.GetProperty("id")}")))).GetProperty("description").GetString());

        // A category with no templates can be deleted. After that a read gives 404 and the tag
        // search drops to 1.
        Assert.Equal(HttpStatusCode.NoContent, (await _admin.DeleteAsync(app.School($"fee-categories/{library.GetProperty("id")}"))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _admin.GetAsync(app.School($"fee-categories/{library.GetProperty("id")}"))).StatusCode);
        Assert.Equal(1, (await ReadAsync(_admin.GetAsync(app.School("fee-categories?search=" + tag)))).GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task A_fee_template_bills_every_student_enrolled_in_its_classes()
    {
        var (classId, students) = await ClassAsync("Yaa", "Akua");
        var category = await CategoryAsync("Sports");

        var template = await TemplateAsync(category, 50m, 0, classId);

        // billCount 2 is one bill for each of the two enrolled students.
        Assert.Equal(2, template.GetProperty("billCount").GetInt32());
        Assert.Equal(50m, Dec(template, "amount"));
        var bills = await BillsAsync($"feeCategoryId={category}");
        // Both sides are sorted because the list order is not relied on.
        Assert.Equal(students.Order(), bills.Select(b => b.GetProperty("studentId").GetGuid()).Order());
        Assert.All(bills, b =>
        {
            Assert.Equal(50m, Dec(b, "amountDue"));
            Assert.Equal("Pending", b.GetProperty("status").GetString());
            // TermIds[0] is expected to be named "Term 1".
            Assert.Equal("Term 1", b.GetProperty("termName").GetString());
        });
    }

    [Fact]
    public async Task Generating_bills_bills_a_student_who_joined_after_the_template()
    {
        var (classId, _) = await ClassAsync("Adjoa");
        var category = await CategoryAsync("Excursion");
        // The template bills only Adjoa, because Efia is enrolled after it.
        await TemplateAsync(category, 35m, 0, classId);
        var newcomer = SchoolApp.Id(await app.AddStudentAsync(classId, "Efia", "Owusu"));
        // Enrolling a student does not bill them on its own; that waits for generation.
        Assert.DoesNotContain(await BillsAsync($"feeCategoryId={category}"), b => b.GetProperty("studentId").GetGuid() == newcomer);

        // Generation covers the whole school, so a count of 1 means every other enrolled student
        // already held their bills and only the newcomer was added.
        var generated = await ReadAsync(_admin.PostAsync(app.School("bills/generate"), null));

        Assert.Equal(1, generated.GetProperty("generatedCount").GetInt32());
        var bill = Assert.Single(await BillsAsync($"feeCategoryId={category}"), b => b.GetProperty("studentId").GetGuid() == newcomer);
        Assert.Equal(35m, Dec(bill, "amountDue"));
    }

    [Fact]
    public async Task A_template_is_updated_deactivated_and_deleted_only_while_it_has_no_bills()
    {
        var (first, _) = await ClassAsync("Afua");
        var (second, _) = await ClassAsync("Abla");
        var category = await CategoryAsync("Lab");
        // The template starts on the first class only, at 80.
        var id = (await TemplateAsync(category, 80m, 0, first)).GetProperty("id").GetGuid();
        object Update(decimal amount, bool active, params Guid[] classes) =>
            new { FeeCategoryId = category, app.AcademicYearId, TermId = app.TermIds[0], Amount = amount, IsActive = active, ClassRoomIds = classes };

        // Widening to the second class bills Abla, and the new amount of 90 lands on the bills.
        var widened = await ReadAsync(_admin.PutAsJsonAsync(app.School($"fee-templates/{id}"), Update(90m, true, first, second)));
        Assert.Equal(2, widened.GetProperty("billCount").GetInt32());
        Assert.Contains(await BillsAsync($"feeCategoryId={category}"), b => Dec(b, "originalAmount") == 90m);

        // Dropping the second class cancels Abla's bill rather than deleting it, which leaves
        // exactly one cancelled bill.
        await ReadAsync(_admin.PutAsJsonAsync(app.School($"fee-templates/{id}"), Update(90m, true, first)));
        Assert.Single(await BillsAsync($"feeCategoryId={category}&status=Cancelled"));
        // Deactivating keeps the template but removes it from the activeOnly list.
        var inactive = await ReadAsync(_admin.PutAsJsonAsync(app.School($"fee-templates/{id}"), Update(90m, false, first)));
        Assert.False(inactive.GetProperty("isActive").GetBoolean());
        var active = await ReadAsync(_admin.GetAsync(app.School($"fee-templates?activeOnly=true&pageSize=100")));
        Assert.DoesNotContain(active.GetProperty("items").EnumerateArray(), t => t.GetProperty("id").GetGuid() == id);

        // The template still has bills, even a cancelled one, so the delete is refused with a
        // message pointing to deactivation.
        var refused = await _admin.DeleteAsync(app.School($"fee-templates/{id}"));
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("Deactivate it instead", await refused.Content.ReadAsStringAsync());
        // A template with no classes made no bills, so it can be deleted.
        var unused = (await TemplateAsync(await CategoryAsync("Spare"), 10m, 0)).GetProperty("id").GetGuid();
        Assert.Equal(HttpStatusCode.NoContent, (await _admin.DeleteAsync(app.School($"fee-templates/{unused}"))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _admin.GetAsync(app.School($"fee-templates/{unused}"))).StatusCode);
    }

    [Fact]
    public async Task Templates_are_copied_to_another_term_once()
    {
        var (classId, _) = await ClassAsync("Ekua");
        var category = await CategoryAsync("Transport");
        // The source is in the first term.
        var id = (await TemplateAsync(category, 30m, 0, classId)).GetProperty("id").GetGuid();
        // A second source for the same class and category: only one of the two may land in the target term.
        var twin = (await TemplateAsync(category, 30m, 2, classId)).GetProperty("id").GetGuid();
        // Both templates are copied into the second term in one request.
        var copy = new { TemplateIds = new[] { id, twin }, TargetAcademicYearId = app.AcademicYearId, TargetTermId = app.TermIds[1] };

        var copied = await ReadAsync(_admin.PostAsJsonAsync(app.School("fee-templates/copy"), copy));
        var again = await ReadAsync(_admin.PostAsJsonAsync(app.School("fee-templates/copy"), copy));

        // The first copy of the pair lands, and its twin is skipped because the class and category
        // already have an active template in the target term.
        Assert.Equal(1, copied.GetProperty("copied").GetInt32());
        Assert.Contains("already has an active fee template", Assert.Single(copied.GetProperty("skipped").EnumerateArray()).GetProperty("reason").GetString());
        // Run again, the same request copies nothing, which makes the copy idempotent.
        Assert.Equal(0, again.GetProperty("copied").GetInt32());
        Assert.Contains("already has an active fee template", again.GetProperty("skipped")[0].GetProperty("reason").GetString());
        var secondTerm = await ReadAsync(_admin.GetAsync(app.School($"fee-templates?termId={app.TermIds[1]}&pageSize=100")));
        // The target term holds exactly one template for the category, with the source's amount
        // and class.
        var template = Assert.Single(secondTerm.GetProperty("items").EnumerateArray(), t => t.GetProperty("feeCategoryId").GetGuid() == category);
        Assert.Equal(30m, Dec(template, "amount"));
        Assert.Equal(classId, template.GetProperty("classes")[0].GetProperty("classRoomId").GetGuid());
    }

    [Fact]
    public async Task Bills_are_listed_by_category_student_and_status()
    {
        var (classId, students) = await ClassAsync("Abena", "Araba");
        var category = await CategoryAsync("Uniform");
        await TemplateAsync(category, 120m, 0, classId);
        // Filtering on FirstName inside the category picks out Abena's bill alone.
        var abena = Assert.Single(await BillsAsync($"feeCategoryId={category}&searchField=FirstName&search=Abena"));
        Assert.Equal(students[0], abena.GetProperty("studentId").GetGuid());

        // Paying the full 120 turns her bill from Pending to Paid, while Araba's bill stays
        // Pending.
        await PayAsync(abena.GetProperty("id").GetGuid(), 120m);

        var paid = Assert.Single(await BillsAsync($"feeCategoryId={category}&status=Paid"));
        Assert.Equal(students[0], paid.GetProperty("studentId").GetGuid());
        var pending = Assert.Single(await BillsAsync($"feeCategoryId={category}&status=Pending"));
        Assert.Equal(students[1], pending.GetProperty("studentId").GetGuid());
        // Both bills are in the first term, so the term filter returns both.
        Assert.Equal(2, (await BillsAsync($"feeCategoryId={category}&termId={app.TermIds[0]}")).Count);
    }

    [Fact]
    public async Task A_bill_is_excluded_in_part_given_a_new_amount_and_cancelled_and_each_step_is_audited()
    {
        var (classId, _) = await ClassAsync("Esi");
        var category = await CategoryAsync("Exam");
        await TemplateAsync(category, 200m, 0, classId);
        var billId = Assert.Single(await BillsAsync($"feeCategoryId={category}")).GetProperty("id").GetGuid();

        // Excluding 50 from the 200 bill leaves 150 due.
        var excluded = await ReadAsync(_admin.PostAsJsonAsync(app.School($"bills/{billId}/exclude"), new { ExclusionAmount = 50m, ExclusionReason = "Sibling discount" }));
        Assert.Equal(150m, Dec(excluded, "amountDue"));
        // The new amount replaces the original, and the exclusion still applies: 180 − 50 = 130
        // due.
        var changed = await ReadAsync(_admin.PatchAsJsonAsync(app.School($"bills/{billId}/amount"), new { NewAmount = 180m, Reason = "Fewer papers" }));
        Assert.Equal(180m, Dec(changed, "originalAmount"));
        Assert.Equal(130m, Dec(changed, "amountDue"));
        // Cancelling is the last step, and its status shows in the reply.
        var cancelled = await ReadAsync(_admin.PostAsJsonAsync(app.School($"bills/{billId}/cancel"), new { CancellationReason = "Left the school" }));
        Assert.Equal("Cancelled", cancelled.GetProperty("status").GetString());

        var audit = (await ReadAsync(_admin.GetAsync(app.School($"bills/{billId}/audit")))).EnumerateArray().ToList();
        // The audit lists the steps in the order they happened, beginning with the bill's creation
        // by the template.
        Assert.Equal(["BillGenerated", "BillExcluded", "AmountUpdated", "BillCancelled"], audit.Select(a => a.GetProperty("action").GetString()));
        var amountChange = audit.Single(a => a.GetProperty("action").GetString() == "AmountUpdated");
        // The amount entry keeps both the old figure, 200, and the new one, 180.
        Assert.Equal(200m, Dec(amountChange, "oldAmount"));
        Assert.Equal(180m, Dec(amountChange, "amount"));
        // The paged audit list filtered by bill gives the same four entries.
        Assert.Equal(4, (await ReadAsync(_admin.GetAsync(app.School($"bills/audit?studentBillId={billId}")))).GetProperty("totalCount").GetInt32());
        var one = await ReadAsync(_admin.GetAsync(app.School($"bills/audit/{amountChange.GetProperty("id")}")));
        // A single audit entry carries the reason given for the change as its note.
        Assert.Equal("Fewer papers", one.GetProperty("note").GetString());
    }

    [Fact]
    public async Task A_payment_lowers_the_bill_and_one_above_the_balance_is_refused()
    {
        var (classId, _) = await ClassAsync("Dzifa");
        var category = await CategoryAsync("Books");
        await TemplateAsync(category, 400m, 0, classId);
        var billId = Assert.Single(await BillsAsync($"feeCategoryId={category}")).GetProperty("id").GetGuid();

        // A 400 bill paid 150 by mobile money leaves a balance of 250.
        var payment = await PayAsync(billId, 150m, "MobileMoney", "MOMO-" + Guid.NewGuid().ToString("N")[..6]);
        // 250.01 is one cent over the remaining balance, so the payment is refused.
        var over = await _admin.PostAsJsonAsync(app.School("payments"), new { StudentBillId = billId, AmountPaid = 250.01m, Method = "Cash" });

        Assert.Equal(150m, Dec(payment, "amountPaid"));
        Assert.Equal(HttpStatusCode.BadRequest, over.StatusCode);
        var bill = await ReadAsync(_admin.GetAsync(app.School($"bills/{billId}")));
        // The refused payment changed nothing: 150 paid, 250 due, and the bill is part paid.
        Assert.Equal(150m, Dec(bill, "amountPaid"));
        Assert.Equal(250m, Dec(bill, "amountDue"));
        Assert.Equal("PartiallyPaid", bill.GetProperty("status").GetString());
    }

    [Fact]
    public async Task Payments_are_listed_searched_and_read_by_bill_and_by_id()
    {
        var (classId, _) = await ClassAsync("Nana");
        var category = await CategoryAsync("Club");
        await TemplateAsync(category, 100m, 0, classId);
        var billId = Assert.Single(await BillsAsync($"feeCategoryId={category}")).GetProperty("id").GetGuid();
        var reference = "CHQ-" + Guid.NewGuid().ToString("N")[..8];
        // The cheque reference is random, so the reference search finds only this payment.
        var first = await PayAsync(billId, 40m, "Cheque", reference);
        // 40 + 60 pays off the 100 bill.
        await PayAsync(billId, 60m);

        var searched = await ReadAsync(_admin.GetAsync(app.School($"payments?searchField=ReferenceNo&search={reference}")));
        var forBill = (await ReadAsync(_admin.GetAsync(app.School($"bills/{billId}/payments")))).EnumerateArray().ToList();
        var byId = await ReadAsync(_admin.GetAsync(app.School($"payments/{first.GetProperty("id")}")));

        Assert.Equal(first.GetProperty("id").GetGuid(), Assert.Single(searched.GetProperty("items").EnumerateArray()).GetProperty("id").GetGuid());
        // The bill's payments add up to the two amounts paid.
        Assert.Equal(100m, forBill.Sum(p => Dec(p, "amountPaid")));
        Assert.Equal("Cheque", byId.GetProperty("method").GetString());
        Assert.Equal("Nana Owusu", byId.GetProperty("studentName").GetString());
        // At least 2, because other tests also add payments to the school.
        Assert.True((await ReadAsync(_admin.GetAsync(app.School("payments?pageSize=100")))).GetProperty("totalCount").GetInt32() >= 2);
    }

    [Fact]
    public async Task A_receipt_shows_the_balance_its_payment_left_even_after_later_payments()
    {
        var (classId, _) = await ClassAsync("Serwa");
        var category = await CategoryAsync("Boarding");
        await TemplateAsync(category, 400m, 0, classId);
        var billId = Assert.Single(await BillsAsync($"feeCategoryId={category}")).GetProperty("id").GetGuid();
        // 200 of 400 paid first, leaving 200; the second payment then clears the bill.
        var first = await PayAsync(billId, 200m, "Cash", "RCPT-FIRST");
        await PayAsync(billId, 200m);

        // The receipt route replies with a download link, and PdfTextAsync fetches the file and
        // keeps the page layout.
        var text = await PdfTextAsync(await ReadAsync(_admin.GetAsync(app.School($"payments/{first.GetProperty("id")}/receipt"))));

        Assert.Contains("Serwa Owusu", text);
        Assert.Contains("RCPT-FIRST", text);
        // Amount paid, then the bill's balance after this payment: the second payment left 0.00.
        Assert.Matches(@"AMOUNT PAID\s+BILL BALANCE AFTER PAYMENT\s+GHS 200\.00\s+GHS 200\.00", text);
    }

    [Fact]
    public async Task A_students_statement_history_and_summary_add_up_their_bills_and_payments()
    {
        var (classId, students) = await ClassAsync("Kukua");
        var student = students[0];
        // Two bills for the one student: PTA at 60 and ICT at 90, 150 in all.
        await TemplateAsync(await CategoryAsync("PTA"), 60m, 0, classId);
        await TemplateAsync(await CategoryAsync("ICT"), 90m, 0, classId);
        // Categories are named with a suffix, so the PTA bill is found by its prefix.
        var pta = (await ReadAsync(_admin.GetAsync(app.School($"students/{student}/billing?pageSize=10")))).GetProperty("items").EnumerateArray()
            .Single(b => b.GetProperty("feeCategoryName").GetString()!.StartsWith("PTA"));
        // 20 paid on PTA leaves 150 − 20 = 130 due in the summary and on the statement.
        await PayAsync(pta.GetProperty("id").GetGuid(), 20m, "Cash", "PTA-PART");

        var summary = await ReadAsync(_admin.GetAsync(app.School($"students/{student}/billing/summary")));
        var history = (await ReadAsync(_admin.GetAsync(app.School($"students/{student}/billing?pageSize=10")))).GetProperty("items").EnumerateArray().ToList();
        var payments = await ReadAsync(_admin.GetAsync(app.School($"students/{student}/payments")));
        var statement = await PdfTextAsync(await ReadAsync(_admin.GetAsync(app.School($"students/{student}/bills"))));

        Assert.Equal(2, summary.GetProperty("billCount").GetInt32());
        Assert.Equal(150m, Dec(summary, "totalOriginalAmount"));
        Assert.Equal(20m, Dec(summary, "totalAmountPaid"));
        Assert.Equal(130m, Dec(summary, "totalAmountDue"));
        Assert.Equal("PTA-PART", history.Single(b => b.GetProperty("id").GetGuid() == pta.GetProperty("id").GetGuid()).GetProperty("payments")[0].GetProperty("referenceNo").GetString());
        // Only one payment was made for this student.
        Assert.Equal(1, payments.GetProperty("totalCount").GetInt32());
        Assert.Contains("Kukua Owusu", statement);
        Assert.Contains("130.00", statement);
    }

    [Fact]
    public async Task The_dashboard_totals_the_schools_bills_payments_and_expenses()
    {
        var (classId, _) = await ClassAsync("Afi");
        // Adds at least one bill and one expense, so the dashboard has some of each.
        await TemplateAsync(await CategoryAsync("Dashboard"), 70m, 0, classId);
        var expenseCategory = (await ReadAsync(_admin.PostAsJsonAsync(app.School("expenses/categories"), new { Name = "Repairs" }))).GetProperty("id").GetGuid();
        // Expenses are posted as a multipart form, with the amount in major units as text.
        var form = new MultipartFormDataContent
        {
            { new StringContent(expenseCategory.ToString()), "ExpenseCategoryId" }, { new StringContent("Roof repair"), "Description" },
            { new StringContent("75.50"), "AmountMajor" }, { new StringContent("2025-02-03"), "ExpenseDate" },
        };
        await ReadAsync(_admin.PostAsync(app.School("expenses"), form));

        var dashboard = await ReadAsync(_admin.GetAsync(app.School("dashboard")));

        // The expected figures come from the school-wide bill list, so they hold whatever other
        // tests added, as long as all bills fit on the first page of 100.
        var bills = await BillsAsync("");
        Assert.Equal(bills.Count, dashboard.GetProperty("billCount").GetInt32());
        // The outstanding total leaves out cancelled bills, while the collected total adds
        // amountPaid across every bill.
        Assert.Equal(bills.Where(b => b.GetProperty("status").GetString() != "Cancelled").Sum(b => Dec(b, "amountDue")), Dec(dashboard, "totalOutstandingAmount"));
        Assert.Equal(bills.Sum(b => Dec(b, "amountPaid")), Dec(dashboard, "totalCollectedAmount"));
        Assert.Equal((await ReadAsync(_admin.GetAsync(app.School("payments")))).GetProperty("totalCount").GetInt32(), dashboard.GetProperty("paymentCount").GetInt32());
        Assert.Equal(Dec(await ReadAsync(_admin.GetAsync(app.School("expenses/summary"))), "totalMajor"), Dec(dashboard, "totalExpensesAmount"));
        // At least the 75.50 posted here; other tests may add more.
        Assert.True(Dec(dashboard, "totalExpensesAmount") >= 75.50m);
    }

    [Fact]
    public async Task Dashboard_charts_sum_fees_by_week_expenses_by_month_and_count_genders_by_class()
    {
        // Two students of the default gender, which the class helper notes is girls.
        var (classId, students) = await ClassAsync("Akos", "Edem");
        // Kwaku is set to male, so the class shows one male and two female.
        await app.AddStudentAsync(classId, "Kwaku", "Owusu", new() { ["Gender"] = "Male" });
        await TemplateAsync(await CategoryAsync("Charts"), 500m, 0, classId);
        var bills = await BillsAsync($"searchField=FirstName&search=Akos");
        var billId = bills.Single(b => b.GetProperty("studentId").GetGuid() == students[0]).GetProperty("id").GetGuid();
        // Dated payments on Akos's 500 bill: 100 and 50 fall in one week and 25 in the next.
        await PayAsync(billId, 100m, date: "2024-01-08");
        await PayAsync(billId, 50m, date: "2024-01-10");
        await PayAsync(billId, 25m, date: "2024-01-15");
        var expenseCategory = (await ReadAsync(_admin.PostAsJsonAsync(app.School("expenses/categories"), new { Name = "Chart costs" }))).GetProperty("id").GetGuid();
        // 10 and 15.25 fall in March and 40 in May, with nothing in April.
        foreach (var (amount, date) in new[] { ("10", "2023-03-02"), ("15.25", "2023-03-28"), ("40", "2023-05-01") })
            await ReadAsync(_admin.PostAsync(app.School("expenses"), new MultipartFormDataContent
            {
                { new StringContent(expenseCategory.ToString()), "ExpenseCategoryId" }, { new StringContent("Chart item"), "Description" },
                { new StringContent(amount), "AmountMajor" }, { new StringContent(date), "ExpenseDate" },
            }));

        // The fee chart is keyed by the start date of each week.
        var fees = (await ReadAsync(_admin.GetAsync(app.School($"dashboard/charts/fees-weekly?academicYearId={app.AcademicYearId}")))).EnumerateArray()
            .ToDictionary(p => p.GetProperty("bucket").GetString()!, p => Dec(p, "value"));
        var expenses = (await ReadAsync(_admin.GetAsync(app.School("dashboard/charts/expenses-monthly?from=2023-01-01&to=2023-12-31")))).EnumerateArray()
            .Select(p => (p.GetProperty("bucket").GetString(), Dec(p, "value"))).ToList();
        var genders = (await ReadAsync(_admin.GetAsync(app.School("dashboard/charts/gender-ratio")))).EnumerateArray()
            .Single(p => p.GetProperty("className").GetString()!.StartsWith("Class ") && p.GetProperty("male").GetInt32() == 1);

        // Both 2024-01-08 and 2024-01-10 fall in the week that starts on Sunday 2024-01-07: 100 +
        // 50 = 150.
        Assert.Equal(150m, fees["2024-01-07"]);
        // 2024-01-15 falls in the next week, which starts on 2024-01-14.
        Assert.Equal(25m, fees["2024-01-14"]);
        // March sums to 10 + 15.25 = 25.25 and is keyed by the first of the month. Empty April has
        // no entry, since the two-item list must match exactly.
        Assert.Equal([("2023-03-01", 25.25m), ("2023-05-01", 40m)], expenses);
        Assert.Equal(2, genders.GetProperty("female").GetInt32());
    }
}
