using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.Json;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>
/// The school's timetable, one class and term at a time: a row for each lesson period of the
/// class's school day and a column for each day, Monday to Friday. Whoever may manage the
/// timetable picks the subject of each lesson, or has one generated, and saves the week.
/// </summary>
public sealed class TimetableViewModel : ScreenViewModel
{
    private static readonly string[] Days = ["Monday", "Tuesday", "Wednesday", "Thursday", "Friday"];

    private readonly MainViewModel _main;
    private readonly Dictionary<string, Guid> _subjects = [];
    private readonly Dictionary<(int Day, Guid Period), string?> _rooms = [];
    private List<JsonElement> _periods = [];
    private Option? _term, _class;
    private IReadOnlyList<RosterCol> _columns = [];
    private string _notice = "";

    public TimetableViewModel(MainViewModel main, bool homeView = false)
    {
        _main = main;
        CanManage = main.Me.Can("timetable.manage");
        Show = new AsyncCommand(() => RunAsync(LoadAsync), () => Term is not null && Class is not null);
        Save = new AsyncCommand(() => RunAsync(SaveAsync), () => CanManage && Rows.Count > 0);
        Generate = new AsyncCommand(() => RunAsync(GenerateAsync), () => CanManage && Rows.Count > 0);
        DownloadPdf = new AsyncCommand(() => RunAsync(DownloadPdfAsync), () => Rows.Count > 0);
        _ = StartAsync();
    }

    public bool CanManage { get; }
    public string Title => "Timetable";
    public string Help => "Choose the term and the class, then show its week.";

    public ObservableCollection<Option> Terms { get; } = [];
    public ObservableCollection<Option> Classes { get; } = [];
    public ObservableCollection<RosterRow> Rows { get; } = [];

    public Option? Term { get => _term; set => Set(ref _term, value); }
    public Option? Class { get => _class; set => Set(ref _class, value); }

    public IReadOnlyList<RosterCol> Columns { get => _columns; private set => Set(ref _columns, value); }

    public string Notice { get => _notice; private set { if (Set(ref _notice, value)) Raise(nameof(HasNotice)); } }
    public bool HasNotice => _notice.Length > 0;

    public AsyncCommand Show { get; }
    public AsyncCommand Save { get; }
    public AsyncCommand Generate { get; }
    public AsyncCommand DownloadPdf { get; }

    private string School(string path) => $"/school/{_main.Me.SchoolId}{path}";

    private async Task StartAsync()
    {
        var terms = await _main.Api.GetAsync(School("/terms/select"));
        var classes = await _main.Api.GetAsync(School("/classes/select"));
        if (!terms.Ok || !classes.Ok) { Error = (terms.Ok ? classes : terms).Problems; return; }
        foreach (var t in J.Items(terms.Data)) Terms.Add(new(J.Str(t, "id"), J.Str(t, "name")));
        foreach (var c in J.Items(classes.Data)) Classes.Add(new(J.Str(c, "id"), J.Str(c, "className")));
        var active = J.Items(terms.Data).FirstOrDefault(t => J.Bool(t, "isActive"));
        Term = active.ValueKind == JsonValueKind.Object ? Terms.FirstOrDefault(o => o.Id == J.Str(active, "id")) : Terms.FirstOrDefault();
        if (Classes.Count == 1) Class = Classes[0];
    }

    private async Task LoadAsync()
    {
        Notice = "";
        var group = await _main.Api.GetAsync(School($"/timetable/classes/{Class!.Id}/period-group"));
        if (!group.Ok) { Error = group.Problems; return; }
        var groupId = J.Str(group.Data, "periodGroupId");
        if (groupId.Length == 0) { Error = $"{Class.Name} has no school day yet. Give it one under School days."; return; }

        var periods = await _main.Api.GetAsync(School($"/timetable/period-groups/{groupId}/periods"));
        var subjects = await _main.Api.GetAsync(School($"/timetable/classes/{Class.Id}/subjects"));
        var grid = await _main.Api.GetAsync(School($"/timetable/classes/{Class.Id}?termId={Term!.Id}"));
        foreach (var r in new[] { periods, subjects, grid }) if (!r.Ok) { Error = r.Problems; return; }

        _periods = [.. J.Items(periods.Data).Where(p => J.Bool(p, "isTeachingPeriod")).OrderBy(p => J.Int(p, "order"))];
        _subjects.Clear();
        foreach (var s in J.Items(subjects.Data)) _subjects[J.Str(s, "subjectName")] = J.Id(s, "classSubjectId");
        string[] choices = ["", .. _subjects.Keys];
        Columns = [new RosterCol("Period", e => J.Str(e, "period"), Star: 2),
            .. Days.Select((day, i) => new RosterCol(day, e => J.Str(e, (i + 1).ToString(CultureInfo.InvariantCulture)),
                CanManage ? CellKind.Choice : CellKind.ReadOnly, choices, 2))];
        Fill(J.Items(grid.Data));
        if (_periods.Count == 0) Error = "This school day has no lesson periods yet. Add them under School days.";
    }

