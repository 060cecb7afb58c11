using System.Globalization;
using System.Text.Json;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>
/// One field of a screen.
/// </summary>
public abstract class FormField : ObservableObject
{
    protected FormField(string key, string label) { Key = key; Label = label; }

    /// <summary>The JSON property name this field is saved under.</summary>
    public string Key { get; }

    public string Label { get; }
    public bool Required { get; init; }

    /// <summary>Takes the full width of the column instead of sharing a line.</summary>
    public bool Wide { get; init; }

    public bool Visible { get => _visible; set => Set(ref _visible, value); }
    private bool _visible = true;

    /// <summary>The words for a screen reader: the label, and what it needs.</summary>
    public string AccessibleLabel => Required ? $"{Label} (required)" : Label;

    /// <summary>Empty in whatever way the field measures empty.</summary>
    public abstract bool IsEmpty { get; }

    /// <summary>What is wrong with the value, or nothing. Checked before saving.</summary>
    public virtual string? Problem => null;

    /// <summary>The value as text, for a form post.</summary>
    public virtual string? FormValue
        => JsonValue is { } v ? v is bool b ? b ? "true" : "false" : v is decimal d ? d.ToString(CultureInfo.InvariantCulture) : v.ToString()! : null;

    /// <summary>The value exactly as Renvovex expects it, or null when it is empty.</summary>
    public abstract object? JsonValue { get; }

    /// <summary>A line of help under the control.</summary>
    public string Hint { get; init; } = "";

    /// <summary>The group the screens split their forms into.</summary>
    public string Section { get; init; } = "Details";
}

/// <summary>A line of text, or a note on several lines.</summary>
public sealed class TextField : FormField
{
    private string _text;
    public TextField(string key, string label, string? initial = null) : base(key, label) => _text = initial ?? "";

    public bool Multiline { get; init; }

    public string Text { get => _text; set => Set(ref _text, value); }

    public override bool IsEmpty => string.IsNullOrWhiteSpace(_text);
    /// <summary>
    /// Whitespace alone counts as empty and is sent as null, not as "".
    /// </summary>
    public override object? JsonValue => string.IsNullOrWhiteSpace(_text) ? null : _text.Trim();
}

/// <summary>A number, read in the current culture or else the invariant one.</summary>
public sealed class NumberField : FormField
{
    private string _text;
    public NumberField(string key, string label, decimal? initial = null) : base(key, label)
        => _text = initial?.ToString("0.##", CultureInfo.CurrentCulture) ?? "";

    public string Text { get => _text; set => Set(ref _text, value); }

    public override bool IsEmpty => string.IsNullOrWhiteSpace(_text);

    /// <summary>
    /// The current culture is tried first, so in a culture that groups with dots "1.234" reads as
    /// 1234, not 1.234.
    /// </summary>
    public bool TryGet(out decimal value)
        => decimal.TryParse(_text.Trim(), NumberStyles.Number, CultureInfo.CurrentCulture, out value)
           || decimal.TryParse(_text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out value);

    /// <summary>
    /// Text that does not parse is sent as null, the same as an empty field.
    /// </summary>
    public override object? JsonValue => TryGet(out var d) ? d : null;
}

/// <summary>A day.</summary>
public sealed class DateField : FormField
{
    private DateTime? _date;
    public DateField(string key, string label, DateTime? initial = null) : base(key, label) => _date = initial;

    public DateTime? MaxDate { get; init; }

    public DateTime? Date { get => _date; set => Set(ref _date, value); }

    public override bool IsEmpty => _date is null;
    /// <summary>
    /// The time of day is dropped. Only the calendar day is sent.
    /// </summary>
    public override object? JsonValue => _date is { } d ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null;
}

/// <summary>A time, chosen on short lists instead of typed into a box.</summary>
public sealed class TimeField : FormField
{
    private string? _hour, _minute, _period;

    public TimeField(string key, string label, TimeOnly? initial = null) : base(key, label)
    {
        Hours = [.. Enumerable.Range(1, 12).Select(h => h.ToString(CultureInfo.InvariantCulture))];
        Minutes = [.. Enumerable.Range(0, 60).Select(m => m.ToString("00", CultureInfo.InvariantCulture))];
        if (initial is { } t)
        {
            // The 24-hour clock maps to 12 hours: 0 shows as 12 AM, 12 as 12 PM and 15 as 3 PM.
            _hour = (t.Hour % 12 == 0 ? 12 : t.Hour % 12).ToString(CultureInfo.InvariantCulture);
            _minute = t.Minute.ToString("00", CultureInfo.InvariantCulture);
            _period = t.Hour >= 12 ? "PM" : "AM";
        }
    }

