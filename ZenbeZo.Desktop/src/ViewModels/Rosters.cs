using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows.Media;
using ZenbeZo.Desktop.Infrastructure;
using ZenbeZo.Desktop.Views;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>
/// A column of a roster. A cell is either text that can be typed over, a choice from a list, or
/// only shown.
/// </summary>
public sealed record RosterCol(
    string Header,
    Func<JsonElement, string> Get,
    CellKind Kind = CellKind.ReadOnly,
    string[]? Choices = default,
    double Star = 1)
{
    public bool Student { get; init; }
    public Func<JsonElement, string>? Sub { get; init; }
}

/// <summary>
/// One row of a roster. A row starts out as what the server sent, and remembers that so only the
/// rows somebody changed are put back; the student and his photo stay fixed either way.
/// </summary>
public sealed class RosterRow : ObservableObject
{
    public string PersonName { get; } = "";
    public string PersonSub { get; } = "";
    private ImageSource? _photo;
    private bool _photoAsked;
    private readonly bool _hasPerson;

    public RosterRow(JsonElement json, IReadOnlyList<RosterCol> columns)
    {
        Json = json;
        Cells = columns.Select(c => c.Get(json)).ToArray();
        // This is a copy of the cells as loaded. Dirty compares the current cells against it, so a
        // cell that is typed back to its old value is no longer counted as changed.
        Original = Cells.ToArray();

        // Only the first column marked Student gives the row its person name and sub-line. Rows
        // without one never ask for a photo.
        var person = columns.FirstOrDefault(c => c.Student);
        _hasPerson = person is not null;
        if (person is not null) { PersonName = person.Get(json); PersonSub = person.Sub?.Invoke(json) ?? ""; }

        Fallback = PersonIllustrations.For(PersonKind.Student);
    }

    public JsonElement Json { get; }
    public string[] Cells { get; }
    public string[] Original { get; }
    public bool Dirty => !Cells.SequenceEqual(Original);

    public int TodayCell { get => _todayCell; set => Set(ref _todayCell, value); }

    public int NowCell { get => _nowCell; set => Set(ref _nowCell, value); }

    private int _todayCell = -1;
    private int _nowCell = -1;

    /// <summary>
    /// The student's photo. It is asked for once only; until it comes the sketch in Fallback stands.
    /// </summary>
    public ImageSource? Photo { get => _photo; private set => Set(ref _photo, value); }

    public ImageSource Fallback { get; }

    internal async Task LoadPhotoAsync(PhotoDirectory photos)
    {
        if (!_hasPerson || _photoAsked) return;
        // The flag is set before the await, so a second call made while the first is still running
        // returns at once.
        _photoAsked = true;
        Photo = await photos.ForAsync(PersonKind.Student, J.Id(Json, "studentId"));
    }

    /// <summary>What the roster says about the row as it stood when it was loaded.</summary>
    public Guid EnrollmentId => J.Id(Json, "enrollmentId");
    public string Status => J.Str(Json, "status");
    public bool IsLocked => J.Bool(Json, "isLocked");

    public string Str(string name) => J.Str(Json, name);

    public override string ToString() => PersonName.Length > 0 ? PersonName : Cells.FirstOrDefault() ?? "";
}

/// <summary>What a roster screen is about - which rows, which columns and what saving does.</summary>
public sealed class RosterSpec
{
    public required string Title { get; init; }
    public required string Lead { get; init; }
    public required string RosterPath { get; init; }
    public bool NeedsSubject { get; init; }
    public bool NeedsDate { get; init; }
    public required ReadOnlyCollection<RosterCol> Columns { get; init; }
    public required Func<JsonElement, string> Summary { get; init; }
    public required Func<RosterViewModel, IEnumerable<ModuleAction>> Actions { get; init; }
}

/// <summary>
/// The pick-a-class-and-see-who-is-there screen: choose the year and the term, the class and what
/// is being looked at, then work over the list.
/// </summary>
public sealed partial class RosterViewModel : ScreenViewModel
{
    public MainViewModel Main { get; }
    public RosterSpec Spec { get; }
    public LiteApi Api => Main.Api;
    public string Title => Spec.Title;
    public string Help => Spec.Lead;
    public bool ShowTable => Rows.Count > 0;
    public bool ShowEmpty => Rows.Count == 0;
    private bool _loadedOnce;
    // The text under the picker depends on whether the screen has been used yet.
    public string EmptyTitle => _loadedOnce ? "No students here" : "Choose a class";

    public string EmptyDescription => _loadedOnce
        ? "No students are enrolled in this class for this year."
        : "Pick the year, term and class above, then press Show students.";

    public bool NeedsSubject => Spec.NeedsSubject;
    public bool NeedsDate => Spec.NeedsDate;
    public IReadOnlyList<RosterCol> Columns => Spec.Columns;
    public IReadOnlyList<ModuleAction> Actions { get; }

    public ObservableCollection<Option> Years { get; } = [];
    public ObservableCollection<Option> Terms { get; } = [];
    public ObservableCollection<Option> Classes { get; } = [];
    public ObservableCollection<Option> Subjects { get; } = [];
    public ObservableCollection<RosterRow> Rows { get; } = [];

