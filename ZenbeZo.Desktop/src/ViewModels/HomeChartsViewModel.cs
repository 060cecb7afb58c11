using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.Json;
using System.Windows.Media;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>The colours a chart can be drawn in, as legend entries.</summary>
public sealed record LegendItem(string Name, Brush Fill);

/// <summary>One coloured part of a stacked column, with its share of the whole.</summary>
public sealed record Segment(string Name, double Weight, Brush Fill);

/// <summary>One column of a chart, already measured and ready to be drawn as pixels.</summary>
public sealed class ChartBar
{
    public required string Label { get; init; }

    /// <summary>How the column is labelled, kept apart from the grouping label.</summary>
    public string Value { get; init; } = "";
    /// <summary>
    /// Pixel height of an ordinary column; stacked columns draw from their segments instead.
    /// </summary>
    public double Height { get; init; }
    public Brush Fill { get; init; } = Ui.Gray;

    /// <summary>The coloured parts of a stacked column, bottom first. Empty for an ordinary column.</summary>
    public IReadOnlyList<Segment> Segments { get; init; } = [];
    public string Tip { get; init; } = "";
    public override string ToString() => $"{Label}: {Tip}";
}

/// <summary>
/// One chart card on the dashboard: a title, what the numbers cover, and the bars.
/// The API works out every number, this only picks the chart that shows it.
/// </summary>
public sealed class ChartCard : ObservableObject
{
    private bool _loaded;

    public ChartCard(string title, string subtitle, ChartKind kind, IEnumerable<LegendItem>? legend = null)
    {
        Title = title;
        Subtitle = subtitle;
        Kind = kind;
        // A missing legend becomes an empty list, so HasLegend is false rather than failing.
        Legend = [.. legend ?? []];
        // Any change to the bars also changes whether the chart has data or shows its empty state,
        // so both are raised here.
        Bars.CollectionChanged += (_, _) => { Raise(nameof(HasData)); Raise(nameof(ShowEmpty)); };
    }

    public string Title { get; }
    public string Subtitle { get; }
    public ChartKind Kind { get; }
    public ObservableCollection<ChartBar> Bars { get; } = [];
    public IReadOnlyList<LegendItem> Legend { get; }
    public bool HasLegend => Legend.Count > 0;

    public bool IsColumns => Kind is ChartKind.Columns;
    public bool IsStackedColumns => Kind is ChartKind.StackedColumns;
    public bool IsStackedRows => Kind is ChartKind.StackedRows;
    public bool HasData => Bars.Count > 0;

    /// <summary>Flipped once the chart has been asked for, whatever it held.</summary>
    public bool Loaded
    {
        get => _loaded;
        // The empty state depends on this flag too, so it is raised only when the value actually
        // changes.
        set { if (Set(ref _loaded, value)) Raise(nameof(ShowEmpty)); }
    }

    /// <summary>
    /// The empty message waits until loading has finished, so a chart still loading is not shown as
    /// empty.
    /// </summary>
    public bool ShowEmpty => Loaded && Bars.Count == 0;

    /// <summary>What a screen reader should say for this card.</summary>
    public string Accessible => Title + ". " + Subtitle;
}

/// <summary>
/// The home page charts. Each one is a card the signed-in user is allowed to see,
/// filled from the dashboard endpoints.
/// </summary>
public sealed class HomeChartsViewModel : ObservableObject
{
    private static readonly Brush Green = Ui.Solid("#16A34A");
    private static readonly Brush Amber = Ui.Solid("#D97706");
    private static readonly Brush Red = Ui.Solid("#DC2626");
    private static readonly Brush Blue = Ui.Solid("#2563EB");
    private static readonly Brush Orange = Ui.Solid("#F97316");
    private static readonly Brush Violet = Ui.Solid("#7C3AED");

    private readonly MainViewModel _main;
    private bool _started;

    public HomeChartsViewModel(MainViewModel main)
    {
        Cards = [];
        Attendance = new("Attendance", "Share of students present, excused and absent, the last school days of this term.",
            ChartKind.StackedColumns,
            legend: [new("Present", Green), new("Excused", Amber), new("Absent", Red)]);
        Gender = new("Boys and girls by class", "How each class is made up.",
            ChartKind.StackedRows,
            legend: [new("Male", Blue), new("Female", Orange), new("Other", Violet)]);
        Fees = new("Fees collected, week by week", "The recent weeks of this academic year.", ChartKind.Columns);
        Grading = new("Average marks by term", "The average score in each term of this academic year.", ChartKind.Columns);
        Expenses = new("Spending by month", "Recorded expenses, the last six months.", ChartKind.Columns);
        _main = main;

        // A card only shows up for someone allowed to read that kind of data.
        if (main.Me.Can("attendance.view")) Cards.Add(Attendance);
        if (main.Me.Can("students.view")) Cards.Add(Gender);
        if (main.Me.Can("fees.view")) Cards.Add(Fees);
        if (main.Me.Can("assessments.view")) Cards.Add(Grading);
        if (main.Me.Can("expenses.view")) Cards.Add(Expenses);
    }