    public IReadOnlyList<string> Hours { get; }
    public IReadOnlyList<string> Minutes { get; }
    public IReadOnlyList<string> Periods { get; } = ["AM", "PM"];

    public string? Hour { get => _hour; set => Set(ref _hour, value); }
    public string? Minute { get => _minute; set => Set(ref _minute, value); }
    public string? Period { get => _period; set => Set(ref _period, value); }

    /// <summary>
    /// The reverse mapping: 12 AM gives 0 and 12 PM gives 12, because 12 % 12 is 0 before 12 is
    /// added for PM.
    /// </summary>
    public TimeOnly? Time => _hour is null || _minute is null || _period is null ? null
        : new TimeOnly(int.Parse(_hour, CultureInfo.InvariantCulture) % 12 + (_period == "PM" ? 12 : 0),
            int.Parse(_minute, CultureInfo.InvariantCulture));

    public override bool IsEmpty => Time is null;

    /// <summary>
    /// A field left wholly blank raises no problem here. A part-filled time does.
    /// </summary>
    public override string? Problem
        => Time is not null || (_hour is null && _minute is null && _period is null)
            ? null : $"Choose the hour, the minutes and AM or PM for \"{Label}\".";

    public override object? JsonValue => Time is { } t ? t.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : null;
}

/// <summary>Words the screen shows but that are never sent: a rule, a consequence.</summary>
public sealed class InfoField : FormField
{
    public InfoField(string key, string label, string text) : base(key, label) => Text = text;
    public string Text { get; }
    /// <summary>
    /// Never empty, so a Required flag on it can never fail.
    /// </summary>
    public override bool IsEmpty => false;
    public override object? JsonValue => null;
}

/// <summary>A value Renvovex must recognise before it is saved.</summary>
public sealed class LookupField : FormField
{
    private string _text;
    private bool _found, _busy;
    private string _summary = "";
    private string _problem = "";
    private readonly Func<string, Task<(JsonElement? Item, string Summary, string Problem)>> _find;

    public LookupField(string key, string label, Func<string, Task<(JsonElement? Item, string Summary, string Problem)>> find, string? initial = null)
        : base(key, label)
    {
        _find = find;
        _text = initial ?? "";
        FindCommand = new AsyncCommand(FindAsync, () => !_busy && !_found && !string.IsNullOrWhiteSpace(_text));
        ChangeCommand = new RelayCommand(Reset, () => _found);
    }

    public AsyncCommand FindCommand { get; }
    public RelayCommand ChangeCommand { get; }

    /// <summary>The item Renvovex returned, so the save can carry its id along.</summary>
    public JsonElement? Item { get; private set; }

    public string Text
    {
        get => _text;
        // Editing the text clears the last lookup error and lets Find be enabled again.
        set { if (Set(ref _text, value)) { LookupError = ""; CommandRequery.Invalidate(); } }
    }

    public bool Found
    {
        get => _found;
        // Raised only on a real change, so listeners see each switch between found and not found
        // once.
        private set { if (Set(ref _found, value)) { Raise(nameof(CanEdit)); CommandRequery.Invalidate(); FoundChanged?.Invoke(value); } }
    }

    public event Action<bool>? FoundChanged;

    public bool CanEdit => !_found;

    public bool Busy
    {
        get => _busy;
        private set { if (Set(ref _busy, value)) CommandRequery.Invalidate(); }
    }

    public string Summary { get => _summary; private set { if (Set(ref _summary, value)) Raise(nameof(HasSummary)); } }
    public bool HasSummary => _summary.Length > 0;

    public string LookupError { get => _problem; private set { if (Set(ref _problem, value)) Raise(nameof(HasProblem)); } }
    public bool HasProblem => _problem.Length > 0;