    /// <summary>Lays the slots out over the periods, and marks today's column and the lesson under way.</summary>
    private void Fill(IEnumerable<JsonElement> slots)
    {
        _rooms.Clear();
        var cells = new Dictionary<(int Day, Guid Period), string>();
        foreach (var slot in slots)
        {
            var key = (J.Int(slot, "dayOfWeek"), J.Id(slot, "timetablePeriodId"));
            cells[key] = J.Str(slot, "subjectName");
            _rooms[key] = J.Str(slot, "roomLabel") is { Length: > 0 } room ? room : null;
        }

        var now = DateTime.Now;
        var today = now.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday ? -1 : (int)now.DayOfWeek;
        Rows.Clear();
        foreach (var period in _periods)
        {
            var id = J.Id(period);
            var start = TimeOnly.TryParse(J.Str(period, "startTime"), CultureInfo.InvariantCulture, out var s) ? s : default;
            var end = TimeOnly.TryParse(J.Str(period, "endTime"), CultureInfo.InvariantCulture, out var z) ? z : default;
            var line = new Dictionary<string, string>
            {
                ["periodId"] = id.ToString(),
                ["period"] = $"{J.Str(period, "name")} ({start:HH\\:mm} to {end:HH\\:mm})",
            };
            for (var day = 1; day <= Days.Length; day++)
                line[day.ToString(CultureInfo.InvariantCulture)] = cells.GetValueOrDefault((day, id), "");
            var row = new RosterRow(JsonSerializer.SerializeToElement(line), Columns) { TodayCell = today };
            var clock = TimeOnly.FromDateTime(now);
            if (today > 0 && clock >= start && clock < end) row.NowCell = today;
            Rows.Add(row);
        }
        CommandRequery.Invalidate();
    }

    private async Task SaveAsync()
    {
        var slots = new List<object>();
        foreach (var row in Rows)
        {
            var period = J.Id(row.Json, "periodId");
            for (var day = 1; day <= Days.Length; day++)
                if (_subjects.TryGetValue(row.Cells[day] ?? "", out var classSubject))
                    slots.Add(new { dayOfWeek = day, timetablePeriodId = period, classSubjectId = classSubject, roomLabel = _rooms.GetValueOrDefault((day, period)) });
        }
        var result = await _main.Api.PutAsync(School($"/timetable/classes/{Class!.Id}"), new { termId = Term!.Id, slots });
        if (!result.Ok) { Error = result.Problems; return; }
        Fill(J.Items(result.Data));
        NotificationCenter.Instance.Success("Timetable saved.");
    }

    private async Task GenerateAsync()
    {
        var result = await _main.Api.PostAsync(School($"/timetable/classes/{Class!.Id}/generate"), new { termId = Term!.Id });
        if (!result.Ok) { Error = result.Problems; return; }
        Fill(J.Items(result.Data, "slots"));
        var shortfalls = J.Items(result.Data, "shortfalls").Select(s => J.Str(s, "subjectName")).ToList();
        Notice = "The week is filled in but not saved yet. Look it over, then press Save."
            + (shortfalls.Count > 0 ? " Not every lesson fitted: " + string.Join(", ", shortfalls) + "." : "");
    }

    private async Task DownloadPdfAsync()
    {
        var (file, problem) = await FileSaver.SaveAndOpenAsync(_main.Api,
            School($"/timetable/classes/{Class!.Id}/pdf?termId={Term!.Id}"), $"Timetable {Class.Name}.pdf");
        if (file is null && problem.Length > 0) Error = problem;
    }
}
