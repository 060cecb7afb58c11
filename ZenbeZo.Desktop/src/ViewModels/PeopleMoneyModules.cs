/*
 * Builds the navigation entries and screens for payroll, staff loans, statutory SSNIT and PAYE
 * payments, and expenses. For yields a NavItem for each screen the user's permissions allow, and
 * each NavItem holds a lambda that builds its ModuleViewModel through SchoolModules.Module from
 * columns, an empty-list message and a list of actions. Actions open forms through
 * SchoolModules.Show or call the school-scoped API directly. On failure they copy the result's
 * Problems into the module's Error. File actions ask the server for a downloadUrl and hand it to
 * FileSaver.SaveAndOpenAsync, and the pay runs screen opens a separate payslip screen for one run.
 */
using System.Globalization;
using System.Text.Json;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>
/// The pay and cash screens (pay runs, pay settings, loans, SSNIT and PAYE
/// payments, expenses, expense categories).
/// </summary>
public static class PeopleMoneyModules
{
    /// <summary>
    /// Choices offered when marking a payslip line as paid; "Cash" is the preselected one in that
    /// form.
    /// </summary>
    private static readonly string[] PaidMethods = new[]
        { "Cash", "BankTransfer", "MobileMoney", "Cheque" };

    /// <summary>
    /// Choices for how an expense was paid; an edited expense's stored method is preselected,
    /// otherwise "Cash".
    /// </summary>
    private static readonly string[] ExpenseMethods = new[]
        { "Cash", "BankTransfer", "MobileMoney", "Cheque" };

    /// <summary>
    /// Statuses offered in the loan Change status form, with the row's current status as the
    /// initial selection.
    /// </summary>
    private static readonly string[] LoanStatuses = new[]
        { "Active", "Paused", "Completed", "Cancelled" };

    /// <summary>
    /// Each permission is checked on its own, so a user with payroll.manage but not payroll.view
    /// gets Pay settings and none of the three payroll screens. The screens are built inside the
    /// lambdas, not while this list is produced.
    /// </summary>
    public static IEnumerable<NavItem> For(MainViewModel main)
    {
        if (main.Me.Can("payroll.view"))
        {
            yield return new NavItem("Pay runs", () => PayRuns(main));
            yield return new NavItem("Loans", () => Loans(main));
            yield return new NavItem("Statutory payments", () => Statutory(main));
        }
        if (main.Me.Can("payroll.manage"))
            yield return new NavItem("Pay settings", () => PaySettings(main));
        if (main.Me.Can("expenses.view"))
        {
            yield return new NavItem("Expenses", () => Expenses(main));
            yield return new NavItem("Expense categories", () => ExpenseCategories(main));
        }
    }