    public ObservableCollection<ChartCard> Cards { get; }

    /// <summary>False for a user with nothing to chart, so the band stays out of the way.</summary>
    public bool Any => Cards.Count > 0;

    private ChartCard Attendance { get; }
    private ChartCard Gender { get; }
    private ChartCard Fees { get; }
    private ChartCard Grading { get; }
    private ChartCard Expenses { get; }

    private string School(string path) => $"/school/{_main.Me.SchoolId}{path}";

    /// <summary>
    /// The current academic year and term are asked for first, since most charts
    /// narrow to one of them. Each chart is then filled on its own so one slow or
    /// failing call cannot stop the others from appearing.
    /// </summary>
    public async Task EnsureLoadedAsync()
    {
        // Only the first call loads anything; later calls return at once, even if the first is
        // still running or found nothing.
        if (_started) return;
        _started = true;

        var years = await _main.Api.GetAsync(School("/academic-years/select"));
        var current = years.Ok
            ? J.Items(years.Data, "items").FirstOrDefault(y => J.Bool(y, "isCurrent"))
            : default;
        var terms = await _main.Api.GetAsync(School("/terms/select"));
        var active = terms.Ok
            ? J.Items(terms.Data, "items").FirstOrDefault(t => J.Bool(t, "isActive"))
            : default;

        // A failed lookup or no current year leaves an empty id, which each chart treats as
        // nothing to load.
        var yearId = current.ValueKind == JsonValueKind.Object ? J.Str(current, "id") : "";
        var termId = active.ValueKind == JsonValueKind.Object ? J.Str(active, "id") : "";

        await Task.WhenAll(
            LoadAttendance(termId), LoadGender(), LoadFees(yearId), LoadGrading(yearId), LoadExpenses());
    }

    // The tallest column is the reference, and everything else scales against it.
    private static double Share(decimal value, decimal max, double full = 120)
        => max > 0 ? Math.Max(2, (double)(value / max) * full) : 2;

    private async Task LoadAttendance(string termId)
    {
        // A card left out for lack of permission is never fetched.
        if (!Cards.Contains(Attendance)) return;

        // With no active term there is nothing to ask for, and the card goes straight to its empty
        // state.
        if (termId.Length > 0)
        {
            // Only the current term is asked for, and its last fourteen days are drawn.
            var result = await _main.Api.GetAsync(School($"/dashboard/charts/attendance?termId={termId}"));
            if (result.Ok)
            {
                // Only the last fourteen days returned are drawn, so the oldest fall away first.
                foreach (var day in J.Items(result.Data, "items").TakeLast(14))
                {
                    double present = J.Int(day, "present"), excused = J.Int(day, "excused"), absent = J.Int(day, "absent");
                    double total = present + excused + absent;
                    // A day with no marks at all is skipped, since its parts would have no whole
                    // to be a share of.
                    if (total <= 0) continue;

                    var date = J.Str(day, "date");
                    // The API date is read in the invariant culture and shown in the user's, so "d
                    // MMM" gives a day and short month name; an unreadable date is shown as it
                    // came.
                    var label = DateOnly.TryParse(date, CultureInfo.InvariantCulture, out var parsed) ? parsed.ToString("d MMM", CultureInfo.CurrentCulture) : date;
                    Attendance.Bars.Add(new ChartBar
                    {
                        Label = label,
                        Tip = $"{present:N0} present, {excused:N0} excused, {absent:N0} absent",
                        Segments =
                        [
                            // Bottom of the column first, and each part is its share of the whole day.
                            new("Absent", absent, Red),
                            new("Excused", excused, Amber),
                            new("Present", present, Green)
                        ]
                    });
                }
            }
        }
        // Set whether the call worked or not, so a failed load shows the empty state rather than
        // waiting for ever.
        Attendance.Loaded = true;
    }

