/*
 * Fetches a spreadsheet template for the module's records, lets the user pick a filled-in workbook
 * and posts it to the module's bulk-import endpoint, listing any file or row problems the server
 * reports. Download saves and opens the template, Choose stores the picked path in _file and
 * clears earlier results, and Upload sends that file. Every endpoint path is built from _path and
 * passed through the module's School first. After a clean upload the view model reloads the module
 * and navigates back to it.
 */
using System.Collections.ObjectModel;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

public sealed class BulkImportViewModel : ScreenViewModel
{
    private readonly ModuleViewModel _module;
    private readonly string _path;
    private string? _file;
    private string _notice = "";

    public ObservableCollection<ImportProblem> Problems { get; } = new();

    public BulkImportViewModel(ModuleViewModel module, string path, string noun, string nounPlural)
    {
        _module = module;
        _path = path;
        Noun = noun;
        NounPlural = nounPlural;
        Title = $"Add many {nounPlural}";

        Download = new AsyncCommand(DownloadAsync, null);
        Choose = new RelayCommand(ChooseFile, null);
        // Upload's can-execute reads _file, so it is enabled only once a sheet has been chosen; a
        // successful import clears _file again.
        Upload = new AsyncCommand(UploadAsync, () => _file != null);
        Back = new RelayCommand(() => module.Main.Navigate(module), null);
    }

    public string Noun { get; }
    public string NounPlural { get; }
    public string Title { get; }
    public string FileName => _file == null ? "No file chosen yet." : Path.GetFileName(_file);

    public string Notice
    {
        get => _notice;
        private set
        {
            if (Set(ref _notice, value))
            {
                Raise(nameof(HasNotice));
                // Only a real change reaches this block: a non-empty notice also raises a success
                // notification, while clearing it with "" only updates HasNotice.
                if (value.Length > 0) NotificationCenter.Instance.Success(value);
            }
        }
    }

    public bool HasNotice => _notice.Length > 0;
    public bool HasProblems => Problems.Count > 0;

    public AsyncCommand Download { get; }
    public RelayCommand Choose { get; }
    public AsyncCommand Upload { get; }
    public RelayCommand Back { get; }

    private string School(string path) => _module.School(path);

    private async Task DownloadAsync()
    {
        Busy = true;
        // Busy is reset in finally so a failed request never leaves the screen stuck busy.
        try { await DownloadCoreAsync(); }
        finally { Busy = false; }
    }

    private async Task DownloadCoreAsync()
    {
        // Messages from an earlier action are cleared before the request so stale text is never
        // shown beside new results.
        Error = "";
        Notice = "";
        ApiResult template = await _module.Api.GetAsync(School(_path + "/bulk-import/template"));
        if (!template.Ok) { Error = template.Problems; return; }
        (string? saved, string open) = await FileSaver.SaveAndOpenAsync(_module.Api,
            J.Str(template.Data, "downloadUrl"),
            NounPlural + " template.xlsx", "Excel workbook (*.xlsx)|*.xlsx");
        // A null saved path means nothing was written; the accompanying text is shown as an error
        // only when it is non-empty, otherwise the method returns silently.
        if (saved == null) { if (open.Length > 0) Error = open; return; }
        Notice = $"The template was saved to {saved}. Fill it in, then choose it below.";
    }

    private void ChooseFile()
    {
        string? chosen = FileSaver.Pick("Excel workbook (*.xlsx)|*.xlsx", "Choose your filled-in sheet");
        // Cancelling the picker keeps the previous file and its results untouched.
        if (chosen == null) return;
        _file = chosen;
        Raise(nameof(FileName));
        // Problems belong to the previous sheet, so they are cleared as soon as another file is
        // picked.
        Problems.Clear();
        Raise(nameof(HasProblems));
        Notice = "";
        Error = "";
    }

    private async Task UploadAsync()
    {
        Busy = true;
        try { await UploadCoreAsync(); }
        finally { Busy = false; }
    }

    private async Task UploadCoreAsync()
    {
        if (_file == null) return;
        Error = "";
        Notice = "";
        Problems.Clear();
        ApiResult result = await _module.Api.PostFormAsync(School(_path + "/bulk-import"), new Dictionary<string, string>(),
            [new FilePart("file", _file)]);
        // Problems was cleared above, so HasProblems is raised even on this early exit.
        if (!result.Ok) { Error = result.Problems; Raise(nameof(HasProblems)); return; }

        System.Text.Json.JsonElement data = result.Data;
        int failures = J.Int(data, "failureCount");
        // File-level errors are labelled "File" with an empty identifier; a missing or non-array
        // property is simply skipped.
        if (data.TryGetProperty("fileErrors", out var fileErrors) && fileErrors.ValueKind == System.Text.Json.JsonValueKind.Array)
            foreach (System.Text.Json.JsonElement e in fileErrors.EnumerateArray())
                Problems.Add(new ImportProblem("File", "", e.GetString() ?? ""));

        if (data.TryGetProperty("rowErrors", out var rows) && rows.ValueKind == System.Text.Json.JsonValueKind.Array)
            foreach (System.Text.Json.JsonElement row in rows.EnumerateArray())
            {
                // A row's messages are joined with spaces, e.g. ["Name missing","Bad date"]
                // becomes "Name missing Bad date"; no errors array gives empty text.
                string text = row.TryGetProperty("errors", out var errors) && errors.ValueKind == System.Text.Json.JsonValueKind.Array
                    ? string.Join(" ", errors.EnumerateArray().Select(x => x.GetString() ?? "")) : "";
                Problems.Add(new ImportProblem($"Row {J.Int(row, "rowNumber")}", J.Str(row, "identifier"), text));
            }

        Raise(nameof(HasProblems));

        // The count shown is the larger of failureCount and the listed problems: failureCount 0
        // with one file error gives "1 row needs fixing", and failureCount 3 with two listed
        // problems gives "3 rows need fixing".
        if (failures > 0 || Problems.Count > 0)
        {
            Error = $"Nothing was added. {Math.Max(failures, Problems.Count):N0} " +
                    $"{(Math.Max(failures, Problems.Count) == 1 ? "row needs" : "rows need")} fixing. Correct the sheet and choose it again.";
            return;
        }

        int added = J.Int(data, "successCount");
        // Exactly one added uses the singular noun, e.g. "1 pupil added." versus "12 pupils
        // added."
        Notice = $"{added:N0} {(added == 1 ? Noun : NounPlural)} added.";
        // Forgetting the file disables Upload so the same sheet cannot be sent twice.
        _file = null;
        Raise(nameof(FileName));
        // Reload runs before navigating so the module screen already lists the new records.
        await _module.ReloadAsync();
        _module.Main.Navigate(_module);
    }
}