    /// <summary>
    /// Months 1 to 12 use the current culture's month name (3 gives "March" under an English
    /// culture); any other number, such as 0 or 13, is shown as its digits.
    /// </summary>
    private static string MonthName(int month) =>
        month is >= 1 and <= 12
            ? CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month)
            : month.ToString();

    /// <summary>
    /// Month name followed by the year, used both as the Month column and as the heading and
    /// file-name part of the payslip screen.
    /// </summary>
    private static string Period(JsonElement run) =>
        $"{MonthName(J.Int(run, "month"))} {J.Int(run, "year")}";

    /// <summary>
    /// A failed ApiResult carrying one message, so checks made on this side can be returned from a
    /// form's submit delegate in the same shape as a server failure.
    /// </summary>
    private static ApiResult Refuse(string message) => new(false, 0, default, null, new[] { message });

    /// <summary>Everyone on the payroll, as a picker list.</summary>
    private static async Task<List<Option>> StaffOptions(ModuleViewModel m)
    {
        // Only the first page of up to 100 staff is requested, so anyone past that is not offered
        // in the picker.
        var result = await m.Api.GetAsync(m.School("/staff?page=1&pageSize=100"));
        // On failure the server's problems are shown and an empty list is returned; callers treat
        // an empty list as "no staff" and stop.
        if (!result.Ok)
        {
            m.Error = result.Problems;
            return new List<Option>();
        }
        // The option id is the staff id, and the label reads "First Last (employee number)".
        return J.Items(result.Data, "items").Select(e => new Option(J.Str(e, "id"),
            $"{J.Str(e, "firstName")} {J.Str(e, "lastName")} ({J.Str(e, "employeeNumber")})"))
            .ToList();
    }

    private static async Task<List<Option>> RunOptions(ModuleViewModel m)
    {
        // Same first-page limit of 100 as StaffOptions; on failure the error is shown and an empty
        // list comes back, which the slip and payment forms report as having no pay runs.
        var result = await m.Api.GetAsync(m.School("/payroll/runs?page=1&pageSize=100"));
        if (!result.Ok)
        {
            m.Error = result.Problems;
            return new List<Option>();
        }
        // Each run is labelled with its period and status, and the option id is the run id that is
        // later sent as runIds.
        return J.Items(result.Data, "items").Select(e => new Option(J.Str(e, "id"),
            $"{Period(e)} ({J.Str(e, "status")})")).ToList();
    }

    /// <summary>
    /// One allowance or deduction per line, as Name: amount. Entered in plain
    /// text so it can be gathered in one dialog, and sent to the server as
    /// numbers.
    /// </summary>
    private static (List<object>? Items, string Error) ParseItems(string text, string what)
    {
        // Returns the parsed list with a null error, or null with a message for the first bad
        // line. Empty or blank text gives an empty list, not null.
        var items = new List<object>();
        // TrimEntries strips surrounding whitespace, including the \r left by Windows line
        // endings, and RemoveEmptyEntries skips blank lines.
        foreach (var raw in text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // The last colon splits name from amount, so "Fuel: car: 120" gives the name "Fuel:
            // car" and the amount 120. A line with no colon, or one that starts with a colon and
            // so has no name, is refused.
            var colon = raw.LastIndexOf(':');
            if (colon <= 0)
                return (null, $"Write each {what} like this: Name: amount. This line is not clear: \"{raw}\".");
            var value = raw[(colon + 1)..].Trim();
            // The current culture is tried first and the invariant culture second, so an amount
            // with a dot as the decimal point is still read on a machine whose culture uses a
            // comma.
            if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out var amount) &&
                !decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out amount))
                return (null, $"The amount in \"{raw}\" is not a number.");
            // Each item becomes an object with name and amountMajor, so the request carries the
            // amounts as numbers rather than the typed text.
            items.Add(new { name = raw[..colon].Trim(), amountMajor = amount });
        }
        // On success the error is null; callers test Items for null, never the error text.
        return (items, null!);
    }

    /// <summary>
    /// Rebuilds the "Name: amount" text that ParseItems reads. It returns "" when the profile is
    /// not a JSON object, which covers the default element used when the profile fetch failed, and
    /// also when the property is missing or not an array.
    /// </summary>
    private static string ItemsText(JsonElement profile, string name)
    {
        if (profile.ValueKind != JsonValueKind.Object ||
            !profile.TryGetProperty(name, out var items) || items.ValueKind != JsonValueKind.Array)
            return "";
        // Entries with a non-empty staffLoanId are left out. Because saving sends only what was
        // parsed from this text, those loan-linked entries are not part of the saved body. The
        // 0.## format prints 500 as "500" and 12.5 as "12.5", which ParseItems reads back
        // unchanged.
        return string.Join("\n",
            items.EnumerateArray().Where(x => J.Str(x, "staffLoanId").Length == 0)
                 .Select(x => $"{J.Str(x, "name")}: {J.Dec(x, "amountMajor"):0.##}"));
    }

    // Pay runs: run, approve, then pay each person outside the system and
    // mark them paid.

    private static ModuleViewModel PayRuns(MainViewModel main) => SchoolModules.Module(main,
        "Pay runs",
        "One run for each month. Start it, check the lines, approve it, then pay each person yourself and mark their line as paid. ZenbeZo never sends money.",
        "/payroll/runs",
        new[]
        {
            new Col("Month", Period, 2),
            new Col("Pay date", e => J.Date(e, "payDate")),
            new Col("Status", e => J.Str(e, "status")),
            new Col("Staff", e => J.Int(e, "staffCount").ToString()),
            new Col("Gross pay", e => J.Money(e, "grossTotalMajor")),
            new Col("Net pay", e => J.Money(e, "netTotalMajor")),
        },
        "No pay runs yet. Set up each person's pay under Pay settings, then start a run.",
        m =>
        {
            // Open payslips is always offered; every other action is added only for users with
            // payroll.manage.
            var actions = new List<ModuleAction>
            {
                new("Open payslips", true, row =>
                {
                    // The period label is computed from the row's JSON here and passed on, so the
                    // payslip screen can title itself without another request.
                    main.Navigate(RunLines(main, row.Id, Period(row.Json)));
                    return Task.CompletedTask;
                }, null, true, null),
            };
            if (!main.Me.Can("payroll.manage"))
                return actions;
            // Year and Month default to today's year and month, and the pay date may be left
            // empty.
            actions.Add(new ModuleAction("Start a pay run", false, _ => SchoolModules.Show(m, () =>
            {
                // The Year value is unboxed as a decimal and then truncated to int, so the field's
                // JsonValue must be a boxed decimal. The Month id is the month number as text,
                // parsed back to int for the request.
                return Task.FromResult(new FormViewModel(
                    "Start a pay run",
                    "Every person with pay settings gets a line, worked out with the statutory rates.",
                    "Start run",
                    new List<FormField>
                    {
                        new NumberField("Year", "Year", DateTime.Today.Year) { Required = true },
                        new ChoiceField("Month", "Month", Enumerable.Range(1, 12)
                            .Select(i => new Option(i.ToString(), MonthName(i))).ToList(),
                            DateTime.Today.Month.ToString()) { Required = true },
                        new DateField("PayDate", "Pay date (optional)"),
                    },
                    f => m.Api.PostAsync(m.School("/payroll/runs"), new
                    {
                        year = (int)(decimal)f.Field<NumberField>("Year").JsonValue,
                        month = int.Parse(f.Field<ChoiceField>("Month").Selected!.Id),
                        payDate = f.Field<DateField>("PayDate").JsonValue
                    })));
            }, "Pay run started."), null, false, null));
            actions.Add(new ModuleAction("Recalculate", true, async row =>
            {
                // The recalculate request has no body; the run id in the path selects the run.
                var result = await m.Api.PostAsync(m.School($"/payroll/runs/{row.Id}/recalculate"));
                if (!result.Ok) { m.Error = result.Problems; return; }
                // The list is reloaded before the message is shown, so the new totals are on
                // screen when the user reads it.
                await m.ReloadAsync();
                m.Say("The run was worked out again from the current pay settings.");
            }, null, false, null));
            actions.Add(new ModuleAction("Approve", true, async row =>
            {
                // Nothing is sent if the user declines. The row is put into the question through
                // its string form.
                if (!m.Confirm($"Approve the pay run for {row}?",
                    "Approving fixes the figures. After that you pay each person and mark their line as paid.", "Approve"))
                    return;
                var result = await m.Api.PostAsync(m.School($"/payroll/runs/{row.Id}/approve"));
                if (!result.Ok) { m.Error = result.Problems; return; }
                await m.ReloadAsync();
                m.Say("The pay run was approved.");
            }, null, false, null));
            actions.Add(new ModuleAction("Bank payment file", true, async row =>
            {
                // The error is cleared first so a message from an earlier action does not stay on
                // screen over a successful save.
                m.Error = "";
                var result = await m.Api.GetAsync(m.School($"/payroll/runs/{row.Id}/bank-upload-csv"));
                if (!result.Ok) { m.Error = result.Problems; return; }
                var (path, error) = await FileSaver.SaveAndOpenAsync(m.Api,
                    J.Str(result.Data, "downloadUrl"), $"Bank payments {row}.csv", "CSV file (*.csv)|*.csv");
                // A null path with an error shows that error; a null path with an empty error ends
                // with no message at all.
                if (path is null) { if (error.Length > 0) m.Error = error; return; }
                m.Say("Saved to " + path + ".");
            }, null, false, null));
            return actions;
        });

    /// <summary>
    /// Lists the lines of a single run, reading from that run's own path, with "lines" passed as
    /// the last argument.
    /// </summary>
    private static ModuleViewModel RunLines(MainViewModel main, Guid runId, string period) =>
        SchoolModules.Module(main,
            "Payslips: " + period,
            "Each person's pay for this month. After you have paid someone, choose their line and mark it as paid.",
            $"/payroll/runs/{runId}",
            new[]
            {
                new Col("Employee no.", e => J.Str(e, "employeeNumber")),
                new Col("Staff", e => J.Str(e, "staffName"), 2),
                new Col("Gross pay", e => J.Money(e, "grossMajor")),
                new Col("PAYE", e => J.Money(e, "payeMajor")),
                new Col("Net pay", e => J.Money(e, "netPayMajor")),
                new Col("Paid", e =>
                    J.Str(e, "paidAt").Length == 0 ? "Not yet"
                        : J.Date(e, "paidAt") + ", " + J.Str(e, "paymentMethod"), 2),
            },
            "This run has no lines. Set up pay settings, then recalculate the run.",
            m =>
            {
                var actions = new List<ModuleAction>
                {
                    new("Back to pay runs", false, _ =>
                    {
                        // Going back builds a fresh pay runs screen rather than returning to an
                        // earlier instance.
                        main.Navigate(PayRuns(main));
                        return Task.CompletedTask;
                    }, null, false, null),
                    new("Save the payslip", true, async row =>
                    {
                        m.Error = "";
                        // Same download pattern as the bank file: the server returns a downloadUrl
                        // and FileSaver saves it under a name made from the row and the period.
                        var result = await m.Api.GetAsync(m.School($"/payroll/runs/{runId}/lines/{row.Id}/payslip"));
                        if (!result.Ok) { m.Error = result.Problems; return; }
                        var (path, error) = await FileSaver.SaveAndOpenAsync(m.Api,
                            J.Str(result.Data, "downloadUrl"), $"Payslip {row} {period}.pdf", "PDF document (*.pdf)|*.pdf");
                        if (path is null) { if (error.Length > 0) m.Error = error; return; }
                        m.Say("Saved to " + path + ".");
                    }, null, true, null),
                };
                // Marking as paid needs payroll.manage, and the form's JSON body carries only the
                // PaymentMethod choice.
                if (main.Me.Can("payroll.manage"))
                    actions.Add(new ModuleAction("Mark as paid", true, row => SchoolModules.Show(m, () =>
                    {
                        return Task.FromResult(new FormViewModel(
                            "Mark as paid: " + row.Str("staffName"),
                            "Net pay " + J.Money(row.Json, "netPayMajor") +
                            ". Only mark it once you have really paid it. The run must be approved first.",
                            "Mark as paid",
                            new List<FormField>
                            {
                                new ChoiceField("PaymentMethod", "How it was paid",
                                    SchoolModules.Plain(PaidMethods), "Cash") { Required = true },
                            },
                            f => m.Api.PutAsync(m.School($"/payroll/runs/{runId}/lines/{row.Id}/paid"),
                                f.JsonBody())));
                    }, "Marked as paid."), null, false, null));
                return actions;
            },
            "lines");

    // Pay settings: the figures a pay run is worked out from.

    private static ModuleViewModel PaySettings(MainViewModel main) => SchoolModules.Module(main,
        "Pay settings",
        "Each person's salary, allowances, deductions and how they are paid. Choose a person, then Change pay settings.",
        "/staff",
        new[]
        {
            new Col("Employee no.", e => J.Str(e, "employeeNumber")),
            new Col("First name", e => J.Str(e, "firstName")),
            new Col("Last name", e => J.Str(e, "lastName")),
            new Col("Teacher", e => J.YesNo(e, "isTeacher")),
            new Col("Status", e => J.Str(e, "status")),
        },
        "No staff yet. Add staff first.",
        m => new[]
        {
            new ModuleAction("Change pay settings", true, row => SchoolModules.Show(m, async () =>
            {
                // If the profile fetch fails, profile is a default JsonElement. The salary then
                // starts empty, the item boxes start blank through ItemsText, and the payout
                // channel defaults to MobileMoney.
                var profileResult = await m.Api.GetAsync(m.School($"/payroll/staff/{row.Id}/profile"));
                var profile = profileResult.Ok ? profileResult.Data : default;
                return new FormViewModel(
                    $"Pay settings: {row}",
                    "Allowances and deductions: one per line, like \"Housing: 500\". Loan repayments are handled under Loans.",
                    "Save",
                    new List<FormField>
                    {
                        new NumberField("BasicSalaryMajor", "Basic salary per month",
                            profileResult.Ok ? J.Dec(profile, "basicSalaryMajor") : null) { Required = true },
                        new TextField("AllowancesText", "Allowances", ItemsText(profile, "allowances")) { Multiline = true },
                        new TextField("DeductionsText", "Other deductions", ItemsText(profile, "deductions")) { Multiline = true },
                        new TextField("SsnitNumber", "SSNIT number", ProfileText(profile, "ssnitNumber")),
                        new TextField("TinNumber", "TIN", ProfileText(profile, "tinNumber")),
                        new ChoiceField("PayoutChannel", "How this person is usually paid",
                            SchoolModules.Plain(new[] { "MobileMoney", "BankAccount" }),
                            profileResult.Ok ? ProfileText(profile, "payoutChannel") : "MobileMoney") { Required = true },
                        new TextField("MomoNetwork", "Mobile money network", ProfileText(profile, "momoNetwork")),
                        new TextField("MomoNumber", "Mobile money number", ProfileText(profile, "momoNumber")),
                        new TextField("BankCode", "Bank code (if known)", ProfileText(profile, "bankCode")),
                        new TextField("BankAccountNumber", "Bank account number", ProfileText(profile, "bankAccountNumber")),
                        new TextField("ResolvedAccountName", "Name on the account", ProfileText(profile, "resolvedAccountName")),
                    },
                    f =>
                    {
                        // Allowances are parsed before deductions, and the first bad line is
                        // returned through Refuse without any request. Only one error is shown at
                        // a time.
                        var (allowances, allowanceError) = ParseItems(f.Field<TextField>("AllowancesText").Text, "allowance");
                        if (allowances is null) return Task.FromResult(Refuse(allowanceError));
                        var (deductions, deductionError) = ParseItems(f.Field<TextField>("DeductionsText").Text, "deduction");
                        if (deductions is null) return Task.FromResult(Refuse(deductionError));
                        // The body is built by hand instead of with JsonBody, because the two text
                        // boxes have to be replaced by the parsed allowances and deductions lists.
                        return m.Api.PutAsync(m.School($"/payroll/staff/{row.Id}/profile"), new
                        {
                            basicSalaryMajor = f.Field<NumberField>("BasicSalaryMajor").JsonValue,
                            allowances,
                            deductions,
                            ssnitNumber = f.Field<TextField>("SsnitNumber").JsonValue,
                            tinNumber = f.Field<TextField>("TinNumber").JsonValue,
                            payoutChannel = f.Field<ChoiceField>("PayoutChannel").Selected!.Id,
                            momoNetwork = f.Field<TextField>("MomoNetwork").JsonValue,
                            momoNumber = f.Field<TextField>("MomoNumber").JsonValue,
                            bankCode = f.Field<TextField>("BankCode").JsonValue,
                            bankAccountNumber = f.Field<TextField>("BankAccountNumber").JsonValue,
                            resolvedAccountName = f.Field<TextField>("ResolvedAccountName").JsonValue,
                        });
                    });
            }, "Pay settings saved."), null, true, null)
        });

    /// <summary>
    /// Reads a named text value from the profile for prefilling a field.
    /// </summary>
    private static string ProfileText(JsonElement profile, string name) => J.Str(profile, name);

    // Loans to staff.

    private static ModuleViewModel Loans(MainViewModel main) => SchoolModules.Module(main,
        "Loans",
        "Money the school has lent to staff, and how it is paid back. Automatic loans are taken off the pay run.",
        "/payroll/loans",
        new[]
        {
            new Col("Staff", e => J.Str(e, "staffName"), 2),
            new Col("For", e => J.Str(e, "description"), 2),
            new Col("Lent", e => J.Money(e, "principalAmountMajor")),
            new Col("Still owed", e => J.Money(e, "remainingBalanceMajor")),
            new Col("Paid back by", e => J.Str(e, "settlementMode")),
            new Col("Status", e => J.Str(e, "status")),
            new Col("Issued", e => J.Date(e, "issuedDate")),
        },
        "No loans yet.",
        m =>
        {
            // Users without payroll.manage get the loan list with no actions at all.
            var actions = new List<ModuleAction>();
            if (!main.Me.Can("payroll.manage"))
                return actions;
            actions.Add(new ModuleAction("Issue a loan", false, _ => SchoolModules.Show(m, async () =>
            {
                // With no staff returned, the message is set and null is returned instead of a
                // form.
                var staff = await StaffOptions(m);
                if (staff.Count == 0) { m.Error = "Add a staff member first."; return null!; }
                // DeductionValue is read as money or as a percentage according to DeductionType.
                // The option ids, such as FixedAmount and AutoDeductFromPayroll, are what the
                // request carries.
                return new FormViewModel("Issue a loan",
                    "Choose how it is paid back. A fixed amount or a percentage of basic salary is taken off each pay run until it is cleared.",
                    "Issue loan",
                    new List<FormField>
                    {
                        new ChoiceField("StaffId", "Staff member", staff) { Required = true },
                        new TextField("Description", "What it is for") { Required = true },
                        new NumberField("PrincipalAmountMajor", "Amount lent") { Required = true },
                        new ChoiceField("DeductionType", "Taken off each month as",
                            new[] { new Option("FixedAmount", "A fixed amount"), new Option("PercentageOfBasicSalary", "A percentage of basic salary") },
                            "FixedAmount") { Required = true },
                        new NumberField("DeductionValue", "Amount or percentage each month") { Required = true },
                        new ChoiceField("SettlementMode", "Paid back by",
                            new[] { new Option("AutoDeductFromPayroll", "Taken off the pay run"), new Option("ManualSettlement", "Paid back by hand") },
                            "AutoDeductFromPayroll") { Required = true },
                        new DateField("IssuedDate", "Date given", DateTime.Today) { Required = true },
                    },
                    f => m.Api.PostAsync(m.School("/payroll/loans"), f.JsonBody()));
            }, "Loan issued."), null, true, null));
            actions.Add(new ModuleAction("Record a repayment", true, row => SchoolModules.Show(m, () =>
            {
                // The form's description shows the remaining balance taken from the selected row,
                // so the amount can be checked before it is recorded.
                return Task.FromResult(new FormViewModel(
                    "Record a repayment: " + row.Str("staffName"),
                    "Still owed " + J.Money(row.Json, "remainingBalanceMajor") + ".",
                    "Record repayment",
                    new List<FormField>
                    {
                        new NumberField("AmountMajor", "Amount paid back") { Required = true },
                        new DateField("RepaidDate", "Date", DateTime.Today) { Required = true },
                        new TextField("Notes", "Note (optional)"),
                    },
                    f => m.Api.PostAsync(m.School($"/payroll/loans/{row.Id}/repayments"), f.JsonBody())));
            }, "Repayment recorded."), null, false, null));
            actions.Add(new ModuleAction("Change status", true, row => SchoolModules.Show(m, () =>
            {
                // The row's current status is preselected, and the choice is sent with PUT to the
                // loan's status path.
                return Task.FromResult(new FormViewModel(
                    "Change status: " + row.Str("staffName"),
                    "Paused loans are not taken off the pay run. Completed and cancelled loans stop.",
                    "Save",
                    new List<FormField>
                    {
                        new ChoiceField("Status", "Status", SchoolModules.Plain(LoanStatuses), row.Str("status")) { Required = true },
                    },
                    f => m.Api.PutAsync(m.School($"/payroll/loans/{row.Id}/status"), f.JsonBody())));
            }, "Loan status saved."), null, false, null));
            return actions;
        });

    // Statutory payments the school has made, with receipts.

    private static ModuleViewModel Statutory(MainViewModel main) => SchoolModules.Module(main,
        "Statutory payments",
        "SSNIT and PAYE payments the school has made, with payment slips for the months you choose.",
        "/payroll/statutory-payments/records",
        new[]
        {
            new Col("Paid on", e => J.Date(e, "paidDate")),
            new Col("For", e => J.Str(e, "paymentType")),
            new Col("Amount", e => J.Money(e, "amountPaidMajor")),
            new Col("Receipt", e => J.Str(e, "receiptReference")),
            new Col("Months", e =>
            {
                // A missing or non-array coveredPeriods shows an empty cell. Each element is read
                // with GetString, so the entries are expected to be JSON strings.
                if (!e.TryGetProperty("coveredPeriods", out var months) || months.ValueKind != JsonValueKind.Array)
                    return "";
                return string.Join(", ", months.EnumerateArray().Select(x => x.GetString()));
            }, 2),
            new Col("Recorded by", e => J.Str(e, "submittedByActor")),
        },
        "No statutory payments recorded yet.",
        m =>
        {
            // The two slip actions are added for everyone who can open this screen; only Record a
            // payment needs payroll.manage.
            var actions = new List<ModuleAction>();
            (string Title, string Slip, string File)[] slips =
            {
                ("SSNIT payment slip", "ssnit-slip", "SSNIT slip"),
                ("PAYE payment slip", "paye-slip", "PAYE slip"),
            };
            // Each loop pass captures its own title, slip and file, so each action keeps its own
            // endpoint and file name.
            foreach (var (title, slip, file) in slips)
                actions.Add(new ModuleAction(title, false, _ => SchoolModules.Show(m, async () =>
                {
                    var runs = await RunOptions(m);
                    // Without any runs the form is not built, because there would be no months to
                    // tick.
                    if (runs.Count == 0) { m.Error = "There are no pay runs yet."; return null!; }
                    return new FormViewModel(title,
                        "Tick the months the payment covers. The slip is saved as a PDF you can print and take to the office.",
                        "Make slip",
                        new List<FormField>
                        {
                            new MultiField("Runs", "Months", runs) { Required = true },
                        },
                        async f =>
                        {
                            // Each ticked run becomes one runIds pair, so ticking two runs gives
                            // "runIds=a&runIds=b" in the query string of a POST that has no body.
                            var picked = from i in f.Field<MultiField>("Runs").Items
                                         where i.Checked
                                         select "runIds=" + i.Option.Id;
                            var result = await m.Api.PostAsync(m.School($"/payroll/statutory-payments/{slip}?{string.Join("&", picked)}"));
                            // A server failure is returned as it is, so the form shows the
                            // server's problems.
                            if (!result.Ok) return result;
                            var (path, error) = await FileSaver.SaveAndOpenAsync(m.Api,
                                J.Str(result.Data, "downloadUrl"), file + ".pdf", "PDF document (*.pdf)|*.pdf");
                            // A failed save becomes a refusal carrying FileSaver's error. A null
                            // path with an empty error returns the server's result, which counts
                            // as success.
                            return path is null && error.Length > 0 ? Refuse(error) : result;
                        });
                }, "The payment slip was saved."), null, false, null));
            if (main.Me.Can("payroll.manage"))
                actions.Add(new ModuleAction("Record a payment", false, _ => SchoolModules.Show(m, async () =>
                {
                    // Same run list as the slip forms; an empty list stops with a message instead
                    // of a form.
                    var runs = await RunOptions(m);
                    if (runs.Count == 0) { m.Error = "There are no pay runs yet."; return null!; }
                    // The RunIds multi-choice and the other fields are sent together through
                    // JsonBody to the records path.
                    return new FormViewModel(
                        "Record a payment",
                        "Write down a SSNIT or PAYE payment you have made, and which months it covers.",
                        "Record payment",
                        new List<FormField>
                        {
                            new ChoiceField("PaymentType", "Paid to", new[]
                            {
                                new Option("Ssnit", "SSNIT"), new Option("Paye", "GRA (PAYE)"),
                            }, "Ssnit") { Required = true },
                            new MultiField("RunIds", "Months it covers", runs) { Required = true },
                            new NumberField("AmountPaidMajor", "Amount paid") { Required = true },
                            new DateField("PaidDate", "Date paid", DateTime.Today) { Required = true },
                            new TextField("ReceiptReference", "Receipt or reference number") { Required = true },
                            new TextField("Notes", "Note (optional)"),
                        },
                        f => m.Api.PostAsync(m.School("/payroll/statutory-payments/records"), f.JsonBody()));
                }, "Payment recorded."), null, true, null));
            return actions;
        });

    // Expenses, by category, printed or downloaded from the list.

    private static ModuleViewModel Expenses(MainViewModel main) => SchoolModules.Module(main,
        "Expenses",
        "What the school spends, by category.",
        "/expenses",
        new[]
        {
            new Col("Date", e => J.Date(e, "expenseDate")),
            new Col("Category", e => J.Str(e, "expenseCategoryName")),
            new Col("What for", e => J.Str(e, "description"), 2),
            new Col("Paid to", e => J.Str(e, "vendor")),
            new Col("Amount", e => J.Money(e, "amountMajor")),
            new Col("Paid by", e => J.Str(e, "paymentMethod")),
        },
        "No expenses recorded yet.",
        m =>
        {
            // Export is a parent entry whose own handler does nothing; its two children export the
            // module's MatchingRows as a PDF or an Excel workbook.
            var actions = new List<ModuleAction>
            {
                new("Export", false, _ => Task.CompletedTask, null, false,
                    new[]
                    {
                        new ModuleAction("Export to PDF", false, _ => ExportExpenses(m, m.MatchingRows, "export-pdf",
                            "Expenses.pdf", "PDF document (*.pdf)|*.pdf"), null, false, null),
                        new ModuleAction("Export to Excel", false, _ => ExportExpenses(m, m.MatchingRows, "export",
                            "Expenses.xlsx", "Excel workbook (*.xlsx)|*.xlsx"), null, false, null),
                    }),
            };
            // Adding, changing and deleting expenses need expenses.manage; export is open to
            // anyone who can see the list.
            if (!main.Me.Can("expenses.manage"))
                return actions;
            // Adding passes a null row, so CreateExpenseFormAsync builds an empty form that POSTs;
            // changing passes the selected row and the form PUTs.
            actions.Add(new ModuleAction("Add an expense", false, _ => SchoolModules.Show(m, () => ExpenseForm(null), "Expense added."), null, true, null));
            actions.Add(new ModuleAction("Change expense", true, row => SchoolModules.Show(m, () => ExpenseForm(row), "Expense saved."), null, false, null));
            // The confirmation shows the expense's description and amount before the DELETE
            // request is made.
            actions.Add(new ModuleAction("Delete expense", true, row => SchoolModules.Delete(m,
                $"/expenses/{row.Id}", "Delete this expense?",
                row.Str("description") + ", " + J.Money(row.Json, "amountMajor") + ".",
                "Delete", "Expense deleted."), null, false, null));
            return actions;

            // A local function, so the add and change actions share one call that binds this
            // module.
            Task<FormViewModel> ExpenseForm(Row? row) => CreateExpenseFormAsync(m, row)!;
        },
        "items", null, null, null, null,
        m => new[]
        {
            new ModuleBulkAction("Download PDF", rows => ExportExpenses(m, rows, "export-pdf",
                "Expenses.pdf", "PDF document (*.pdf)|*.pdf"), false),
            new ModuleBulkAction("Download Excel", rows => ExportExpenses(m, rows, "export",
                "Expenses.xlsx", "Excel workbook (*.xlsx)|*.xlsx"), false),
        });

    /// <summary>
    /// Used both by the Export menu, with the matching rows, and by the bulk downloads, with the
    /// rows handed to them.
    /// </summary>
    private static async Task ExportExpenses(ModuleViewModel m, IReadOnlyList<Row> rows, string endpoint, string name, string filter)
    {
        // Clearing the error first means a failed earlier export does not linger after this one
        // starts.
        m.Error = "";
        // With no rows, the message is set and no request is made.
        if (rows.Count == 0)
        {
            m.Error = "There are no expenses to export.";
            return;
        }
        // Each expense id becomes its own ids pair; three rows give "ids=a&ids=b&ids=c".
        var idQuery = string.Join("&", rows.Select(r => $"ids={r.Id}"));
        // The endpoint is "export-pdf" for PDF and "export" for Excel; the response must carry the
        // downloadUrl that FileSaver fetches.
        var result = await m.Api.GetAsync(m.School("/expenses/" + endpoint + "?" + idQuery));
        if (!result.Ok) { m.Error = result.Problems; return; }
        var (path, error) = await FileSaver.SaveAndOpenAsync(m.Api,
            J.Str(result.Data, "downloadUrl"), name, filter);
        // As with the other downloads, a null path with an empty error ends with no message.
        if (path is null) { if (error.Length > 0) m.Error = error; return; }
        m.Say("Saved.");
    }

    private static async Task<FormViewModel> CreateExpenseFormAsync(ModuleViewModel m, Row? row)
    {
        // Categories are fetched each time the form opens, so a category added elsewhere shows up
        // without a restart.
        var categories = await m.OptionsAsync("/expenses/categories/select", "name", "id");
        // With no categories the form is not built, because Category is required and would have
        // nothing to choose.
        if (categories.Count == 0)
        {
            m.Error = "Add an expense category first (under Expense categories).";
            return null!;
        }
        // When editing, every field is prefilled from the row; when adding, the date defaults to
        // today and the method to "Cash".
        var fields = new List<FormField>
        {
            new ChoiceField("ExpenseCategoryId", "Category", categories, row?.Str("expenseCategoryId")) { Required = true },
            new TextField("Description", "What it was for", row?.Str("description")) { Required = true },
            new NumberField("AmountMajor", "Amount", row is null ? null : J.Dec(row.Json, "amountMajor")) { Required = true },
            new DateField("ExpenseDate", "Date", row is null ? DateTime.Today : SchoolModules.Date(row.Str("expenseDate"))) { Required = true },
            new TextField("Vendor", "Paid to (optional)", row?.Str("vendor")),
            new ChoiceField("PaymentMethod", "Paid by", SchoolModules.Plain(ExpenseMethods),
                row?.Str("paymentMethod") is { Length: > 0 } method ? method : "Cash") { Required = true },
            new TextField("Notes", "Notes (optional)", row?.Str("notes")) { Multiline = true },
        };
        // Expenses go as form data through PostFormAsync and PutFormAsync, not as JSON like the
        // other screens; the null row again decides between adding and updating.
        return new FormViewModel(
            row is null ? "Add an expense" : "Change the expense",
            "",
            row is null ? "Add expense" : "Save",
            fields,
            f => row is null
                ? m.Api.PostFormAsync(m.School("/expenses"), f.FormBody())
                : m.Api.PutFormAsync(m.School($"/expenses/{row.Id}"), f.FormBody()));
    }

    /// <summary>
    /// Categories are what the expense form's Category picker is filled from, so an expense cannot
    /// be added until at least one exists here.
    /// </summary>
    private static ModuleViewModel ExpenseCategories(MainViewModel main) => SchoolModules.Module(main,
        "Expense categories",
        "The groups expenses are sorted into, such as stationery or repairs.",
        "/expenses/categories",
        new[]
        {
            new Col("Category", e => J.Str(e, "name"), 2),
            new Col("Description", e => J.Str(e, "description"), 3),
        },
        "No expense categories yet. Add the first one.",
        m =>
        {
            var actions = new List<ModuleAction>();
            // Viewers without expenses.manage see the list with no actions.
            if (!main.Me.Can("expenses.manage"))
                return actions;
            actions.Add(new ModuleAction("Add a category", false, _ => SchoolModules.Show(m, () =>
            {
                return Task.FromResult(new FormViewModel(
                    "Add an expense category", "", "Add category",
                    new List<FormField>
                    {
                        new TextField("Name", "Category name") { Required = true },
                        new TextField("Description", "Description (optional)"),
                    },
                    f => m.Api.PostAsync(m.School("/expenses/categories"), f.JsonBody())));
            }, "Category added."), null, true, null));
            // The name and description are prefilled from the row and sent with PUT to that
            // category's path.
            actions.Add(new ModuleAction("Change category", true, row => SchoolModules.Show(m, () =>
            {
                return Task.FromResult(new FormViewModel(
                    $"Change category: {row}", "", "Save",
                    new List<FormField>
                    {
                        new TextField("Name", "Category name", row.Str("name")) { Required = true },
                        new TextField("Description", "Description (optional)", row.Str("description")),
                    },
                    f => m.Api.PutAsync(m.School($"/expenses/categories/{row.Id}"), f.JsonBody())));
            }, "Category saved."), null, false, null));
            // The check that no expense uses the category is left to the server; a refusal there
            // comes back as the delete's error.
            actions.Add(new ModuleAction("Delete category", true, row => SchoolModules.Delete(m,
                $"/expenses/categories/{row.Id}", $"Delete the category {row}?",
                "This only works if no expense uses it.", "Delete", "Category deleted."), null, false, null));
            return actions;
        });
}
