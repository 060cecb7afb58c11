/*
 * Drives the school's expense and store endpoints through the admin client of the shared MoneyApp
 * fixture, and through its signed-in parent client where a parent places or views store orders.
 * Small helpers create expense categories, multipart expense records and an inventory item with
 * one stocked variant, and VariantAsync re-reads a variant so a test can check its quantity after
 * each step. Every test in the class works on one fixture school, so created names get a random
 * suffix and most lookups filter to the ids the test made itself. Store orders are reported paid
 * through the fixture's Paystack helper before they are fulfilled or cancelled.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using ClosedXML.Excel;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Money;

/// <summary>
/// Expenses with their receipts and exports, and the school's store: the inventory catalogue, stock,
/// parents' store orders paid through Paystack and fulfilled or cancelled at the desk, and items issued
/// to students.
/// </summary>
public class StoreTests(MoneyApp app) : IClassFixture<MoneyApp>
{
    /// <summary>
    /// The fixture's admin client; every admin call in these tests goes through it, so they all act
    /// on the same school.
    /// </summary>
    private readonly HttpClient _admin = app.Admin;

    /// <summary>
    /// Appends the first six hex digits of a new Guid, for example "Utilities 3fa85c", so tests on
    /// the same fixture school and repeated runs don't collide on names.
    /// </summary>
    private static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N")[..6];

    /// <summary>
    /// Creates a fresh expense category and returns only its id, so each expense test filters and
    /// totals within its own category.
    /// </summary>
    private async Task<Guid> ExpenseCategoryAsync() =>
        (await ReadAsync(_admin.PostAsJsonAsync(app.School("expenses/categories"), new { Name = Unique("Utilities") }))).GetProperty("id").GetGuid();

    /// <summary>
    /// Posts an expense as multipart form data because it may carry a file; the amount goes as a
    /// major-unit string such as "300.00", the date as yyyy-MM-dd, and vendor and payment method
    /// are fixed.
    /// </summary>
    private Task<JsonElement> ExpenseAsync(Guid categoryId, string description, string amount, string date, byte[]? receipt = null)
    {
        var form = new MultipartFormDataContent
        {
            { new StringContent(categoryId.ToString()), "ExpenseCategoryId" }, { new StringContent(description), "Description" },
            { new StringContent(amount), "AmountMajor" }, { new StringContent(date), "ExpenseDate" }, { new StringContent("ECG"), "Vendor" },
            { new StringContent("BankTransfer"), "PaymentMethod" },
        };
        // Without a receipt the form has no Receipt part at all, which is how the water bill in
        // the receipts test is recorded.
        if (receipt is not null)
        {
            var file = new ByteArrayContent(receipt);
            // The part is labelled as a PDF and given a file name, so it arrives as an uploaded
            // file rather than a plain field.
            file.Headers.ContentType = new("application/pdf");
            form.Add(file, "Receipt", "receipt.pdf");
        }
        return ReadAsync(_admin.PostAsync(app.School("expenses"), form));
    }

    /// <summary>A category with an item and one variant of it, in stock.</summary>
    private async Task<(Guid Category, Guid Item, Guid Variant)> ItemAsync(string name, int quantity, string size = "M", int? reorderAt = null)
    {
        // Each call makes its own inventory category and item, so category-wide queries such as
        // sizes or deletion see only this item.
        var category = (await ReadAsync(_admin.PostAsJsonAsync(app.School("inventory/categories"), new { Name = Unique("Uniforms") }))).GetProperty("id").GetGuid();
        var item = (await ReadAsync(_admin.PostAsJsonAsync(app.School("inventory/items"), new { CategoryId = category, Name = Unique(name), UnitOfMeasure = "piece" }))).GetProperty("id").GetGuid();
        // The variant carries a unit cost of 12.50, which the dispersal summary later multiplies
        // by quantity; reorderAt stays null unless a test asks for a low-stock threshold.
        var variant = await ReadAsync(_admin.PostAsJsonAsync(app.School($"inventory/items/{item}/variants"),
            new { Label = name + " " + size, Size = size, QuantityOnHand = quantity, ReorderThreshold = reorderAt, UnitCostMajor = 12.5m }));
        return (category, item, variant.GetProperty("id").GetGuid());
    }

    /// <summary>
    /// Reads the whole item and picks out the variant by id, which is how tests see the current
    /// quantity on hand after adjustments, orders and issues.
    /// </summary>
    private async Task<JsonElement> VariantAsync(Guid item, Guid variant) =>
        (await ReadAsync(_admin.GetAsync(app.School($"inventory/items/{item}")))).GetProperty("variants").EnumerateArray().Single(v => v.GetProperty("id").GetGuid() == variant);

    [Fact]
    public async Task Expense_categories_are_created_listed_renamed_and_deleted()
    {
        // Created with a description, renamed through PUT, then checked in both the select list
        // and the paged list before deletion removes it from the select list.
        var name = Unique("Stationery");
        var category = await ReadAsync(_admin.PostAsJsonAsync(app.School("expenses/categories"), new { Name = name, Description = "Paper" }));
        var id = category.GetProperty("id").GetGuid();

        Assert.Contains((await ReadAsync(_admin.GetAsync(app.School("expenses/categories/select")))).EnumerateArray(), c => c.GetProperty("id").GetGuid() == id);
        var renamed = await ReadAsync(_admin.PutAsJsonAsync(app.School($"expenses/categories/{id}"), new { Name = name + " and ink", Description = "Paper and ink" }));
        Assert.Equal(name + " and ink", renamed.GetProperty("name").GetString());
        Assert.Contains((await ReadAsync(_admin.GetAsync(app.School("expenses/categories?pageSize=100")))).GetProperty("items").EnumerateArray(),
            c => c.GetProperty("name").GetString() == name + " and ink");
        // Deletion answers 204 with no body, so the status is checked directly instead of through
        // ReadAsync.
        Assert.Equal(HttpStatusCode.NoContent, (await _admin.DeleteAsync(app.School($"expenses/categories/{id}"))).StatusCode);
        Assert.DoesNotContain((await ReadAsync(_admin.GetAsync(app.School("expenses/categories/select")))).EnumerateArray(), c => c.GetProperty("id").GetGuid() == id);
    }

    [Fact]
    public async Task Expenses_are_recorded_with_receipts_filtered_changed_summed_and_deleted()
    {
        var category = await ExpenseCategoryAsync();
        // Any byte array works here; the download below must return these exact bytes.
        var receipt = Encoding.ASCII.GetBytes("%PDF-1.4 electricity receipt");
        var light = await ExpenseAsync(category, "Electricity bill", "300.00", "2022-04-05", receipt);
        var water = await ExpenseAsync(category, "Water bill", "120.50", "2022-05-06");

        // The receiptUrl from the create response is fetched with the admin client and must match
        // the uploaded bytes.
        Assert.Equal(receipt, await _admin.GetByteArrayAsync(light.GetProperty("receiptUrl").GetString()));
        // The April range plus the category filter keep only the electricity expense dated
        // 2022-04-05; the water bill of 2022-05-06 falls outside.
        var april = await ReadAsync(_admin.GetAsync(app.School($"expenses?expenseCategoryId={category}&from=2022-04-01&to=2022-04-30")));
        Assert.Equal(light.GetProperty("id").GetGuid(), Assert.Single(april.GetProperty("items").EnumerateArray()).GetProperty("id").GetGuid());
        Assert.Single((await ReadAsync(_admin.GetAsync(app.School($"expenses?expenseCategoryId={category}&search=water")))).GetProperty("items").EnumerateArray());

        // The update is multipart too; RemoveReceipt true drops the stored file, which the next
        // read shows as a null receiptUrl.
        var changed = await ReadAsync(_admin.PutAsync(app.School($"expenses/{light.GetProperty("id")}"), new MultipartFormDataContent
        {
            { new StringContent(category.ToString()), "ExpenseCategoryId" }, { new StringContent("Electricity bill (April)"), "Description" },
            { new StringContent("310.00"), "AmountMajor" }, { new StringContent("2022-04-05"), "ExpenseDate" }, { new StringContent("true"), "RemoveReceipt" },
        }));
        Assert.Equal(310m, changed.GetProperty("amountMajor").GetDecimal());
        Assert.Equal(JsonValueKind.Null, (await ReadAsync(_admin.GetAsync(app.School($"expenses/{light.GetProperty("id")}")))).GetProperty("receiptUrl").ValueKind);
        var summary = await ReadAsync(_admin.GetAsync(app.School($"expenses/summary?expenseCategoryId={category}")));
        // After the change the category holds 310.00 + 120.50 = 430.50 across two expenses.
        Assert.Equal(430.50m, summary.GetProperty("totalMajor").GetDecimal());
        Assert.Equal(2, summary.GetProperty("byCategory")[0].GetProperty("count").GetInt32());

        Assert.Equal(HttpStatusCode.NoContent, (await _admin.DeleteAsync(app.School($"expenses/{water.GetProperty("id")}"))).StatusCode);
        // Deleting the water bill leaves only the changed electricity expense, so the total falls
        // from 430.50 to 310.00.
        Assert.Equal(310m, (await ReadAsync(_admin.GetAsync(app.School($"expenses/summary?expenseCategoryId={category}")))).GetProperty("totalMajor").GetDecimal());
    }

    [Fact]
    public async Task Expenses_are_exported_to_a_workbook_and_a_pdf_with_their_total()
    {
        var category = await ExpenseCategoryAsync();
        var first = await ExpenseAsync(category, "Generator fuel", "250.00", "2021-06-01");
        var second = await ExpenseAsync(category, "Printer toner", "99.99", "2021-06-15");

        // Both export endpoints answer with JSON that DownloadAsync turns into file bytes; the
        // workbook is chosen by explicit ids, the PDF by category and a June 2021 range.
        var workbook = await app.DownloadAsync(await ReadAsync(_admin.GetAsync(app.School($"expenses/export?ids={first.GetProperty("id")}&ids={second.GetProperty("id")}"))));
        var pdf = await app.DownloadAsync(await ReadAsync(_admin.GetAsync(app.School($"expenses/export-pdf?expenseCategoryId={category}&from=2021-06-01&to=2021-06-30"))));

        using var sheet = new XLWorkbook(new MemoryStream(workbook));
        // Columns 3 to 5 of each used row are read as description, vendor and amount strings;
        // 250.00 reads back as "250".
        var rows = sheet.Worksheet("Expenses").RowsUsed().Select(r => (r.Cell(3).GetString(), r.Cell(4).GetString(), r.Cell(5).GetString())).ToList();
        Assert.Contains(("Generator fuel", "ECG", "250"), rows);
        Assert.Contains(("Printer toner", "ECG", "99.99"), rows);
        // The total row leaves the description empty and puts "Total" under vendor: 250.00 + 99.99
        // = 349.99.
        Assert.Contains(("", "Total", "349.99"), rows);
        var text = await SchoolApp.PdfTextAsync(pdf);
        Assert.Contains("Generator fuel", text);
        Assert.Contains("349.99", text);
    }

    [Fact]
    public async Task The_catalogue_lists_items_their_sizes_low_stock_and_variants_listed_for_sale()
    {
        // The S variant starts with 2 pieces against a reorder threshold of 5, so it counts as low
        // stock; the L variant added next has 30 against 5 and does not.
        var (category, item, small) = await ItemAsync("Sweater", 2, "S", reorderAt: 5);
        await ReadAsync(_admin.PostAsJsonAsync(app.School($"inventory/items/{item}/variants"), new { Label = "Sweater L", Size = "L", QuantityOnHand = 30, ReorderThreshold = 5 }));
        // The category is renamed before the queries below, which still find it by id.
        await ReadAsync(_admin.PutAsJsonAsync(app.School($"inventory/categories/{category}"), new { Name = Unique("Winter uniforms") }));

        var listed = await ReadAsync(_admin.PutAsJsonAsync(app.School($"inventory/items/{item}/variants/{small}/listing"), new { IsListedForSale = true, SalePriceMajor = 45m }));
        // Listing for sale without a SalePriceMajor is rejected, and its error text is checked
        // below.
        var unpriced = await _admin.PutAsJsonAsync(app.School($"inventory/items/{item}/variants/{small}/listing"), new { IsListedForSale = true });

        Assert.True(listed.GetProperty("isListedForSale").GetBoolean());
        Assert.Equal(45m, listed.GetProperty("salePriceMajor").GetDecimal());
        Assert.Contains("sale price is required", await unpriced.Content.ReadAsStringAsync());
        // The category's sizes come back as L then S, one entry per variant.
        Assert.Equal(["L", "S"], (await ReadAsync(_admin.GetAsync(app.School($"inventory/categories/{category}/sizes")))).EnumerateArray().Select(s => s.GetString()));
        var items = await ReadAsync(_admin.GetAsync(app.School($"inventory/items?categoryId={category}&search=sweater")));
        var variants = Assert.Single(items.GetProperty("items").EnumerateArray()).GetProperty("variants").EnumerateArray().ToList();
        // OrderBy on size == "L" puts S (false) before L (true), so the expected flags read low
        // stock for S and not for L.
        Assert.Equal([true, false], variants.OrderBy(v => v.GetProperty("size").GetString() == "L").Select(v => v.GetProperty("isLowStock").GetBoolean()));
        Assert.Contains((await ReadAsync(_admin.GetAsync(app.School("inventory/categories/select")))).EnumerateArray(), c => c.GetProperty("id").GetGuid() == category);
        // The parent portal's store for the student shows the listed S variant of this item at
        // 45.00 with its 2 pieces on hand.
        var store = await ReadAsync(app.Parent.GetAsync($"/parentapp/{app.AmaId}/inventory/store"));
        var onSale = Assert.Single(store.EnumerateArray(), v => v.GetProperty("itemId").GetGuid() == item);
        Assert.Equal((small, 45m, 2), (onSale.GetProperty("variantId").GetGuid(), onSale.GetProperty("salePriceMajor").GetDecimal(), onSale.GetProperty("quantityOnHand").GetInt32()));
    }

    [Fact]
    public async Task Stock_adjustments_change_the_quantity_on_hand_but_never_below_zero()
    {
        // The variant starts at 10 pieces; each adjustment below is a signed delta against the
        // current quantity.
        var (_, item, variant) = await ItemAsync("Socks", 10);
        var path = app.School($"inventory/items/{item}/variants/{variant}/adjustments");

        // 10 + 5 = 15.
        var restocked = await ReadAsync(_admin.PostAsJsonAsync(path, new { QuantityDelta = 5, Reason = "Restock", Notes = "Term delivery" }));
        // 15 − 20 would leave −5, so this adjustment is refused with a "below zero" message and
        // the quantity stays 15.
        var tooMany = await _admin.PostAsJsonAsync(path, new { QuantityDelta = -20, Reason = "Lost" });
        // 15 − 3 = 12, matching the quantity re-read from the item afterwards.
        var damaged = await ReadAsync(_admin.PostAsJsonAsync(path, new { QuantityDelta = -3, Reason = "Damaged" }));

        Assert.Equal(15, restocked.GetProperty("resultingQuantityOnHand").GetInt32());
        Assert.Contains("below zero", await tooMany.Content.ReadAsStringAsync());
        Assert.Equal(12, damaged.GetProperty("resultingQuantityOnHand").GetInt32());
        Assert.Equal(12, (await VariantAsync(item, variant)).GetProperty("quantityOnHand").GetInt32());
        // The history lists the later adjustment first, and the refused one is absent.
        var history = (await ReadAsync(_admin.GetAsync(path))).GetProperty("items").EnumerateArray().Select(a => (a.GetProperty("reason").GetString(), a.GetProperty("quantityDelta").GetInt32()));
        Assert.Equal([("Damaged", -3), ("Restock", 5)], history);
    }

    [Fact]
    public async Task Paid_store_orders_are_fulfilled_with_the_student_and_parent_named_or_cancelled_with_their_stock_returned()
    {
        // Ten ties listed at 25.00 each give the two orders below totals of 2 × 25 = 50 and 1 × 25
        // = 25.
        var (_, item, variant) = await ItemAsync("Tie", 10);
        await ReadAsync(_admin.PutAsJsonAsync(app.School($"inventory/items/{item}/variants/{variant}/listing"), new { IsListedForSale = true, SalePriceMajor = 25m }));
        // Each order is placed by the parent client for the parent's student and yields the
        // reference that Paystack is later told was paid.
        async Task<string> OrderAsync(int quantity) =>
            (await ReadAsync(app.Parent.PostAsJsonAsync($"/parentapp/{app.AmaId}/inventory/orders", new { VariantId = variant, Quantity = quantity }))).GetProperty("reference").GetString()!;
        var first = await OrderAsync(2);
        var second = await OrderAsync(1);
        // Stock drops by the 3 ordered pieces as soon as the orders exist, before any payment: 10
        // − 2 − 1 = 7.
        Assert.Equal(7, (await VariantAsync(item, variant)).GetProperty("quantityOnHand").GetInt32());
        // Keeps only this test's two orders, first one first, as status and total pairs, so other
        // orders in the shared school don't interfere.
        async Task<List<(string?, decimal)>> ParentSeesAsync() => [.. (await ReadAsync(app.Parent.GetAsync($"/parentapp/{app.AmaId}/inventory/orders"))).GetProperty("items").EnumerateArray()
            .Where(o => o.GetProperty("referenceNo").GetString() is { } r && (r == first || r == second)).OrderBy(o => o.GetProperty("referenceNo").GetString() != first)
            .Select(o => (o.GetProperty("status").GetString(), o.GetProperty("totalMajor").GetDecimal()))];
        Assert.Equal([("PendingPayment", 50m), ("PendingPayment", 25m)], await ParentSeesAsync());
        // The reported charge carries metadata naming it an inventory purchase.
        Assert.Equal("inventory-purchase", (await app.PaystackPaidAsync(first)).GetProperty("metadata").GetProperty("paymentType").GetString());
        await app.PaystackPaidAsync(second);
        async Task<List<JsonElement>> OrdersAsync() => (await ReadAsync(_admin.GetAsync(app.School("inventory/orders?pageSize=100")))).GetProperty("items").EnumerateArray()
            .Where(o => o.GetProperty("variantId").GetGuid() == variant).ToList();
        // The admin list may lag behind the reported payments, so the test waits until both of
        // this variant's orders read Paid.
        var paid = await SchoolApp.EventuallyAsync(OrdersAsync, o => o.All(x => x.GetProperty("status").GetString() == "Paid"));
        var firstOrder = paid.Single(o => o.GetProperty("referenceNo").GetString() == first);
        var secondOrder = paid.Single(o => o.GetProperty("referenceNo").GetString() == second);

        var fulfilled = await ReadAsync(_admin.PostAsync(app.School($"inventory/orders/{firstOrder.GetProperty("id")}/fulfill"), null));
        // Cancelling the paid one-piece order returns its piece to stock, while the fulfilled
        // order keeps its two out: 7 + 1 = 8.
        await ReadAsync(_admin.PostAsync(app.School($"inventory/orders/{secondOrder.GetProperty("id")}/cancel"), null));

        Assert.Equal("Fulfilled", fulfilled.GetProperty("status").GetString());
        // The fulfilled order names the student and the parent who ordered and keeps a real,
        // non-empty parent id.
        Assert.Equal("Ama Mensah", fulfilled.GetProperty("studentName").GetString());
        Assert.Equal("Efua Mensah", fulfilled.GetProperty("parentName").GetString());
        Assert.Equal(firstOrder.GetProperty("parentId").GetGuid(), fulfilled.GetProperty("parentId").GetGuid());
        Assert.NotEqual(Guid.Empty, fulfilled.GetProperty("parentId").GetGuid());
        Assert.Equal(50m, fulfilled.GetProperty("totalMajor").GetDecimal());
        Assert.Equal(8, (await VariantAsync(item, variant)).GetProperty("quantityOnHand").GetInt32());
        Assert.Equal(["Fulfilled", "Cancelled"], (await OrdersAsync()).OrderBy(o => o.GetProperty("referenceNo").GetString() != first).Select(o => o.GetProperty("status").GetString()));
        Assert.Equal([("Fulfilled", 50m), ("Cancelled", 25m)], await ParentSeesAsync());
        var issued = await ReadAsync(_admin.GetAsync(app.School($"inventory/dispersals?variantId={variant}")));
        // Fulfilment also records an issue of the two pieces to the student who ordered them.
        Assert.Equal((app.AmaId, 2), (issued.GetProperty("items")[0].GetProperty("recipientStudentId").GetGuid(), issued.GetProperty("items")[0].GetProperty("quantity").GetInt32()));
    }

    [Fact]
    public async Task Stock_is_issued_to_one_student_and_in_a_batch_to_a_class_and_summed_in_history_and_summary()
    {
        // Twenty A4 exercise books start in stock for the single and batch issues below.
        var (_, item, variant) = await ItemAsync("Exercise book", 20, "A4");
        var recipients = await ReadAsync(_admin.GetAsync(app.School("inventory/dispersals/recipients?type=Student&search=Kofi")));
        var kofi = Assert.Single(recipients.EnumerateArray(), r => r.GetProperty("id").GetGuid() == app.KofiId);
        // Batch candidates for the class are its students, here the two made by MoneyApp.
        var candidates = await ReadAsync(_admin.GetAsync(app.School($"inventory/dispersals/batch-candidates?type=Student&classRoomId={app.ClassId}")));

        // A single issue of 2 to one student.
        await ReadAsync(_admin.PostAsJsonAsync(app.School("inventory/dispersals"), new { VariantId = variant, Quantity = 2, RecipientType = "Student", RecipientStudentId = app.KofiId }));
        // The batch gives 3 to each candidate id: 2 recipients, 6 pieces.
        var batch = await ReadAsync(_admin.PostAsJsonAsync(app.School("inventory/dispersals/batch"), new
        {
            VariantId = variant, RecipientType = "Student", RecipientIds = candidates.EnumerateArray().Select(c => c.GetProperty("id").GetGuid()), QuantityPerRecipient = 3,
        }));

        Assert.Equal("Kofi Boateng", kofi.GetProperty("name").GetString());
        // Candidates come back in the order the fixture added its students.
        Assert.Equal([app.AmaId, app.KofiId], candidates.EnumerateArray().Select(c => c.GetProperty("id").GetGuid()));
        Assert.Equal((2, 6), (batch.GetProperty("issuedCount").GetInt32(), batch.GetProperty("totalQuantity").GetInt32()));
        // 20 − 2 − 6 = 12 left.
        Assert.Equal(12, (await VariantAsync(item, variant)).GetProperty("quantityOnHand").GetInt32());
        var history = await ReadAsync(_admin.GetAsync(app.School($"inventory/dispersals?variantId={variant}&studentId={app.KofiId}")));
        // That student received 2 singly plus 3 in the batch, 5 in all.
        Assert.Equal(5, history.GetProperty("items").EnumerateArray().Sum(r => r.GetProperty("quantity").GetInt32()));
        var summary = Assert.Single((await ReadAsync(_admin.GetAsync(app.School($"inventory/dispersals/summary?variantId={variant}&groupBy=Variant")))).EnumerateArray());
        // The summary for the variant counts 8 pieces in 3 issues, costed at 12.50 each: 8 × 12.50
        // = 100.00.
        Assert.Equal((8, 3, 100m), (summary.GetProperty("totalQuantity").GetInt32(), summary.GetProperty("dispersalCount").GetInt32(), summary.GetProperty("totalCostMajor").GetDecimal()));
    }

    [Fact]
    public async Task Variants_items_and_categories_are_deleted_only_once_nothing_depends_on_them()
    {
        // Both variants start with 5 pieces, so only the item's structure decides the deletes
        // below.
        var (category, item, first) = await ItemAsync("Cap", 5);
        var second = (await ReadAsync(_admin.PostAsJsonAsync(app.School($"inventory/items/{item}/variants"), new { Label = "Cap L", Size = "L", QuantityOnHand = 5 }))).GetProperty("id").GetGuid();

        // A variant other than the last can be deleted.
        Assert.Equal(HttpStatusCode.NoContent, (await _admin.DeleteAsync(app.School($"inventory/items/{item}/variants/{second}"))).StatusCode);
        // The item's last variant cannot be deleted, and a category that still holds the item
        // cannot be either.
        var lastVariant = await _admin.DeleteAsync(app.School($"inventory/items/{item}/variants/{first}"));
        var fullCategory = await _admin.DeleteAsync(app.School($"inventory/categories/{category}"));

        Assert.Contains("at least one variant", await lastVariant.Content.ReadAsStringAsync());
        Assert.Contains("has items in it", await fullCategory.Content.ReadAsStringAsync());
        // Deleting the item itself succeeds, after which its now-empty category can go and the
        // item reads 404.
        Assert.Equal(HttpStatusCode.NoContent, (await _admin.DeleteAsync(app.School($"inventory/items/{item}"))).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await _admin.DeleteAsync(app.School($"inventory/categories/{category}"))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _admin.GetAsync(app.School($"inventory/items/{item}"))).StatusCode);
    }
}
