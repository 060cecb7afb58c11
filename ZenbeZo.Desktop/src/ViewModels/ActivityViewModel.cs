/*
 * Shows the audit log a page at a time and asks the server whether the log still verifies. The
 * constructor starts loading the first page without awaiting it. Each later page is requested with
 * skip set to the number of rows already held, so Lines is both the display and the paging cursor.
 * Verify does not touch paging; it only sets CheckResult and Error.
 */
using System.Collections.ObjectModel;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

public sealed record AuditRow(long Sequence, string When, string Who, string What, string Detail);

/// <summary>
/// The tamper-evident log, read only. The check button shows whether it still verifies.
/// </summary>
public sealed class ActivityViewModel : ScreenViewModel
{
    /// <summary>
    /// A page shorter than this marks the end of the log. A log of exactly 100 lines therefore
    /// needs one more request, which comes back empty, before _more turns false.
    /// </summary>
    private const int PageSize = 100;

    private readonly MainViewModel _main;
    /// <summary>
    /// Stays false until a full page arrives, so the LoadMore condition is false before the first
    /// load returns.
    /// </summary>
    private bool _more;
    private string _checkResult = "";

    public ObservableCollection<AuditRow> Lines { get; } = new();

    public ActivityViewModel(MainViewModel main)
    {
        _main = main;
        LoadMore = new AsyncCommand(LoadPageAsync, () => _more);
        Verify = new AsyncCommand(VerifyAsync);
        _ = LoadPageAsync();
    }

    public string CheckResult { get => _checkResult; private set { if (Set(ref _checkResult, value)) Raise(nameof(HasCheckResult)); } }
    public bool HasCheckResult => _checkResult.Length > 0;

    public AsyncCommand LoadMore { get; }
    public AsyncCommand Verify { get; }

    private async Task LoadPageAsync()
    {
        var result = await _main.Api.GetAsync($"/lite/audit?skip={Lines.Count}&take={PageSize}");
        if (!result.Ok) { Error = result.Problems; return; }
        Error = "";

        var page = result.As<List<AuditLine>>() ?? [];
        foreach (var line in page)
            Lines.Add(new AuditRow(line.Sequence, line.At.ToLocalTime().ToString("g"), line.ActorName, Friendly(line.Action), line.Detail ?? ""));

        _more = page.Count == PageSize;
    }

    private async Task VerifyAsync()
    {
        CheckResult = "Checking...";
        var result = await _main.Api.GetAsync("/lite/audit/verify");
        // Clearing CheckResult removes the "Checking..." text and makes HasCheckResult false, so
        // only Error shows the failure.
        if (!result.Ok) { CheckResult = ""; Error = result.Problems; return; }

        var check = result.As<AuditCheck>()!;

        CheckResult = check.Intact
            ? $"The activity log is intact. All {check.Entries:N0} lines check out."
            : $"The activity log has been changed outside the app. It breaks at line {check.BrokenAtSequence}. {check.Reason}";
    }

    /// <summary>"staff.created" reads better as "Staff created".</summary>
    private static string Friendly(string action)
    {
        var spaced = action.Replace('.', ' ').Replace('-', ' ');
        // Example: "staff.created" becomes "staff created" and then "Staff created". An empty
        // action is returned as it is, because spaced[0] would throw on it.
        return spaced is "" ? action : char.ToUpperInvariant(spaced[0]) + spaced[1..];
    }
}