    /// <summary>
    /// Text typed but not yet found counts as empty, and Problem asks for Find to be pressed.
    /// </summary>
    public override bool IsEmpty => !_found;
    public override string? Problem => !_found && !string.IsNullOrWhiteSpace(_text) ? $"Press Find to look up \"{Label}\" first." : null;

    public override object? JsonValue => _found ? _text.Trim() : null;

    public async Task FindAsync()
    {
        // Repeats the command's guard for callers that invoke this directly.
        if (string.IsNullOrWhiteSpace(_text)) return;
        Busy = true;
        LookupError = "";
        try
        {
            var (item, summary, problem) = await _find(_text.Trim());
            // When nothing is found, Found stays false and the problem text from the finder is
            // shown.
            if (item is null) { Item = null; Summary = ""; LookupError = problem; return; }
            Item = item;
            Summary = summary;
            Found = true;
        }
        finally { Busy = false; }
    }

    /// <summary>Back to typing, for when the wrong thing was looked up.</summary>
    private void Reset() { Item = null; Summary = ""; LookupError = ""; Found = false; }
}

/// <summary>One out of a short list.</summary>
public sealed class ChoiceField : FormField
{
    private Option? _selected;
    public ChoiceField(string key, string label, IReadOnlyList<Option> options, string? selectedId = null) : base(key, label)
    {
        Options = options;
        // An unknown or null id leaves nothing selected.
        _selected = options.FirstOrDefault(o => o.Id == selectedId);
    }

    public IReadOnlyList<Option> Options { get; }
    public Option? Selected { get => _selected; set => Set(ref _selected, value); }

    public override bool IsEmpty => _selected is null;
    public override object? JsonValue => _selected?.Id;
}

/// <summary>Yes or no.</summary>
public sealed class CheckField : FormField
{
    private bool _checked;
    public CheckField(string key, string label, bool initial = false) : base(key, label) => _checked = initial;

    public bool Checked { get => _checked; set => Set(ref _checked, value); }

    public override bool IsEmpty => false;
    /// <summary>
    /// A bool is always sent, so an unticked box posts false rather than being left out.
    /// </summary>
    public override object? JsonValue => _checked;
}

/// <summary>
/// One tickable item.
/// </summary>
public sealed class TickItem : ObservableObject
{
    private bool _checked;
    public TickItem(Option option, bool isChecked) { Option = option; _checked = isChecked; }

    public Option Option { get; }
    public string Name => Option.Name;

    public bool Checked { get => _checked; set => Set(ref _checked, value); }

    public override string ToString() => Name;
}

/// <summary>
/// Values ticked off a list.
/// </summary>
public sealed class MultiField : FormField
{
    public MultiField(string key, string label, IEnumerable<Option> options, IEnumerable<string>? ticked = null) : base(key, label)
    {
        // Ids that match no option are ignored.
        var set = ticked is not null ? [.. ticked] : new HashSet<string>();
        Items = new(options.Select(o => new TickItem(o, set.Contains(o.Id))));
        foreach (var item in Items)
            item.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(TickItem.Checked)) { Raise(nameof(SelectedCount)); Raise(nameof(SelectedText)); } };
    }

    public int SelectedCount => Items.Count(i => i.Checked);
    public string SelectedText => $"{SelectedCount} selected";

    public System.Collections.ObjectModel.ObservableCollection<TickItem> Items { get; }
    public bool HasItems => Items.Count > 0;

    public override bool IsEmpty => !Items.Any(i => i.Checked);

    /// <summary>Sent as strings instead of ids.</summary>
    public bool TextIds { get; init; }

    public List<string> TickedIds => [.. Items.Where(i => i.Checked).Select(i => i.Option.Id)];

    public void SetTicked(IEnumerable<string> ids)
    {
        // Matching is ordinal, so ids differ by case.
        var set = ids.ToHashSet(StringComparer.Ordinal);
        foreach (var item in Items) item.Checked = set.Contains(item.Option.Id);
    }

    /// <summary>
    /// Unless TextIds is set, every ticked id must be a Guid, or Guid.Parse throws. An empty
    /// selection gives an empty list, not null.
    /// </summary>
    public override object JsonValue => TextIds
        ? TickedIds
        : Items.Where(i => i.Checked).Select(i => Guid.Parse(i.Option.Id)).ToList();

    /// <summary>Posted as JSON, not as a form string.</summary>
    public override string? FormValue => null;
}