    private async Task LoadGender()
    {
        if (!Cards.Contains(Gender)) return;

        var result = await _main.Api.GetAsync(School("/dashboard/charts/gender-ratio"));
        if (result.Ok)
        {
            // Unlike attendance, the first fourteen classes are kept, in the order the API returns
            // them.
            foreach (var row in J.Items(result.Data, "items").Take(14))
            {
                double male = J.Int(row, "male"), female = J.Int(row, "female"), other = J.Int(row, "other");
                double total = male + female + other;
                // A class with nobody in it would give an empty row, so it is left out.
                if (total <= 0) continue;

                Gender.Bars.Add(new ChartBar
                {
                    Label = J.Str(row, "className"),
                    Value = $"{total:N0}",
                    Tip = $"{male:N0} male, {female:N0} female{(other > 0 ? $", {other:N0} other" : "")}",
                    Segments =
                    [
                        new("Male", male, Blue), new("Female", female, Orange), new("Other", other, Violet)
                    ]
                });
            }
        }
        Gender.Loaded = true;
    }

    private async Task LoadFees(string yearId)
    {
        if (!Cards.Contains(Fees)) return;

        // Without a current academic year the request is skipped and the card shows as empty.
        if (yearId.Length > 0)
        {
            var result = await _main.Api.GetAsync(School($"/dashboard/charts/fees-weekly?academicYearId={yearId}"));
            if (result.Ok)
            {
                var weeks = J.Items(result.Data, "items").TakeLast(10).ToList();
                // The week with the largest total sets the full height; with no weeks the maximum
                // is zero and nothing is drawn.
                var max = weeks.Count == 0 ? 0m : weeks.Max(p => J.Dec(p, "value"));
                foreach (var week in weeks)
                {
                    var value = J.Dec(week, "value");
                    Fees.Bars.Add(new ChartBar
                    {
                        Label = J.Date(week, "bucket"),
                        Value = value.ToString("N0", CultureInfo.CurrentCulture),
                        Tip = value.ToString("N2", CultureInfo.CurrentCulture),
                        Height = Share(value, max),
                        Fill = Green
                    });
                }
            }
        }
        Fees.Loaded = true;
    }

    private async Task LoadGrading(string yearId)
    {
        if (!Cards.Contains(Grading)) return;

        // Without a current academic year the request is skipped and the card shows as empty.
        if (yearId.Length > 0)
        {
            var result = await _main.Api.GetAsync(School($"/dashboard/charts/grading?academicYearId={yearId}"));
            if (result.Ok)
            {
                // A score is a 0 to 100 percentage, so the scale is the same for
                // every term and the columns mean something between them.
                foreach (var point in J.Items(result.Data, "items").OrderBy(p => J.Int(p, "order")))
                {
                    // A term nothing has been marked for has an average of nothing,
                    // and would stand as a column that had failed outright.
                    if (J.Int(point, "assessedCount") <= 0) continue;

                    var average = J.Dec(point, "averageScore");
                    Grading.Bars.Add(new ChartBar
                    {
                        Label = J.Str(point, "termName"),
                        Value = average.ToString("0.#", CultureInfo.CurrentCulture),
                        Tip = $"{average:0.#} average, {J.Int(point, "assessedCount"):N0} marks",
                        Height = Share(average, 100m),
                        Fill = Blue
                    });
                }
            }
        }
        Grading.Loaded = true;
    }

    private async Task LoadExpenses()
    {
        if (!Cards.Contains(Expenses)) return;

        var today = DateOnly.FromDateTime(DateTime.Today);
        // Counts back from the first of this month, so on 20 March the range starts on 1 October,
        // giving six calendar months including the current one.
        var since = new DateOnly(today.Year, today.Month, 1).AddMonths(-5);
        var result = await _main.Api.GetAsync(School($"/dashboard/charts/expenses-monthly?from={since:yyyy-MM-dd}&to={today:yyyy-MM-dd}"));
        if (result.Ok)
        {
            var months = J.Items(result.Data, "items").ToList();
            // As with fees, the biggest month is the reference, so a month half its size stands 60
            // pixels of 120.
            var max = months.Count == 0 ? 0m : months.Max(p => J.Dec(p, "value"));
            foreach (var month in months)
            {
                var value = J.Dec(month, "value");
                var raw = J.Str(month, "bucket");
                // A bucket is read as a date and shown by month name only; an unreadable one is
                // shown as it came.
                var label = DateOnly.TryParse(raw, CultureInfo.InvariantCulture, out var start) ? start.ToString("MMM", CultureInfo.CurrentCulture) : raw;
                Expenses.Bars.Add(new ChartBar
                {
                    Label = label,
                    Value = value.ToString("N0", CultureInfo.CurrentCulture),
                    Tip = value.ToString("N2", CultureInfo.CurrentCulture),
                    Height = Share(value, max),
                    Fill = Ui.Solid("#EA580C")
                });
            }
        }
        Expenses.Loaded = true;
    }
}