    public AsyncCommand Show { get; }

    /// <summary>Every pick the roster needs has been made.</summary>
    public bool Ready => Year is not null && Term is not null && Class is not null
        && (!NeedsSubject || Subject is not null) && (!NeedsDate || Date is not null);

    private Option? _year, _term, _class, _subject;
    /// <summary>
    /// Changing the year clears and refetches the terms, and nothing waits for that to finish. Term
    /// is null until the new list arrives.
    /// </summary>
    public Option? Year { get => _year; set { if (Set(ref _year, value)) _ = LoadTermsAsync(); } }
    public Option? Term { get => _term; set => Set(ref _term, value); }
    public Option? Class { get => _class; set => Set(ref _class, value); }
    public Option? Subject { get => _subject; set => Set(ref _subject, value); }

    private RosterRow? _selected;
    public RosterRow? Selected { get => _selected; set => Set(ref _selected, value); }

    private DateTime? _date = DateTime.Today;
    public DateTime? Date { get => _date; set => Set(ref _date, value); }

    private string _summary = "";
    public string Summary { get => _summary; private set { if (Set(ref _summary, value)) Raise(nameof(HasSummary)); } }
    public bool HasSummary => _summary.Length > 0;

    private string _notice = "";
    public string Notice { get => _notice; set { if (Set(ref _notice, value)) { Raise(nameof(HasNotice)); if (value.Length > 0) NotificationCenter.Instance.Success(value); } } }
    public bool HasNotice => _notice.Length > 0;

    public RosterViewModel(MainViewModel main, RosterSpec spec)
    {
        Main = main;
        Spec = spec;
        Show = new AsyncCommand(LoadAsync, () => Ready);

        var actions = new List<ModuleAction>();
        actions.AddRange(spec.Actions(this));
        Actions = actions.AsReadOnly();

        // ShowTable and ShowEmpty are computed from Rows, so every change to the collection raises
        // both of them.
        Rows.CollectionChanged += (_, _) => { Raise(nameof(ShowTable)); Raise(nameof(ShowEmpty)); };
        _ = StartAsync();
    }

    /// <summary>Where a school's path is, with this school in it.</summary>
    public string School(string path) => $"/school/{Main.Me.SchoolId}{path}";

    public IEnumerable<RosterRow> Changed => Rows.Where(r => r.Dirty);

    /// <summary>The picks that say which class the screen is about, keyed the way the API reads them.</summary>
    public Dictionary<string, object?> Context()
    {
        // This uses the null-forgiving operator, so it assumes Year, Class and Term (and Subject
        // and Date when they are needed) are set. LoadAsync checks Ready before it gets here.
        var query = new Dictionary<string, object?>
        {
            ["academicYearId"] = Year!.Id,
            ["classRoomId"] = Class!.Id,
            ["termId"] = Term!.Id,
        };
        if (NeedsSubject) query["subjectId"] = Subject!.Id;
        // The date is written with the invariant culture, so the query always reads like
        // 2024-03-05, whatever the machine's regional settings are.
        if (NeedsDate) query["date"] = Date!.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        return query;
    }

    /// <summary>The same choices tied to the line the roster is fetched from.</summary>
    private string ContextQuery() =>
        string.Join("&", Context().Select(p => $"{p.Key}={p.Value}"));

    /// <summary>Asks about an action that throws things away.</summary>
    public bool Confirm(string question, string detail, string action) =>
        Dialogs.Confirm(question, detail, action);

    /// <summary>A reason typed by the person doing something. Nothing goes until the reason is there.</summary>
    public bool AskReason(string title, string lead, out string reason)
    {
        var form = new FormViewModel(title, lead, "Send back", [new TextField("Reason", "Reason") { Required = true }],
            _ => Task.FromResult(new ApiResult(true, 200, default, null, [])));
        var done = Dialogs.Form(form);
        // Whatever reason was typed is trimmed. If the form was closed without sending, the reason
        // is an empty string.
        reason = done ? form.Field<TextField>("Reason").Text.Trim() : "";
        return done;
    }

    /// <summary>What every action does once it has been accepted - shows the problems or notices what happened.</summary>
    public async Task<bool> SendAsync(Task<ApiResult> call, string done)
    {
        var result = await call;
        // Problems are shown and the roster is not reloaded. The notice is set only after the
        // reload, so it sits on top of the fresh rows.
        if (!result.Ok) { Error = result.Problems; return false; }
        Error = "";
        await LoadAsync();
        Notice = done;
        return true;
    }

    /// <summary>
    /// Saves a document the server makes and then opens it.
    /// </summary>
    public async Task<bool> SaveAndOpenAsync(string url, string suggestedName)
    {
        var (file, problem) = await FileSaver.SaveAndOpenAsync(Api, url, suggestedName, "PDF document (*.pdf)|*.pdf");
        // If there is no file and no problem, the save was cancelled. That case sets no error and
        // returns false.
        if (file is null) { if (problem.Length > 0) Error = problem; return false; }
        Notice = $"Saved to {file}.";
        return true;
    }

