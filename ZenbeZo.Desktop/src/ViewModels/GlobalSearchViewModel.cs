/*
 * GlobalSearchViewModel turns each change of Query into a refresh that fills Groups with up to
 * three groups of hits. On the first non-empty query it starts a single download of student and
 * staff lists, limited to what the user may view, and every later refresh awaits and reuses that
 * same task. Page titles from the main view model are searched alongside the people. Each hit's
 * command clears the query, closes the results and then navigates.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows.Input;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

public sealed record SearchHit(string Title, string Detail, string Glyph, ICommand Open)
{
    public override string ToString() => string.IsNullOrEmpty(Detail) ? Title : Title + ", " + Detail;
}

public sealed record SearchGroup(string Name, IReadOnlyList<SearchHit> Hits)
{
    public override string ToString() => Name;
}

public sealed class GlobalSearchViewModel : ObservableObject
{
    private readonly MainViewModel _main;
    /// <summary>
    /// Once set, this task is never cleared in this class, so the people lists are downloaded at
    /// most once.
    /// </summary>
    private Task? _loading;
    private string _query = "";
    private bool _open;
    private bool _busy;
    /// <summary>
    /// Each entry holds the shown name, the detail line and the identifying number, and a query is
    /// matched against all three.
    /// </summary>
    private readonly List<(string Name, string Sub, string Employee)> _students = new();
    private readonly List<(string Name, string Sub, string Employee)> _staff = new();
    private const int MostPerGroup = 6;

    public ObservableCollection<SearchGroup> Groups { get; } = new();

    public GlobalSearchViewModel(MainViewModel main)
    {
        _main = main;
        Clear = new RelayCommand(() => { Query = ""; IsOpen = false; });
        // Groups are added as Students, Staff, then Pages, so a student match is opened before a
        // page with the same text.
        OpenFirst = new RelayCommand(() => { var g = Groups.FirstOrDefault(); g?.Hits.FirstOrDefault()?.Open.Execute(null); });
    }

    public RelayCommand Clear { get; }

    public RelayCommand OpenFirst { get; }

    public string Query
    {
        get => _query;
        set
        {
            // Set returns false for an unchanged value, so assigning the same text does not
            // refresh.
            if (!Set(ref _query, value)) return;
            Raise(nameof(HasQuery));
            _ = RefreshAsync();
        }
    }

    public bool HasQuery => _query.Trim().Length > 0;

    public bool IsOpen
    {
        get => _open;
        set => Set(ref _open, value);
    }

    public bool Busy
    {
        get => _busy;
        private set => Set(ref _busy, value);
    }

    public bool NothingFound => HasQuery && !Busy && Groups.Count == 0;

    private async Task RefreshAsync()
    {
        var text = _query.Trim();

        if (text.Length == 0)
        {
            Groups.Clear();
            IsOpen = false;
            Raise(nameof(NothingFound));
            return;
        }

        IsOpen = true;
        // Without either permission nothing is downloaded, _loading stays null, and only page
        // titles are searched.
        if (_loading == null && (_main.Me.Can("students.view") || _main.Me.Can("staff.view")))
        {
            Busy = true;
            _loading = LoadAsync();
        }

        // Overlapping refreshes all await the same task, and each one reads the query again once
        // the task finishes.
        if (_loading != null) await _loading;
        Busy = false;

        // The query may have changed or been cleared while the lists were downloading.
        text = _query.Trim();
        Groups.Clear();
        if (text.Length == 0) return;

        // The comparison uses the current culture and ignores case, so "ann" matches "Joanna".
        bool match(params string[] values) =>
            values.Any(v => v.Contains(text, StringComparison.CurrentCultureIgnoreCase));

        // Each group is cut to six hits; a seventh match is dropped rather than paged.
        var pages = _main.Items.Where(i => match(i.Title)).Take(MostPerGroup).Select(i =>
            new SearchHit(i.Title, "Open this page", "\uE8A7",
                new RelayCommand(() => Go(() => _main.Select(i.Title)))))
            .ToList();

        var students = _students.Where(s => match(s.Name, s.Sub, s.Employee)).Take(MostPerGroup)
            .Select(s => new SearchHit(s.Name, s.Sub, "\uE77B",
                new RelayCommand(() => Go("Students", s.Name)))).ToList();

        var staff = _staff.Where(s => match(s.Name, s.Sub, s.Employee)).Take(MostPerGroup)
            .Select(s => new SearchHit(s.Name, s.Sub, "\uE716",
                new RelayCommand(() => Go("Staff", s.Name)))).ToList();

        if (students.Count > 0) Groups.Add(new SearchGroup("Students", students));
        if (staff.Count > 0) Groups.Add(new SearchGroup("Staff", staff));
        if (pages.Count > 0) Groups.Add(new SearchGroup("Pages", pages));

        Raise(nameof(NothingFound));
    }

    private void Go(Action open)
    {
        // Clearing Query starts a refresh that empties Groups before the navigation runs.
        Query = "";
        IsOpen = false;
        open();
    }

    private void Go(string page, string name)
    {
        Go(() =>
        {
            _main.Select(page);
            // The person's name is copied into the opened module's own search box only when the
            // selected section is a ModuleViewModel.
            if (_main.Section is ModuleViewModel module) module.Search = name;
        });
    }

    private async Task LoadAsync()
    {
        var school = $"/school/{_main.Me.SchoolId}";

        if (_main.Me.Can("students.view"))
            foreach (var s in await FetchAsync($"{school}/students"))
                _students.Add((
                    $"{J.Str(s, "firstName")} {J.Str(s, "lastName")}".Trim(),
                    $"{J.Str(s, "className")}, {J.Str(s, "admissionNumber")}".Trim(' ', ','),
                    J.Str(s, "admissionNumber")));

        if (_main.Me.Can("staff.view"))
            foreach (var s in await FetchAsync($"{school}/staff"))
                _staff.Add((
                    $"{J.Str(s, "firstName")} {J.Str(s, "lastName")}".Trim(),
                    J.Str(s, "employeeNumber"),
                    J.Str(s, "employeeNumber")));
    }

    // Walks every page up to the cap.
    private async Task<List<JsonElement>> FetchAsync(string path)
    {
        var all = new List<JsonElement>();
        // The cap is 100 pages of 200 items, at most 20,000 records per list.
        for (var page = 1; page <= 100; page++)
        {
            var r = await _main.Api.GetAsync($"{path}?page={page}&pageSize=200");
            // A failed request ends the walk but keeps the pages already collected.
            if (!r.Ok) break;
            all.AddRange(J.Items(r.Data, "items"));
            // The walk goes on only while hasNextPage is the JSON literal true; a missing, false
            // or non-object response stops it.
            if (r.Data.ValueKind != JsonValueKind.Object
                || !r.Data.TryGetProperty("hasNextPage", out var more)
                || more.ValueKind != JsonValueKind.True) break;
        }
        return all;
    }
}
