/*
 * Builds a paged, searchable grid of rows fetched from the server as JSON. LoadAsync pulls every
 * page into _all as Row objects. ApplyFilter narrows _all into _filtered by an optional category
 * column and the search words, and ShowPage copies one slice of _filtered into the bound Rows
 * collection and starts photo loads for those rows. Selection lives on each Row, whose callback
 * (SelectionMoved) refreshes the selection texts, and a reload carries selection over by row id.
 * Actions come from a caller's factory and are split into toolbar and row actions; RowCommand runs
 * one against the row passed as its parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using ZenbeZo.Desktop.Infrastructure;
using System.Collections.ObjectModel;
using ZenbeZo.Desktop.Views;

namespace ZenbeZo.Desktop.ViewModels;

// One table column. Star is its share of the table width.
public sealed record Col(string Header, Func<JsonElement, string> Get, double Star = 1)
{
    // When set, this column shows the person's photograph.
    public PersonKind Person { get; init; } = PersonKind.None;

    // Which field of the row's JSON identifies the person within [Person].
    public string IdProperty { get; init; } = "id";

    // Header of the column whose value shows as a second line under the person's name.
    public string? SubHeader { get; init; }
}

// A grid row over its source JSON. [Cells] are pre-rendered from the columns.
public sealed class Row : ObservableObject
{
    private bool _selected;
    // The column that answers for the person in this row, if the listing has one.
    private readonly Col? _person;
    private ImageSource? _photo;
    /// <summary>
    /// Set before any await, so a second call made while the first fetch is still pending returns
    /// at once instead of fetching again.
    /// </summary>
    private bool _photoAsked;

    // The person's name and second line; empty on a row that belongs to no one.
    public string PersonName { get; } = "";
    public string PersonSub { get; } = "";

    public Row(JsonElement json, IReadOnlyList<Col> columns)
    {
        Json = json;
        // Cells follow the order of columns, which is why a column index from FindColumn can index
        // straight into Cells for filtering and searching.
        Cells = columns.Select(c => c.Get(json)).ToArray();
        // Only the first column with a person kind drives the name, subtitle, fallback and photo;
        // any later person column renders as plain text.
        _person = columns.FirstOrDefault(c => c.Person != PersonKind.None);
        if (_person is not null)
        {
            PersonName = _person.Get(json);
            // The subtitle column is found by header text. For example, SubHeader "Class" over
            // columns Name, Class gives index 1, so PersonSub is Cells[1]; an unmatched header
            // gives -1 and PersonSub stays empty.
            var subIndex = _person.SubHeader is null ? -1
                : columns.ToList().FindIndex(c => c.Header == _person.SubHeader);
            if (subIndex >= 0) PersonSub = Cells[subIndex];
            Fallback = PersonIllustrations.For(_person.Person);
        }
    }

    // The illustration shown until the photograph arrives.
    public ImageSource? Fallback { get; }

    public ImageSource? Photo
    {
        get => _photo;
        private set => Set(ref _photo, value);
    }

    // Fetched at most once per row. A row whose json names an image url is drawn from
    // that directly; otherwise the photograph is looked up by the person's id.
    internal async Task LoadPhotoAsync(PhotoDirectory photos)
    {
        if (_person is null || _photoAsked) return;
        _photoAsked = true;
        var url = J.Str(Json, "imageUrl");
        // An empty imageUrl value falls through to the lookup by person kind and id.
        Photo = url.Length > 0
            ? await photos.FromUrlAsync(url)
            : await photos.ForAsync(_person.Person, J.Id(Json, _person.IdProperty));
    }

    public bool IsSelected
    {
        get => _selected;
        // SelectionChanged fires only when Set reports a real change, so assigning the current
        // value again raises nothing.
        set { if (Set(ref _selected, value)) SelectionChanged?.Invoke(); }
    }

    /// <summary>
    /// LoadAsync points this at ModuleViewModel.SelectionMoved for every loaded row.
    /// </summary>
    internal Action? SelectionChanged { get; set; }

    public JsonElement Json { get; }
    public string[] Cells { get; }
    /// <summary>
    /// Serves as the key that keeps rows selected across a reload.
    /// </summary>
    public Guid Id => J.Id(Json, "id");

    public string Str(string name) => J.Str(Json, name);

    public override string ToString() => Cells.Length > 0 ? Cells[0] : "";
}

// Runs a command against the row passed as its parameter, without that row being
// selected. Availability is re-queried through CommandRequery.
public sealed class RowCommand : ICommand
{
    private readonly Func<Row, Task> _run;
    private readonly Func<Row, bool>? _filter;
    /// <summary>
    /// While one run is awaited, CanExecute is false for every row, so a second execution cannot
    /// start.
    /// </summary>
    private bool _running;

    public RowCommand(Func<Row, Task> run, Func<Row, bool>? filter) { _run = run; _filter = filter; }

    /// <summary>
    /// Subscribers hear whatever CommandRequery.Suggested raises; this class never raises the event
    /// itself.
    /// </summary>
    public event EventHandler? CanExecuteChanged
    {
        add => CommandRequery.Suggested += value;
        remove => CommandRequery.Suggested -= value;
    }

    public bool CanExecute(object? parameter) =>
        !_running && parameter is Row row && (_filter?.Invoke(row) ?? true);

    /// <summary>
    /// The CanExecute check is repeated because Execute can be called without the binding asking
    /// first; the finally clears _running even when the run throws.
    /// </summary>
    public async void Execute(object? parameter)
    {
        if (!CanExecute(parameter)) return;
        _running = true;
        try { await _run((Row)parameter!); }
        finally { _running = false; }
    }
}

public sealed class ModuleViewModel : ScreenViewModel
{
    public MainViewModel Main { get; }
    public LiteApi Api => Main.Api;
    public string Title { get; }
    public string Help { get; }
    public IReadOnlyList<Col> Columns { get; }
    public IReadOnlyList<ModuleAction> ToolbarActions { get; }
    public IReadOnlyList<ModuleAction> RowActions { get; }
    public bool HasRowActions => RowActions.Count > 0;
    public ICommand? ActivateCommand { get; }
    public ModuleAction? EmptyAction { get; }
    public ObservableCollection<Row> Rows { get; } = [];

    /// <summary>
    /// Rows per server request; with MaxPages this caps one load at 100 × 200 = 20,000 items before
    /// expansion.
    /// </summary>
    private const int FetchSize = 200;
    private const int MaxPages = 100;
    private readonly string _listPath;
    private readonly string _itemsProperty;
    private readonly Func<JsonElement, IEnumerable<JsonElement>>? _expand;
    private readonly IReadOnlyList<Col> _columns;
    /// <summary>
    /// Stays -1 when no category filter is configured or when its header matches no column.
    /// </summary>
    private readonly int _filterIndex;
    private readonly List<Row> _all = [];
    private readonly List<Row> _filtered = [];
    private int _pageSize = 25;
    private int _pageIndex;
    private string _search = "";
    private string _status = "";
    /// <summary>
    /// Starts true so ShowEmpty stays false until the first load finishes.
    /// </summary>
    private bool _loading = true;

    public ModuleViewModel(MainViewModel main, string title, string help, string listPath, IReadOnlyList<Col> columns,
        string emptyText, Func<ModuleViewModel, IEnumerable<ModuleAction>> actions, string itemsProperty = "items",
        string[]? searchBy = null, string? filterBy = null, string? filterAll = null,
        Func<JsonElement, IEnumerable<JsonElement>>? expand = null,
        Func<ModuleViewModel, IEnumerable<ModuleBulkAction>>? bulk = null, string noun = "rows")
    {
        _expand = expand;
        Noun = noun;
        Main = main;
        Title = title;
        Help = help;
        _listPath = listPath;
        _itemsProperty = itemsProperty;
        _columns = columns;
        _emptyText = emptyText;
        Columns = columns;

        // Search headers that match no column are dropped, and the first survivor becomes the
        // default; with none, _searchField is null and search spans every cell.
        SearchFields = [.. (searchBy ?? []).Select(h => new SearchField(h, FindColumn(columns, h))).Where(f => f.Index >= 0)];
        _searchField = SearchFields.FirstOrDefault();
        _filterIndex = -1;
        // FilterAllLabel is set only here; without filterBy it stays "", and that value still
        // fills slot 0 of FilterOptions.
        if (filterBy != null)
        {
            _filterIndex = FindColumn(columns, filterBy);
            FilterAllLabel = filterAll ?? "All";
        }
        _selectedFilter = FilterAllLabel;
        FilterOptions.Add(FilterAllLabel);

        // The factory gets this instance, so its actions can call back into the module. NeedsRow
        // sends each action either to the toolbar or to the row menu.
        var built = actions(this).ToList();
        ToolbarActions = [.. built.Where(a => !a.NeedsRow)];
        RowActions = [.. built.Where(a => a.NeedsRow)];
        // Double-click runs the first row action marked primary, else the first row action, else
        // nothing.
        var primary = RowActions.FirstOrDefault(a => a.Primary) ?? RowActions.FirstOrDefault();
        ActivateCommand = primary?.RowCommand;
        EmptyAction = ToolbarActions.FirstOrDefault(a => a.Primary);

        // CSV export is added only when the caller supplies no bulk actions. Bind must follow
        // construction so each command reads this table's selection.
        var bulkActions = bulk?.Invoke(this).ToList() ?? [];
        if (bulkActions.Count == 0)
        {
            bulkActions.Add(new ModuleBulkAction("Export to CSV", ExportCsvAsync));
        }
        foreach (var action in bulkActions)
        {
            action.Bind(this);
        }
        BulkActions = bulkActions;

        // With no rows, PageCount is 1 and _pageIndex is 0, so all four paging commands are
        // disabled.
        FirstPage = new RelayCommand(() => GoToPage(0), () => _pageIndex > 0);
        PreviousPage = new RelayCommand(() => GoToPage(_pageIndex - 1), () => _pageIndex > 0);
        NextPage = new RelayCommand(() => GoToPage(_pageIndex + 1), () => _pageIndex < PageCount - 1);
        LastPage = new RelayCommand(() => GoToPage(PageCount - 1), () => _pageIndex < PageCount - 1);

        // Selects every row that passes the current filter and search, including rows on other
        // pages.
        SelectAllMatching = new RelayCommand(() =>
        {
            foreach (var row in _filtered)
            {
                row.IsSelected = true;
            }
        });
        // Clears selection on every loaded row, including rows the filter hides.
        ClearSelection = new RelayCommand(() =>
        {
            foreach (var row in _all.Where(r => r.IsSelected))
            {
                row.IsSelected = false;
            }
        });

        // Not awaited: the constructor returns while the fetch runs, and IsLoading stays true
        // meanwhile.
        LoadAsync();
    }

    private static int FindColumn(IReadOnlyList<Col> columns, string header)
    {
        for (int i = 0; i < columns.Count; i++)
        {
            if (columns[i].Header == header)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// For example, "/students" becomes "/school/{SchoolId}/students" for the signed-in user's
    /// school.
    /// </summary>
    public string School(string path) => $"/school/{Main.Me.SchoolId}{path}";
    public int RowCount => _all.Count;
    public Task ReloadAsync() => LoadAsync();

    public async Task<List<Option>> OptionsAsync(string path, string nameProperty = "name", string idProperty = "id")
    {
        var result = await Api.GetAsync(School(path));
        // On failure the error shows on this module and callers get an empty option list.
        if (!result.Ok)
        {
            Error = result.Problems;
            return [];
        }
        return J.Items(result.Data).Select(e => new Option(J.Str(e, idProperty), J.Str(e, nameProperty))).ToList();
    }

    public bool ShowForm(FormViewModel form) => Dialogs.Form(form);
    /// <summary>
    /// On close the page navigates back here; only a successful submit reloads the list and then
    /// shows the done message, and the discard means the callback does not wait for the reload.
    /// </summary>
    public void ShowFormPage(FormViewModel form, string done) =>
        Main.Navigate(new FormPageViewModel(form, ok =>
        {
            Main.Navigate(this);
            if (ok) _ = ReloadThenSayAsync(done);
        }));

    private async Task ReloadThenSayAsync(string done)
    {
        await ReloadAsync();
        Say(done);
    }

    public bool Confirm(string question, string detail, string action) => Dialogs.Confirm(question, detail, action, null);
    public void Say(string text) => NotificationCenter.Instance.Success(text);

    public ObservableCollection<string> FilterOptions { get; } = [];
    public IReadOnlyList<Row> MatchingRows => [.. _filtered];
    public IReadOnlyList<Row> AllRows => [.. _all];
    public IReadOnlyList<Row> SelectedRows => [.. _all.Where(r => r.IsSelected)];
    public int SelectedCount => _all.Count(r => r.IsSelected);
    public bool HasSelection => SelectedCount > 0;
    public string SelectionText => $"{SelectedCount:N0} selected";
    public bool CanSelectAllMatching => HasSelection && _filtered.Any(r => !r.IsSelected);
    public string SelectAllText => $"Select all {_filtered.Count:N0}";

    /// <summary>
    /// False on an empty page; the setter touches only the rows of the current page.
    /// </summary>
    public bool PageAllSelected
    {
        get => Rows.Count > 0 && Rows.All(r => r.IsSelected);
        set
        {
            foreach (var row in Rows.ToList())
            {
                row.IsSelected = value;
            }
        }
    }

    /// <summary>
    /// Runs once per changed row, so a bulk change raises these notifications once per row.
    /// </summary>
    private void SelectionMoved()
    {
        Raise(nameof(SelectedCount));
        Raise(nameof(HasSelection));
        Raise(nameof(SelectionText));
        Raise(nameof(CanSelectAllMatching));
        Raise(nameof(PageAllSelected));
    }

    public IReadOnlyList<ModuleBulkAction> BulkActions { get; }
    public string Noun { get; }
    public RelayCommand SelectAllMatching { get; }
    public RelayCommand ClearSelection { get; }

    private async Task ExportCsvAsync(IReadOnlyList<Row> rows)
    {
        // A header line of column titles, then one line per row from the pre-rendered cells,
        // joined with CRLF and written after the UTF-8 byte order mark.
        var lines = new List<string> { string.Join(',', _columns.Select(c => Quoted(c.Header))) };
        lines.AddRange(rows.Select(r => string.Join(',', r.Cells.Select(Quoted))));
        var (path, error) = await FileSaver.SaveAndOpenAsync(
            [.. System.Text.Encoding.UTF8.GetPreamble().Concat(System.Text.Encoding.UTF8.GetBytes(string.Join("\r\n", lines)))],
            Title + ".csv", "CSV file (*.csv)|*.csv");
        // No path with an empty error shows nothing; no path with an error shows the error; a
        // saved file shows the count.
        if (path == null && error.Length > 0) Error = error;
        else if (path != null) Say($"{rows.Count:N0} {Noun} saved.");
    }

    /// <summary>
    /// A cell containing a comma, quote or line feed is wrapped in quotes with inner quotes
    /// doubled, so He said "hi" becomes "He said ""hi""".
    /// </summary>
    internal static string Quoted(string text) =>
        !text.Contains(',') && !text.Contains('"') && !text.Contains('\n') ? text : "\"" + text.Replace("\"", "\"\"") + "\"";

    // Pages
    public int[] PageSizes { get; } = [10, 25, 50, 100];
    public RelayCommand FirstPage { get; }
    public RelayCommand PreviousPage { get; }
    public RelayCommand NextPage { get; }
    public RelayCommand LastPage { get; }

    public int PageSize
    {
        get => _pageSize;
        set
        {
            // Zero or negative sizes are ignored; a real change jumps back to the first page.
            if (value > 0 && Set(ref _pageSize, value))
            {
                _pageIndex = 0;
                ShowPage();
            }
        }
    }

    /// <summary>
    /// For 53 matching rows at 25 per page, 53 / 25 = 2.12 rounds up to 3; zero rows still count as
    /// one page.
    /// </summary>
    public int PageCount => Math.Max(1, (int)Math.Ceiling(_filtered.Count / (double)_pageSize));
    public bool ShowPager => _filtered.Count > 0;
    /// <summary>
    /// On the third page (index 2) at 25 per page with 53 rows this reads "51 to 53 of 53".
    /// </summary>
    public string PageText => _filtered.Count == 0 ? ""
        : $"{_pageIndex * _pageSize + 1:N0} to {Math.Min(_filtered.Count, (_pageIndex + 1) * _pageSize):N0} of {_filtered.Count:N0}";
    public string PageOfText => $"Page {_pageIndex + 1:N0} of {PageCount:N0}";

    private void GoToPage(int index)
    {
        _pageIndex = Math.Clamp(index, 0, PageCount - 1);
        ShowPage();
    }

    private void ShowPage()
    {
        // Clamped again because a reload keeps the old page index while the list may have shrunk.
        _pageIndex = Math.Clamp(_pageIndex, 0, PageCount - 1);
        Rows.Clear();
        foreach (var row in _filtered.Skip(_pageIndex * _pageSize).Take(_pageSize))
        {
            Rows.Add(row);
        }
        foreach (var row in Rows)
        {
            // Not awaited; rows already asked return at once, so revisiting a page fetches nothing
            // new.
            row.LoadPhotoAsync(Main.Photos);
        }
        RaiseStates();
        foreach (var name in new[] { nameof(PageText), nameof(PageOfText), nameof(PageCount), nameof(ShowPager), nameof(PageAllSelected), nameof(CanSelectAllMatching), nameof(SelectAllText) })
        {
            Raise(name);
        }
        CommandRequery.Invalidate();
    }

    // Searching
    public IReadOnlyList<SearchField> SearchFields { get; }
    /// <summary>
    /// A single search choice is applied silently, without a picker.
    /// </summary>
    public bool HasSearchFields => SearchFields.Count > 1;
    public SearchField? SearchBy
    {
        get => _searchField;
        set
        {
            if (Set(ref _searchField, value))
            {
                Raise(nameof(SearchHint));
                ApplyFilter();
            }
        }
    }

    /// <summary>
    /// For example, a label "Name." gives "Search by name...".
    /// </summary>
    public string SearchHint => _searchField is { } f && HasSearchFields
        ? "Search by " + f.Label.ToLowerInvariant().TrimEnd('.') + "..."
        : "Search...";
    public string FilterAllLabel { get; } = "";
    public bool HasFilter => _filterIndex >= 0;
    public string? SelectedFilter
    {
        get => _selectedFilter;
        set
        {
            // A null from the binding maps back to the all-label, so the filter never holds null.
            if (Set(ref _selectedFilter, value ?? FilterAllLabel))
            {
                ApplyFilter();
            }
        }
    }

    public string Search
    {
        get => _search;
        set
        {
            if (Set(ref _search, value))
            {
                ApplyFilter();
            }
        }
    }

    public string Status
    {
        get => _status;
        private set
        {
            if (Set(ref _status, value))
            {
                Raise(nameof(HasStatus));
            }
        }
    }

    public bool HasStatus => _status.Length > 0;

    public bool IsLoading
    {
        get => _loading;
        private set
        {
            if (Set(ref _loading, value))
            {
                RaiseStates();
            }
        }
    }

    public bool HasRows => Rows.Count > 0;
    public bool ShowEmpty => !_loading && _filtered.Count == 0;
    public bool ShowTable => _filtered.Count > 0;
    public string CountText => _filtered.Count == _all.Count ? $"{_all.Count:N0}" : $"{_filtered.Count:N0} of {_all.Count:N0}";
    public bool HasCount => _all.Count > 0;

    private string _emptyText;
    /// <summary>
    /// For emptyText "No students yet. Add the first one." the title is "No students yet" and the
    /// description "Add the first one."; text without ". " gives no description.
    /// </summary>
    public string EmptyTitle => _all.Count > 0
        ? "Nothing matches"
        : _emptyText.Split(". ", 2)[0].TrimEnd('.');
    public string EmptyDescription => _all.Count > 0
        ? "Try a different word or filter."
        : (_emptyText.Contains(". ") ? _emptyText.Split(". ", 2)[1] : "");
    public bool ShowEmptyAction => _all.Count == 0 && EmptyAction != null;

    private SearchField? _searchField;
    private string _selectedFilter;

    private void RaiseStates()
    {
        Raise(nameof(HasRows));
        Raise(nameof(ShowEmpty));
        Raise(nameof(ShowTable));
        Raise(nameof(CountText));
        Raise(nameof(HasCount));
        Raise(nameof(EmptyTitle));
        Raise(nameof(EmptyDescription));
        Raise(nameof(ShowEmptyAction));
    }

    private async Task LoadAsync()
    {
        IsLoading = true;
        var loaded = new List<Row>();
        // A list path that already has a query string gets "&", so "/x?active=true" becomes
        // "/x?active=true&page=1&pageSize=200".
        var joiner = _listPath.Contains('?') ? "&" : "?";
        for (int page = 1; page <= MaxPages; page++)
        {
            var path = $"{_listPath}{joiner}page={page}&pageSize={FetchSize}";
            // Paths under "/lite/" are sent as given; every other path is scoped to the user's
            // school.
            var result = await Api.GetAsync(_listPath.StartsWith("/lite/", StringComparison.Ordinal) ? path : School(path));
            if (!result.Ok)
            {
                // Pages fetched so far in this call are dropped, and _all keeps the rows of the
                // previous load.
                Error = result.Problems;
                IsLoading = false;
                return;
            }
            // expand can turn one item into several rows, or none; without it each item becomes
            // one row.
            loaded.AddRange(J.Items(result.Data, _itemsProperty).SelectMany(item => _expand?.Invoke(item) ?? [item]).Select(item => new Row(item, _columns)));
            // Paging continues only when hasNextPage is the JSON literal true; a missing or other
            // value stops.
            var more = result.Data.ValueKind == JsonValueKind.Object && result.Data.TryGetProperty("hasNextPage", out var next)
                && next.ValueKind == JsonValueKind.True;
            if (!more)
            {
                break;
            }
        }
        Error = "";
        if (_listPath is "/students" or "/staff")
        {
            Main.Photos.Invalidate();
        }
        // Selected ids are gathered before _all is cleared, then reapplied to the fresh rows with
        // the same id.
        var selectedKeys = _all.Where(r => r.IsSelected).Select(r => r.Id).ToHashSet();
        _all.Clear();
        _all.AddRange(loaded);
        foreach (var row in _all)
        {
            row.IsSelected = selectedKeys.Contains(row.Id);
            row.SelectionChanged = SelectionMoved;
        }

        if (_filterIndex >= 0)
        {
            // Candidate options are the distinct non-empty cells of the filter column, in sorted
            // order.
            var values = _all.Select(r => r.Cells[_filterIndex]).Where(v => v.Length > 0).Distinct().Order().ToList();
            // Walks down from the end to index 1, so removals don't shift unvisited items and the
            // all-label at slot 0 is never removed.
            for (int i = FilterOptions.Count - 1; i >= 1; i--)
            {
                if (!values.Contains(FilterOptions[i]))
                {
                    FilterOptions.RemoveAt(i);
                }
            }
            // Values already listed keep their place; new ones are appended after them.
            foreach (var value in values)
            {
                if (!FilterOptions.Contains(value))
                {
                    FilterOptions.Add(value);
                }
            }
            // Set through the field rather than the setter, since ApplyFilter runs just below
            // anyway.
            if (!FilterOptions.Contains(_selectedFilter))
            {
                _selectedFilter = FilterAllLabel;
                Raise(nameof(SelectedFilter));
            }
        }

        // keepPage keeps a reload on the current page, clamped by ShowPage if the list shrank.
        ApplyFilter(keepPage: true);
        IsLoading = false;
    }

    private void ApplyFilter(bool keepPage = false)
    {
        // Search "ann  lee" splits into ann and lee; a row matches only if each word appears,
        // ignoring case, in some searched cell, and an empty search matches every row.
        var words = _search.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        bool filtered = _filterIndex >= 0 && _selectedFilter != FilterAllLabel;
        _filtered.Clear();
        foreach (var row in _all)
        {
            // The category match compares the whole cell for exact, case-sensitive equality.
            if (filtered && row.Cells[_filterIndex] != _selectedFilter)
            {
                continue;
            }
            var searched = _searchField is { } field ? new[] { row.Cells[field.Index] } : row.Cells;
            if (words.All(w => searched.Any(c => c.Contains(w, StringComparison.CurrentCultureIgnoreCase))))
            {
                _filtered.Add(row);
            }
        }
        if (!keepPage)
        {
            _pageIndex = 0;
        }
        ShowPage();
        // Raised after ShowPage because CanSelectAllMatching depends on the new _filtered.
        SelectionMoved();
    }
}