    public void Refresh()
    {
        // The same row objects are removed and added back, so that views bound to the collection
        // redraw them. Edits made to the cells are kept.
        var rows = Rows.ToList();
        Rows.Clear();
        foreach (var row in rows) Rows.Add(row);
    }

    private async Task StartAsync()
    {
        var years = await Api.GetAsync(School("/academic-years/select"));
        if (!years.Ok) { Error = years.Problems; return; }
        var yearItems = J.Items(years.Data).ToList();
        foreach (var j in yearItems) Years.Add(new(J.Str(j, "id"), J.Str(j, "name")));

        foreach (var c in await Lookup("/classes/select", "className")) Classes.Add(c);
        if (NeedsSubject) foreach (var s in await Lookup("/subjects/select", "subjectName")) Subjects.Add(s);

        var current = yearItems.FirstOrDefault(y => J.Bool(y, "isCurrent"));
        // The year marked current is preferred; otherwise the first year in the list is used. A
        // default JsonElement has ValueKind Undefined, and that is how the code tells that no
        // current year was found.
        Year = current.ValueKind == JsonValueKind.Object ? Years.FirstOrDefault(o => o.Id == J.Str(current, "id")) : Years.FirstOrDefault();
        // A class is picked only when there is exactly one to pick from.
        if (Classes.Count == 1) Class = Classes[0];

        if (Years.Count == 0) Error = "Start an academic year first (under Academic years).";
        else if (Classes.Count == 0) Error = "Add a class first (under Classes).";
    }

    private async Task<List<Option>> Lookup(string path, string name)
    {
        var result = await Api.GetAsync(School(path));
        if (!result.Ok) { Error = result.Problems; return []; }
        return J.Items(result.Data).Select(e => new Option(J.Str(e, "id"), J.Str(e, name))).ToList();
    }

    private int _termsLoad;

    private async Task LoadTermsAsync()
    {
        var load = ++_termsLoad;
        Terms.Clear();
        // Term is cleared before the request goes out, so a term from the old year can never be
        // sent together with the new year.
        Term = null;
        if (Year is null) return;
        var result = await Api.GetAsync(School("/terms/select?academicYearId=" + Year.Id));
        if (load != _termsLoad) return;
        if (!result.Ok) { Error = result.Problems; return; }
        var items = J.Items(result.Data).ToList();
        foreach (var t in items) Terms.Add(new(J.Str(t, "id"), J.Str(t, "name")));
        var active = items.FirstOrDefault(t => J.Bool(t, "isActive"));
        // The term marked active is picked when there is one. Otherwise the first term in the list
        // is used, or none when the list is empty.
        Term = active.ValueKind == JsonValueKind.Object ? Terms.FirstOrDefault(o => o.Id == J.Str(active, "id")) : Terms.FirstOrDefault();
    }

    public async Task LoadAsync()
    {
        if (!Ready) { Error = $"Choose the year, term, class{(NeedsSubject ? ", subject" : "")}{(NeedsDate ? " and date" : "")} first."; return; }
        // Clearing the notice here also clears its flag. The Notice setter sends a success
        // notification only for text that is not empty.
        Error = ""; Notice = "";
        var loaded = new List<RosterRow>();
        JsonElement body = default;

        // Several pages of students in the same class can take more than one request; the screen
        // keeps them all rather than only the first.
        for (int page = 1; ; page++)
        {
            // Pages are fetched one by one, 100 students each, until the response stops saying
            // hasNextPage is true. With 230 students that is three requests: 100, 100, then 30. If
            // any page fails, the whole load stops and the rows already on screen are left
            // untouched.
            var result = await Api.GetAsync(School($"{Spec.RosterPath}?{ContextQuery()}&page={page}&pageSize=100"));
            if (!result.Ok) { Error = result.Problems; return; }

            body = result.Data;
            // If a response has no "students" property, the loop ends and keeps whatever rows
            // earlier pages brought in.
            if (!body.TryGetProperty("students", out var students)) break;
            loaded.AddRange(J.Items(students).Select(j => new RosterRow(j, Spec.Columns)));
            if (!students.TryGetProperty("hasNextPage", out var more) || more.ValueKind != JsonValueKind.True) break;
        }

        // The empty-state text switches from "Choose a class" to "No students here" after the
        // first load that gets this far. Loads that fail before this point leave it as it was.
        _loadedOnce = true; Raise(nameof(EmptyTitle)); Raise(nameof(EmptyDescription));
        // Rows are replaced only after every page has arrived. This way the table never shows a
        // half-loaded class.
        Rows.Clear();
        foreach (var row in loaded) Rows.Add(row);
        // Photos are requested without waiting for them, once the rows are already showing. Each
        // row asks only once, so calling LoadAsync again does not ask again for a row object that
        // has already asked.
        foreach (var row in loaded) _ = row.LoadPhotoAsync(Main.Photos);
        // The summary is built from the body of the last page fetched, not the first. When no
        // student came back, it stays empty, so HasSummary turns false.
        Summary = loaded.Count == 0 ? "" : Json(body);

        string Json(JsonElement b) => Spec.Summary(b);
    }
}
