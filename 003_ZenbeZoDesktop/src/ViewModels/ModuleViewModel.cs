using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using ZenbeZo.Desktop.Infrastructure;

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
    private bool _photoAsked;

    // The person's name and second line; empty on a row that belongs to no one.
    public string PersonName { get; } = "";
    public string PersonSub { get; } = "";

    public Row(JsonElement json, IReadOnlyList<Col> columns)
    {
        Json = json;
        Cells = columns.Select(c => c.Get(json)).ToArray();
        // Only the first person column counts; any later one is ignored.
        _person = columns.FirstOrDefault(c => c.Person != PersonKind.None);
        if (_person is not null)
        {
            PersonName = _person.Get(json);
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
        // Set before the await so that a second call made while loading returns at once instead of
        // fetching again.
        _photoAsked = true;
        var url = J.Str(Json, "imageUrl");
        // A non-empty imageUrl wins over the id lookup even when IdProperty is set.
        Photo = url.Length > 0
            ? await photos.FromUrlAsync(url)
            : await photos.ForAsync(_person.Person, J.Id(Json, _person.IdProperty));
    }

    public bool IsSelected
    {
        get => _selected;
        // The event fires only on a real change, since Set returns false when the value is the
        // same.
        set { if (Set(ref _selected, value)) SelectionChanged?.Invoke(); }
    }

    internal Action? SelectionChanged { get; set; }

    public JsonElement Json { get; }
    public string[] Cells { get; }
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
    private bool _running;

    public RowCommand(Func<Row, Task> run, Func<Row, bool>? filter) { _run = run; _filter = filter; }

    public event EventHandler? CanExecuteChanged
    {
        add => CommandRequery.Suggested += value;
        remove => CommandRequery.Suggested -= value;
    }

    /// <summary>
    /// While one run is in progress, every row is refused, not only the row that is running.
    /// </summary>
    public bool CanExecute(object? parameter) =>
        !_running && parameter is Row row && (_filter?.Invoke(row) ?? true);

    /// <summary>
    /// async void, so an exception from the run is not returned to the caller; the flag is still
    /// reset.
    /// </summary>
    public async void Execute(object? parameter)
    {
        if (!CanExecute(parameter)) return;
        _running = true;
        try { await _run((Row)parameter!); }
        finally { _running = false; }
    }
}
