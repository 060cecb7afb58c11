/*
 * Builds the navigation entries and screens for the school store and the timetable's school days,
 * offering each only to users with the matching permission. Most screens are made by
 * SchoolModules.Module from an API path, a set of columns, an empty-list message and a function
 * that builds the row actions. Each action opens a form whose submit callback checks the input,
 * then calls the school's API through m.Api and m.School, or returns a local refusal shaped like
 * an API failure. Stock rows are built by flattening each item into one row per variant, so
 * variant actions carry both the item id and the variant id. School days open a periods screen
 * through main.Navigate, and the periods screen navigates back the same way.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>
/// The school's store (what is in stock, what is running low, who has been given what) and the
/// timetable's school days and their periods.
/// </summary>
public static class StoresModules
{
    /// <summary>
    /// Yields three store entries for "inventory.view" and two timetable entries for
    /// "timetable.view", so a user with neither gets an empty sequence. Each entry holds a factory
    /// lambda, so no screen is built while the list is made.
    /// </summary>
    public static IEnumerable<NavItem> For(MainViewModel main)
    {
        if (main.Me.Can("inventory.view"))
        {
            yield return new NavItem("Stock", () => Stock(main));
            yield return new NavItem("Issued items", () => Issued(main));
            yield return new NavItem("Stock categories", () => StockCategories(main));
        }
        if (main.Me.Can("timetable.view"))
        {
            yield return new NavItem("Timetable", () => new TimetableViewModel(main));
            yield return new NavItem("School days", () => SchoolDays(main));
        }
    }

    /// <summary>
    /// The choices for the stock adjustment's Reason field. The form preselects "Restock", and the
    /// chosen option's Id is sent as the adjustment's reason.
    /// </summary>
    private static readonly string[] Reasons = ["Restock", "Correction", "Damaged", "Lost"];

    /// <summary>
    /// A failed ApiResult carrying one message, with status 0 and no data. Form callbacks return it
    /// to reject input before any request is sent, in the same shape as a failed API call.
    /// </summary>
    private static ApiResult Refuse(string message) => new(false, 0, default, null, [message]);

    /// <summary>
    /// Stock is one line per size or type of one item (a "variant"), so the screen flattens each
    /// item's variants into their own rows, carrying the item's name and category with each so
    /// the table reads whole.
    /// </summary>
    private static IEnumerable<JsonElement> Variants(JsonElement item)
    {
        // An item with no "variants" array yields no rows, so it does not appear on the Stock
        // screen at all.
        if (!item.TryGetProperty("variants", out var list) || list.ValueKind != JsonValueKind.Array)
        {
            yield break;
        }
        foreach (var variant in list.EnumerateArray())
        {
            // JsonElement is read-only, so each variant is re-parsed into a JsonObject that can
            // take the item's fields. An item field replaces any variant property with the same
            // name. For example, the item's "description" wins over a variant's own. The variant's
            // "isActive" is kept, and the item's flag goes under "itemActive", so the Status
            // column can check both.
            var copy = JsonNode.Parse(variant.GetRawText())!.AsObject();
            copy["itemId"] = J.Str(item, "id");
            copy["itemName"] = J.Str(item, "name");
            copy["categoryId"] = J.Str(item, "categoryId");
            copy["categoryName"] = J.Str(item, "categoryName");
            copy["unitOfMeasure"] = J.Str(item, "unitOfMeasure");
            copy["description"] = J.Str(item, "description");
            copy["itemActive"] = J.Bool(item, "isActive");
            // Turned back into a JsonElement so expanded rows have the same type as the rows the
            // module reads directly.
            yield return JsonSerializer.SerializeToElement(copy);
        }
    }

    /// <summary>
    /// Every student or staff member on one list of the school, page by page, labelled however
    /// the picker likes.
    /// </summary>
    private static async Task<List<Option>> AllPeople(ModuleViewModel m, string path, Func<JsonElement, string> label)
    {
        var options = new List<Option>();
        // At most 50 pages of 100, so a picker offers no more than 5,000 people.
        for (var page = 1; page <= 50; page++)
        {
            var result = await m.Api.GetAsync(m.School($"{path}?page={page}&pageSize=100"));
            // One failed page puts its problems on the module and discards the pages already
            // gathered. IssueForm only checks m.HasError after both of its lists are loaded.
            if (!result.Ok)
            {
                m.Error = result.Problems;
                return [];
            }
            options.AddRange(J.Items(result.Data).Select(e => new Option(J.Str(e, "id"), label(e))));
            // Paging goes on only while the response is an object with "hasNextPage" set to true.
            // A bare array, a missing flag or false ends the loop after the current page.
            if (result.Data.ValueKind != JsonValueKind.Object
                || !result.Data.TryGetProperty("hasNextPage", out var next)
                || next.ValueKind != JsonValueKind.True)
            {
                break;
            }
        }
        return options;
    }

    /// <summary>
    /// The list comes from /inventory/items, and expand: Variants turns each item into its variant
    /// rows. Every column below therefore reads a variant row enriched with the item's fields, and
    /// filterBy works on the Category column.
    /// </summary>
    private static ModuleViewModel Stock(MainViewModel main) => SchoolModules.Module(main,
        "Stock",
        "What is in the store, by size or type. Choose Actions on a line to issue, add or take out stock.",
        "/inventory/items", [
            new("Item", e => J.Str(e, "itemName"), 2),
            new("Category", e => J.Str(e, "categoryName"), 1),
            new("Size or type", e => J.Str(e, "label"), 1),
            new("Size", e => J.Str(e, "size"), 1),
            new("In stock", e => J.Int(e, "quantityOnHand").ToString("N0"), 1),
            new("Reorder at", e => e.TryGetProperty("reorderThreshold", out var t)
                && t.ValueKind == JsonValueKind.Number ? t.GetInt32().ToString("N0") : ""),
            new("Unit cost", e => e.TryGetProperty("unitCostMajor", out var c)
                && c.ValueKind == JsonValueKind.Number ? J.Money(e, "unitCostMajor") : ""),
            new("Status", e => !J.Bool(e, "isActive") || !J.Bool(e, "itemActive") ? "Not in use"
                : J.Bool(e, "isLowStock") ? "Running low" : "OK"),
        ],
        "Nothing in stock yet. Add the first item.",
        actions: m => {
            // Issuing needs "inventory.disperse" and every other change needs "inventory.manage".
            // A user can hold either one without the other. The boolean after each title is true
            // for the actions that use the chosen row.
            var list = new List<ModuleAction>();
            var spend = main.Me.Can("inventory.disperse");
            var manage = main.Me.Can("inventory.manage");
            if (manage)
            {
                // Passing null asks ItemForm for the new-item form, which also takes the first
                // size or type. The ! silences null even though ItemForm returns null when there
                // are no categories.
                list.Add(new ModuleAction("Add an item", false, _ =>
                    SchoolModules.Page(m, () => ItemForm(m, null)!, "Item added."), null, true));
            }
            if (spend)
            {
                list.Add(new ModuleAction("Issue", true, row =>
                    SchoolModules.Show(m, () => IssueForm(m, row), "Stock issued."), null, true));
            }
            if (manage)
            {
                list.Add(new ModuleAction("Add or take out stock", true, row =>
                    SchoolModules.Show(m, () => Task.FromResult<FormViewModel?>(new FormViewModel(
                        "Add or take out stock: " + row.Str("itemName") + " " + row.Str("label"),
                        $"Now in stock: {J.Int(row.Json, "quantityOnHand"):N0}. Write a minus for stock taken out, for example -3.",
                        "Save",
                        [
                            new NumberField("QuantityDelta", "Change in quantity", null) { Required = true },
                            new ChoiceField("Reason", "Why", SchoolModules.Plain(Reasons), "Restock") { Required = true },
                            new TextField("Notes", "Note (needed for damaged or lost)") { Multiline = true },
                        ],
                        f => {
                            // An empty or unreadable value is refused, and so is a fraction such
                            // as 2.5. A whole number such as -3 passes and is sent as -3, and 0
                            // also passes this check.
                            if (!f.Field<NumberField>("QuantityDelta").TryGet(out var change) || change != decimal.Truncate(change))
                            {
                                return Task.FromResult(Refuse("The change in quantity must be a whole number."));
                            }
                            // "itemId" was copied onto the row by Variants, and row.Id is the
                            // variant's own id, so the adjustment targets a single size or type.
                            return m.Api.PostAsync(
                                m.School($"/inventory/items/{row.Str("itemId")}/variants/{row.Id}/adjustments"),
                                new {
                                    quantityDelta = (int)change,
                                    reason = f.Field<ChoiceField>("Reason").Selected!.Id,
                                    notes = f.Field<TextField>("Notes").JsonValue,
                                });
                        })), "Stock updated."), null, false));
                // Uses ItemForm with the row, which edits only the item's shared fields (category,
                // name, unit, description, in use) and not this variant.
                list.Add(new ModuleAction("Change item", true, row =>
                    SchoolModules.Show(m, async () => await ItemForm(m, row), "Item saved."), null, false));
                // Prefilled from the row, with no quantity field, so the stock count changes only
                // through the adjustment action.
                list.Add(new ModuleAction("Change this size or type", true, row =>
                    SchoolModules.Show(m, () => Task.FromResult<FormViewModel?>(new FormViewModel(
                        "Change: " + row.Str("itemName") + " " + row.Str("label"), "",
                        "Save",
                        VariantFields(row.Json),
                        f => m.Api.PutAsync(m.School($"/inventory/items/{row.Str("itemId")}/variants/{row.Id}"),
                            f.JsonBody()))),
                        "Saved."), null, false));
                // A default element gives an empty form: label "Standard", no numbers, ticked as
                // in use, plus a starting quantity. The new variant is added to the row's item.
                list.Add(new ModuleAction("Add a size or type", true, row =>
                    SchoolModules.Show(m, () => Task.FromResult<FormViewModel?>(new FormViewModel(
                        "Add a size or type: " + row.Str("itemName"), "",
                        "Add",
                        VariantFields(default, includeQuantity: true),
                        f => m.Api.PostAsync(m.School($"/inventory/items/{row.Str("itemId")}/variants"),
                            f.JsonBody()))),
                        "Added."), null, false));
                // The path needs both the item id and the variant id, as the other variant actions
                // do.
                list.Add(new ModuleAction("Delete this size or type", true, row =>
                    SchoolModules.Delete(m, $"/inventory/items/{row.Str("itemId")}/variants/{row.Id}",
                        $"Delete {row.Str("itemName")} {row.Str("label")}?",
                        "This only works if nothing has been issued from it.", "Delete", "Deleted."), null, false));
            }
            return list;
        },
        expand: Variants, filterBy: "Category", filterAll: "All categories");

    /// <summary>The fields one size-or-type line takes, shared by Add and Change.</summary>
    private static List<FormField> VariantFields(JsonElement v, bool includeQuantity = false)
    {
        // Num returns null unless the property exists and is a JSON number. A default element is
        // not an object, so for a new line every number field starts empty.
        string G(string n) => J.Str(v, n);
        decimal? Num(string n) => v.ValueKind == JsonValueKind.Object && v.TryGetProperty(n, out var p)
            && p.ValueKind == JsonValueKind.Number ? p.GetDecimal() : null;
        var fields = new List<FormField>
        {
            new TextField("Label", "Name of this size or type", v.ValueKind == JsonValueKind.Object ? G("label") : "Standard") { Required = true },
            new TextField("Size", "Size (optional)", G("size")),
            new TextField("Color", "Colour (optional)", G("color")),
            new TextField("Sku", "Code (optional)", G("sku")),
        };
        if (includeQuantity)
        {
            // Only new lines get a starting quantity, which defaults to 0.
            fields.Add(new NumberField("QuantityOnHand", "Number in stock now", 0) { Required = true });
        }
        fields.Add(new NumberField("ReorderThreshold", "Tell me when it falls to (optional)", Num("reorderThreshold")));
        fields.Add(new NumberField("UnitCostMajor", "Cost of one (optional)", Num("unitCostMajor")));
        // A new line starts ticked as in use. An existing line follows its stored "isActive".
        fields.Add(new CheckField("IsActive", "In use", v.ValueKind != JsonValueKind.Object || J.Bool(v, "isActive")));
        return fields;
    }

    /// <summary>One item and, when it is new, its first size or type, on one form.</summary>
    private static async Task<FormViewModel?> ItemForm(ModuleViewModel m, Row? row)
    {
        // With no categories, the Required category choice could never be filled. So the module
        // shows an error and no form is returned.
        var categories = await m.OptionsAsync("/inventory/categories/select", "name", "id");
        if (categories.Count == 0)
        {
            m.Error = "Add a stock category first (under Stock categories).";
            return null;
        }
        var fields = new List<FormField>
        {
            new ChoiceField("CategoryId", "Category", categories, row?.Str("categoryId")) { Required = true, Section = "Item" },
            new TextField("Name", "Item name", row?.Str("itemName")) { Required = true, Section = "Item" },
            new TextField("UnitOfMeasure", "Counted in", row?.Str("unitOfMeasure") is { Length: > 0 } u ? u : "piece")
                { Required = true, Section = "Item", Hint = "For example piece, pair, box." },
            new TextField("Description", "Description (optional)", row?.Str("description")) { Section = "Item", Wide = true },
        };
        if (row is not null)
        {
            // Ticked from the item's own flag ("itemActive"), not the variant's "isActive" that
            // the row also carries.
            fields.Add(new CheckField("IsActive", "In use", J.Bool(row.Json, "itemActive")) { Section = "Item" });
        }
        else
        {
            // A new item gets the variant fields without IsActive, since its first line is always
            // sent as in use. Each key is given a "V" prefix, such as "VLabel", and the submit
            // callback reads them by those keys. Renaming a key here therefore needs the same
            // change below.
            foreach (var f in VariantFields(default, includeQuantity: true).Where(f => f.Key != "IsActive"))
            {
                // The same fields as any size or type line, kept in the first size or type's
                // section so they read as one group rather than running into the item's own.
                FormField first = f switch {
                    TextField t => new TextField("V" + t.Key, t.Label, t.Text) { Required = t.Required, Section = "First size or type" },
                    NumberField n => new NumberField("V" + n.Key, n.Label, n.TryGet(out var d) ? d : null) { Required = n.Required, Section = "First size or type" },
                    _ => f,
                };
                fields.Add(first);
            }
        }
        return new FormViewModel(row is null ? "Add an item" : "Change item", "",
            row is null ? "Add item" : "Save", fields,
            async f => {
                // For a new item, "row is null" short-circuits, so the IsActive field (which only
                // exists when editing) is never looked up and isActive is true.
                var item = new {
                    categoryId = f.Field<ChoiceField>("CategoryId").JsonValue,
                    name = f.Field<TextField>("Name").JsonValue,
                    unitOfMeasure = f.Field<TextField>("UnitOfMeasure").JsonValue,
                    description = f.Field<TextField>("Description").JsonValue,
                    isActive = row is null || f.Field<CheckField>("IsActive").Checked,
                };
                if (row is not null)
                {
                    // Editing sends only the item. Its variants are changed through their own row
                    // actions.
                    return await m.Api.PutAsync(m.School($"/inventory/items/{row.Str("itemId")}"), item);
                }
                // A new item takes two calls: the item is created first, and its returned "id" is
                // then used to add the first variant. If the second call fails, the item exists
                // with no variant, so it has no line on the Stock screen. The refusal says so.
                var created = await m.Api.PostAsync(m.School("/inventory/items"), item);
                if (!created.Ok)
                {
                    return created;
                }
                var add = await m.Api.PostAsync(m.School($"/inventory/items/{J.Str(created.Data, "id")}/variants"), new {
                    label = f.Field<TextField>("VLabel").JsonValue,
                    size = f.Field<TextField>("VSize").JsonValue,
                    color = f.Field<TextField>("VColor").JsonValue,
                    sku = f.Field<TextField>("VSku").JsonValue,
                    quantityOnHand = (int)((f.Field<NumberField>("VQuantityOnHand").JsonValue as decimal?) ?? 0m),
                    reorderThreshold = ToInt(f.Field<NumberField>("VReorderThreshold")),
                    unitCostMajor = f.Field<NumberField>("VUnitCostMajor").JsonValue,
                    isActive = true,
                });
                return add.Ok ? add : Refuse("The item was saved, but its first size or type was not: " + add.Problems);
            });
    }

    /// <summary>
    /// Any non-decimal JsonValue, such as an empty field, gives null. A decimal is cast, so 12.9
    /// becomes 12, with the same overflow rule as above.
    /// </summary>
    private static int? ToInt(NumberField f) => f.JsonValue is decimal d ? (int)d : null;

    private static async Task<FormViewModel?> IssueForm(ModuleViewModel m, Row row)
    {
        // Both lists are loaded in full before the form opens. Each label adds the class or the
        // employee number so that people with the same name can be told apart.
        var students = await AllPeople(m, "/students", e => $"{J.Str(e, "firstName")} {J.Str(e, "lastName")} ({J.Str(e, "className")})");
        var staff = await AllPeople(m, "/staff", e => $"{J.Str(e, "firstName")} {J.Str(e, "lastName")} ({J.Str(e, "employeeNumber")})");
        if (m.HasError)
        {
            return null;
        }
        return new FormViewModel("Issue: " + row.Str("itemName") + " " + row.Str("label"),
            $"In stock: {J.Int(row.Json, "quantityOnHand"):N0}. Choose a student or a staff member, not both.",
            "Issue",
            [
                new ChoiceField("Student", "Student", students),
                new ChoiceField("Staff", "Staff member", staff),
                new NumberField("Quantity", "How many", 1) { Required = true },
                new TextField("Reference", "Reference (optional)"),
                new TextField("Notes", "Note (optional)"),
            ],
            f => {
                var student = f.Field<ChoiceField>("Student").Selected;
                var worker = f.Field<ChoiceField>("Staff").Selected;
                // Refuses when neither a student nor a staff member is chosen, and also when both
                // are.
                if ((student is null) == (worker is null))
                {
                    return Task.FromResult(Refuse("Choose either a student or a staff member."));
                }
                // The count must be a whole number of at least 1, so 0 and 1.5 are refused. It is
                // not compared with the stock on hand here.
                if (!f.Field<NumberField>("Quantity").TryGet(out var quantity) || quantity != decimal.Truncate(quantity) || quantity < 1)
                {
                    return Task.FromResult(Refuse("How many must be a whole number, at least 1."));
                }
                return m.Api.PostAsync(m.School("/inventory/dispersals"), new {
                    variantId = row.Id,
                    quantity = (int)quantity,
                    staffRelease = student is not null ? "Student" : "Staff",
                    studentId = student?.Id,
                    staffId = worker?.Id,
                    reference = f.Field<TextField>("Reference").JsonValue,
                    notes = f.Field<TextField>("Notes").JsonValue,
                });
            });
    }

    /// <summary>
    /// A read-only list of dispersals. The actions function returns nothing, so issuing happens
    /// only from the Stock screen.
    /// </summary>
    private static ModuleViewModel Issued(MainViewModel main) => SchoolModules.Module(main,
        "Issued items",
        "Everything that has been given out of the store.",
        "/inventory/dispersals", [
            new("Date", e => J.Date(e, "issuedAt"), 1),
            new("Item", e => J.Str(e, "itemName"), 2),
            new("Size or type", e => J.Str(e, "variantLabel"), 1),
            new("How many", e => J.Int(e, "quantity").ToString("N0")),
            new("Given to", e => new[] { "recipientStudentName", "recipientStaffName", "recipientApplicationName" }
                .Select(k => J.Str(e, k)).FirstOrDefault(v => v.Length > 0) ?? "", 2),
            new("Issued by", e => J.Str(e, "issuedByName")),
            new("Reference", e => J.Str(e, "reference")),
        ],
        "Nothing has been issued yet. Issue stock from the Stock page.",
        actions: _ => []);

    private static ModuleViewModel StockCategories(MainViewModel main) => SchoolModules.Module(main,
        "Stock categories",
        "The groups the school's stock is sorted into, such as uniforms or books.",
        "/inventory/categories", [
            new("Category", e => J.Str(e, "name"), 2),
            new("Description", e => J.Str(e, "description"), 3),
        ],
        "No stock categories yet. Add the first one.",
        actions: m => {
            // Viewers without "inventory.manage" get the list with no actions at all.
            if (!main.Me.Can("inventory.manage"))
            {
                return [];
            }
            return [
                new ModuleAction("Add a category", false, _ => SchoolModules.Show(m, () => Task.FromResult<FormViewModel?>(new FormViewModel(
                    "Add a stock category", "", "Add category",
                    [new TextField("Name", "Category name") { Required = true }, new TextField("Description", "Description (optional)")],
                    f => m.Api.PostAsync(m.School("/inventory/categories"), f.JsonBody()))), "Category added."), null, true),
                new ModuleAction("Change category", true, row => SchoolModules.Show(m, () => Task.FromResult<FormViewModel?>(new FormViewModel(
                    $"Change category: {row}", "", "Save",
                    [new TextField("Name", "Category name", row.Str("name")) { Required = true },
                     new TextField("Description", "Description (optional)", row.Str("description"))],
                    f => m.Api.PutAsync(m.School($"/inventory/categories/{row.Id}"), f.JsonBody()))), "Category saved."), null, false),
                new ModuleAction("Delete category", true, row => SchoolModules.Delete(m, $"/inventory/categories/{row.Id}",
                    $"Delete the category {row}?", "This only works if no item is in it.", "Delete", "Category deleted."), null, false),
            ];
        });

    /// <summary>
    /// Parses the stored time with the invariant culture and shows it on a 12-hour clock, so
    /// "13:45:00" becomes "1:45 PM". Text that does not parse is shown unchanged.
    /// </summary>
    private static string ClockText(string value)
        => TimeOnly.TryParse(value, CultureInfo.InvariantCulture, out var t) ? t.ToString("h:mm tt", CultureInfo.InvariantCulture) : value;

    /// <summary>
    /// A new period begins where the last one ends, which is how a school fills up a day: the
    /// start can still be changed afterwards for a gap or an overlap.
    /// </summary>
    private static TimeOnly? LastEnd(ModuleViewModel m) => m.AllRows
        .OrderByDescending(r => J.Int(r.Json, "order"))
        .Select(r => ClockTime(r.Str("endTime")))
        .FirstOrDefault(t => t is not null);

    /// <summary>
    /// Returns null for text that does not parse, which leaves a time picker empty.
    /// </summary>
    private static TimeOnly? ClockTime(string value)
        => TimeOnly.TryParse(value, CultureInfo.InvariantCulture, out var t) ? t : (TimeOnly?)null;

    /// <summary>
    /// A school day, with the lessons and breaks that make it up underneath it. Each class is
    /// given the school day it follows.
    /// </summary>
    private static ModuleViewModel SchoolDays(MainViewModel main) => SchoolModules.Module(main,
        "School days",
        "The lessons and breaks of a school day. Open one to set its periods, then give it to the classes that use it.",
        "/timetable/period-groups", [
            new("School day", e => J.Str(e, "name"), 2),
            new("Classes using it", e => J.Int(e, "classRoomCount").ToString("N0")),
        ],
        "No school day yet. Add one, then add its periods.",
        actions: m => {
            // Opening a day's periods needs only view access. Management actions are added after
            // this only with "timetable.manage".
            var list = new List<ModuleAction>
            {
                new("Open periods", true, row => {
                    // The row's text becomes the periods screen's title, and its id scopes that
                    // screen's API path.
                    main.Navigate(Periods(main, row.Id, row.ToString()));
                    return Task.CompletedTask;
                }, null, true),
            };
            if (!main.Me.Can("timetable.manage"))
            {
                return list;
            }
            list.Add(new ModuleAction("Add a school day", false, _ => SchoolModules.Show(m, () => Task.FromResult<FormViewModel?>(
                new FormViewModel("Add a school day", "", "Add",
                    [new TextField("Name", "Name", "Primary") { Required = true }],
                    f => m.Api.PostAsync(m.School("/timetable/period-groups"), f.JsonBody()))), "School day added."), null, true));
            list.Add(new ModuleAction("Rename", true, row => SchoolModules.Show(m, () => Task.FromResult<FormViewModel?>(new FormViewModel(
                $"Rename: {row}", "", "Save",
                [new TextField("Name", "Name", row.Str("name")) { Required = true }],
                f => m.Api.PutAsync(m.School($"/timetable/period-groups/{row.Id}"), f.JsonBody()))), "Saved."), null, false));
            list.Add(new ModuleAction("Choose the classes", true, row => SchoolModules.Show(m, async () => {
                // Loads every class and a map from day id to day name built from this module's
                // rows. It then asks for each class's current day, with all the requests running
                // at once. A class whose lookup fails is treated as having no day.
                var classes = await m.OptionsAsync("/classes/select", "className", "id");
                // Ids are compared as text, so the map and the comparisons below ignore case.
                var days = m.AllRows.ToDictionary(r => r.Id.ToString(), r => r.ToString(), StringComparer.OrdinalIgnoreCase);
                var current = await Task.WhenAll(classes.Select(async c => {
                    var period = await m.Api.GetAsync(m.School($"/timetable/classes/{c.Id}/period-group"));
                    return (c, day: period.Ok ? J.Str(period.Data, "periodGroupId") : "");
                }));
                // Classes already on this day are named in the form's hint and not offered as
                // ticks.
                var here = current.Where(x => string.Equals(x.day, row.Id.ToString(), StringComparison.OrdinalIgnoreCase))
                    .Select(x => x.c.Name).ToList();
                var open = current.Where(x => !string.Equals(x.day, row.Id.ToString(), StringComparison.OrdinalIgnoreCase))
                    .Select(x => new Option(x.c.Id,
                        x.day.Length > 0 && days.TryGetValue(x.day, out var other)
                            ? $"{x.c.Name} (now on {other})"
                            : x.c.Name))
                    .ToList();
                // With nothing left to tick, no form is opened and the module shows this message
                // instead.
                if (open.Count == 0)
                {
                    m.Error = "Every class already uses this school day.";
                    return null;
                }
                var have = here.Count > 0
                    ? "Used now by " + string.Join(", ", here) + ". Tick more classes to add them."
                    : "No class uses this school day yet. Tick every class that should.";
                var ticks = new MultiField("Classes", "Classes that will use this school day", open) { Required = true };
                return new FormViewModel($"Classes for {row}", have, "Save",
                    [ticks],
                    async f => {
                        var failed = new List<string>();
                        var saved = 0;
                        // Each ticked class is saved with its own request, one after another, and
                        // a failure does not stop the rest. The class name is recovered by cutting
                        // the label at " (now", so "5A (now on Secondary)" becomes "5A".
                        foreach (var id in ticks.TickedIds)
                        {
                            var put = await m.Api.PutAsync(m.School($"/timetable/classes/{id}/period-group"),
                                new { timetablePeriodGroupId = row.Id });
                            if (put.Ok) { saved++; } else {
                                failed.Add(open.First(o => o.Id == id).Name.Split(" (now")[0] + ": " + put.Problems);
                            }
                        }
                        // Success is a locally made 200 result with no data. A partial failure
                        // reports the count that worked, for example "2 saved. Could not change:
                        // 5A: ...".
                        return failed.Count == 0
                            ? new ApiResult(true, 200, default, null, [])
                            : Refuse((saved > 0 ? $"{saved:N0} saved. " : "") + "Could not change: " + string.Join(" ", failed));
                }); }, "The classes now use this school day."), null, false));
            list.Add(new ModuleAction("Delete", true, row => SchoolModules.Delete(m, $"/timetable/period-groups/{row.Id}",
                $"Delete {row}?", "This only works if no class uses it.", "Delete", "School day deleted."), null, false));
            return list;
        });

    /// <summary>The periods of one school day, each with where it starts, ends, and whether lessons run in it.</summary>
    private static ModuleViewModel Periods(MainViewModel main, Guid groupId, string groupName) => SchoolModules.Module(main,
        "Periods: " + groupName,
        "",
        $"/timetable/period-groups/{groupId}/periods", [
            new("Order", e => J.Int(e, "order").ToString()),
            new("Period", e => J.Str(e, "name"), 2),
            new("Starts", e => ClockText(J.Str(e, "startTime"))),
            new("Ends", e => ClockText(J.Str(e, "endTime"))),
            new("Type", e => J.Bool(e, "isTeachingPeriod") ? "Lesson" : "Break"),
        ],
        "No periods yet. Add the first one.",
        actions: m => {
            // Going back builds a new school days screen, so its list is loaded again.
            var list = new List<ModuleAction>
            {
                new("Back to school days", false, _ => {
                    main.Navigate(SchoolDays(main));
                    return Task.CompletedTask;
                }, null, false),
            };
            if (!main.Me.Can("timetable.manage"))
            {
                return list;
            }
            // Shared by Add and Change. nextOrder is used only for a new period, since Change
            // passes 0 and prefills from the row. For Add with 4 rows, the default name is "Period
            // 5" and the position is 5.
            FormViewModel form(Row? row, int nextOrder)
            {
                return new FormViewModel(row is null ? "Add a period" : $"Change: {row}",
                    row is null && LastEnd(m) is not null ? "A new period starts when the last one ends. Change it if there is a gap."
                        : "Pick when the period starts and ends.",
                    row is null ? "Add period" : "Save",
                    [
                        new TextField("Name", "Name", row?.Str("name") is { Length: > 0 } n ? n : $"Period {nextOrder}") { Required = true },
                        new TimeField("StartTime", "Starts", row is null ? LastEnd(m) : ClockTime(row.Str("startTime"))) { Required = true },
                        new TimeField("EndTime", "Ends", row is null ? null : ClockTime(row.Str("endTime"))) { Required = true },
                        new NumberField("Order", "Position in the day", row is null ? nextOrder : J.Int(row.Json, "order")) { Required = true },
                        new CheckField("IsTeachingPeriod", "Lessons are taught in this period (untick for a break)", row is null || J.Bool(row.Json, "isTeachingPeriod")),
                    ],
                    f => {
                        // Both times are needed, and the end must be strictly after the start. A
                        // 10:40 to 10:40 period is refused, and so is any period that runs past
                        // midnight.
                        if (f.Field<TimeField>("StartTime").Time is not { } start || f.Field<TimeField>("EndTime").Time is not { } end)
                        {
                            return Task.FromResult(Refuse("Pick both the start and the end time."));
                        }
                        if (end <= start)
                        {
                            return Task.FromResult(Refuse("The period must end after it starts."));
                        }
                        var body = new {
                            name = f.Field<TextField>("Name").JsonValue,
                            startTime = start.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
                            endTime = end.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
                            order = (int)(decimal)f.Field<NumberField>("Order").JsonValue!,
                            isTeachingPeriod = f.Field<CheckField>("IsTeachingPeriod").Checked,
                        };
                        // A new period is posted under its day. A change is put by the period's
                        // own id alone.
                        return row is null
                            ? m.Api.PostAsync(m.School($"/timetable/period-groups/{groupId}/periods"), body)
                            : m.Api.PutAsync(m.School($"/timetable/periods/{row.Id}"), body);
                    });
            }
            // The next position is the current row count plus one, which assumes the periods are
            // numbered 1 to n.
            list.Add(new ModuleAction("Add a period", false, _ => SchoolModules.Show(m, () => Task.FromResult(form(null, m.RowCount + 1)), "Period added."), null, true));
            list.Add(new ModuleAction("Change", true, row => SchoolModules.Show(m, () => Task.FromResult(form(row, 0)), "Period saved."), null, false));
            // Deleting a period also takes any lessons placed in it off the timetables, as the
            // prompt warns.
            list.Add(new ModuleAction("Delete", true, row => SchoolModules.Delete(m, $"/timetable/periods/{row.Id}",
                $"Delete {row}?", "Lessons placed in this period are removed from the timetables.", "Delete", "Period deleted."), null, false));
            return list;
        });
}
