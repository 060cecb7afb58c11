/*
 * Holds a grading scale as a list of editable rows, each a grade with a From–To score range and an
 * optional remark. Rows keep their raw text so half-typed input never throws. ScaleField checks
 * every row that is in use, then checks for repeated grades and overlapping ranges, and JsonValue
 * sends the valid rows ordered from the highest From down.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>One grade in a scale. Rows stay as typed so a half-filled row does not crash the form.</summary>
public sealed class ScaleRow : ObservableObject
{
    private string _grade = "";
    private string _from = "";
    private string _to = "";
    private string _remark = "";

    public ScaleRow(string grade = "", string from = "", string to = "", string remark = "")
    {
        _grade = grade;
        _from = from;
        _to = to;
        _remark = remark;
    }

    public string Grade { get => _grade; set => Set(ref _grade, value); }
    public string From { get => _from; set => Set(ref _from, value); }
    public string To { get => _to; set => Set(ref _to, value); }
    public string Remark { get => _remark; set => Set(ref _remark, value); }

    /// <summary>
    /// Uses &amp; rather than &amp;&amp; so both strings are always parsed and both out values are
    /// definitely assigned. Parsing follows the current culture and does not allow thousands
    /// separators, so "1,000" fails where a comma groups digits, while "7,5" parses where the comma
    /// is the decimal sign.
    /// </summary>
    public bool TryRange(out decimal from, out decimal to) =>
        decimal.TryParse(_from, NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out from)
        & decimal.TryParse(_to, NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out to);
}

public sealed class ScaleField : FormField
{
    public ScaleField(string key, string label, IEnumerable<ScaleRow>? rows = null) : base(key, label)
    {
        // The form always starts with at least one row, and RemoveRow keeps it so, so there is
        // always a row to type into.
        Rows = new ObservableCollection<ScaleRow>(rows ?? Array.Empty<ScaleRow>());
        if (Rows.Count == 0) Rows.Add(new ScaleRow());
        AddRow = new RelayCommand(() => Rows.Add(new ScaleRow()));
        RemoveRow = new RelayCommand((object row) =>
        {
            if (row is ScaleRow r && Rows.Count > 1) Rows.Remove(r);
        });
    }

    public ObservableCollection<ScaleRow> Rows { get; }
    public RelayCommand AddRow { get; }
    public RelayCommand RemoveRow { get; }
    /// <summary>
    /// The field counts as empty when no row has a grade, even if scores are typed.
    /// </summary>
    public override bool IsEmpty => Rows.All(r => string.IsNullOrWhiteSpace(r.Grade));

    public override string? Problem
    {
        get
        {
            // A row counts as used when it has a grade or any From or To text; a row with only a
            // remark is ignored.
            var used = Rows.Where(r => !string.IsNullOrWhiteSpace(r.Grade) || r.From.Length > 0 || r.To.Length > 0).ToList();
            var ranges = new List<(string Grade, decimal From, decimal To)>();
            foreach (var r in used)
            {
                if (string.IsNullOrWhiteSpace(r.Grade)) return "Every line needs a grade, such as A or B2.";
                var grade = $"Grade {r.Grade.Trim()}";
                // Limits apply to the trimmed text: 10 characters for a grade and 100 for a
                // remark.
                if (r.Grade.Trim().Length > 10) return $"{grade} is too long. Use at most 10 characters.";
                if (!r.TryRange(out var from, out var to)) return $"{grade} needs a number in both From and To.";
                if (from < 0 || to < from) return $"{grade}: To must not be less than From, and neither can be below 0.";
                if (r.Remark.Trim().Length > 100) return $"{grade}: the remark is too long. Use at most 100 characters.";
                ranges.Add((r.Grade.Trim(), from, to));
            }
            // Grades are compared without case, so "a" and "A" count as the same grade.
            if (ranges.Select(r => r.Grade.ToUpperInvariant()).Distinct().Count() != ranges.Count)
                return "Two lines use the same grade. Each grade can appear once.";
            // The bounds are inclusive: 60–70 and 70–100 overlap at 70, while 60–69 and 70–100
            // pass.
            for (var i = 0; i < ranges.Count; i++)
                for (var j = i + 1; j < ranges.Count; j++)
                    if (ranges[i].From <= ranges[j].To && ranges[j].From <= ranges[i].To)
                        return $"Grades {ranges[i].Grade} and {ranges[j].Grade} share some of the same scores. The ranges must not overlap.";
            return null;
        }
    }

    public override object JsonValue
    {
        get
        {
            var rows = new List<object>();
            var position = 0;
            // Rows without a grade or a parsable range are left out, and the rest are sorted by
            // From descending, so for 70–100 and 50–69 the first gets position 1 and the second
            // position 2.
            foreach (var r in Rows.Where(r => !string.IsNullOrWhiteSpace(r.Grade) && r.TryRange(out _, out _))
                                  .OrderByDescending(r => { r.TryRange(out var f, out _); return f; }))
            {
                r.TryRange(out var from, out var to);
                // A blank remark is sent as null instead of an empty string.
                rows.Add(new { grade = r.Grade.Trim(), from, to, remark = r.Remark.Trim().Length == 0 ? null : r.Remark.Trim(), position = ++position });
            }
            return rows;
        }
    }

    /// <summary>
    /// Null, since the value is only sent through JsonValue.
    /// </summary>
    public override string? FormValue => null;
}
