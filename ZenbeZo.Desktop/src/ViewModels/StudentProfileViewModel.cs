/*
 * Builds the view model behind one student's profile screen, which is split into tabs. The profile
 * tab is filled from the profile endpoint as soon as the object is built, the academics and fees
 * tabs load the first time they are opened, and the certificates tab only reports a count.
 * TabbedScreen keeps the selected index; changing it refreshes every TabChoice, raises the
 * subclass's visibility flags and starts OpenTabAsync without awaiting it. Each TermFilter holds a
 * year and term choice whose Changed event reloads its table and also shapes the PDF download
 * queries. MiniTable turns JSON items into rows for a fixed column set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using System.Windows.Media;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;
public sealed record InfoLine(string Label, string Value) { public override string ToString() => Label + ": " + Value; }
/// <summary>
/// The lines are copied into a new list before being wrapped read-only, so a lazy sequence is
/// enumerated once here and later changes to the caller's collection do not reach the card.
/// </summary>
public sealed class InfoCard { public InfoCard(string title, IEnumerable<InfoLine> lines) { Title = title; List<InfoLine> c = new(); c.AddRange(lines); Lines = c.AsReadOnly(); } public string Title { get; } public IReadOnlyList<InfoLine> Lines { get; } public override string ToString() => Title; }
/// <summary>
/// HasRows and IsEmpty are computed from Rows.Count and have no setters, so Fill raises them itself
/// after replacing every row; an empty input leaves IsEmpty true.
/// </summary>
public sealed class MiniTable : ObservableObject { public ObservableCollection<Row> Rows { get; } = new(); public MiniTable(IReadOnlyList<Col> columns, string emptyText) { Columns = columns; EmptyText = emptyText; } public IReadOnlyList<Col> Columns { get; } public string EmptyText { get; } public bool HasRows => Rows.Count > 0; public bool IsEmpty => Rows.Count == 0; public void Fill(IEnumerable<JsonElement> items) { Rows.Clear(); foreach (JsonElement e in items) Rows.Add(new Row(e, Columns)); Raise(nameof(HasRows)); Raise(nameof(IsEmpty)); } }
/// <summary>
/// IsSelected is read from the owner's Tab, so setting it true moves the owner to this tab and
/// setting it false does nothing; the owner calls Refresh on every choice after Tab changes so each
/// raises its own IsSelected.
/// </summary>
public sealed class TabChoice : ObservableObject { TabbedScreen? _owner; public TabChoice(TabbedScreen owner, string title, int index) { _owner = owner; Title = title; Index = index; } public string Title { get; } public int Index { get; } public bool IsSelected { get => _owner!.Tab == Index; set { if (value) _owner!.Tab = Index; } } internal void Refresh() => Raise(nameof(IsSelected)); }

public abstract class TabbedScreen : ScreenViewModel
{
    /// <summary>
    /// Tabs are kept in the order they were added, and each TabChoice's Index equals its position
    /// here.
    /// </summary>
    List<TabChoice> _tabs = new();
    public IReadOnlyList<TabChoice> Tabs => _tabs;
    int _tab;
    public int Tab
    {
        get => _tab;
        set
        {
            // Assigning the index that is already selected returns here, so it neither re-raises
            // the flags nor calls OpenTabAsync again.
            if (!Set(ref _tab, value, nameof(Tab))) return;
            foreach (TabChoice t in _tabs) t.Refresh();
            foreach (string f in TabFlags) Raise(f);
            // The loading task is discarded, so the setter returns before the tab's data arrives.
            _ = OpenTabAsync(value);
        }
    }
    /// <summary>
    /// Names of subclass properties that depend on Tab; each is raised whenever Tab changes.
    /// </summary>
    protected virtual string[] TabFlags => Array.Empty<string>();
    protected virtual Task OpenTabAsync(int index) => Task.CompletedTask;
    /// <summary>
    /// The index is the count before adding, so tabs are numbered 0, 1, 2 in call order; skipping a
    /// tab shifts every later index, which is why callers compare against TabChoice.Index.
    /// </summary>
    protected TabChoice AddTab(string title) { TabChoice t = new TabChoice(this, title, _tabs.Count); _tabs.Add(t); return t; }
}
public sealed class TermFilter : ObservableObject
{
    /// <summary>
    /// An empty Id means no filter; HasTerm and Query both test Id.Length, so these options add
    /// nothing to a request.
    /// </summary>
    static readonly Option AnyYear = new("", "All years"), AnyTerm = new("", "All terms");
    /// <summary>
    /// _loaded makes LoadAsync fetch the years once; _termsLoad counts year changes so that only
    /// the newest terms request is applied.
    /// </summary>
    readonly ModuleViewModel _module; bool _loaded; int _termsLoad;
    public ObservableCollection<Option> Years { get; } = new() { AnyYear };
    public ObservableCollection<Option> Terms { get; } = new() { AnyTerm };
    public TermFilter(ModuleViewModel module) => _module = module;
    Option _year = AnyYear, _term = AnyTerm;
    public event Action? Changed;
    /// <summary>
    /// Null is ignored, so Year is never null. A year change does not raise Changed here;
    /// YearChangedAsync raises it after the term list is rebuilt.
    /// </summary>
    public Option Year { get => _year; set { if (value is not null && Set(ref _year, value, nameof(Year))) _ = YearChangedAsync(); } }
    /// <summary>
    /// A term change raises Changed at once, which reloads the owning table.
    /// </summary>
    public Option Term { get => _term; set { if (value is not null && Set(ref _term, value, nameof(Term))) { Raise(nameof(HasTerm)); Changed?.Invoke(); } } }
    public bool HasTerm => _term.Id.Length > 0;
    /// <summary>
    /// For example, year id y1 and term id t3 give "&amp;academicYearId=y1&amp;termId=t3", and both
    /// "All" options give an empty string; the leading '&amp;' lets callers append it after
    /// existing parameters.
    /// </summary>
    public string Query => (_year.Id.Length > 0 ? "&academicYearId=" + _year.Id : "") + (_term.Id.Length > 0 ? "&termId=" + _term.Id : "");
    /// <summary>
    /// The flag is set before the await, so a second call made while the first is still loading
    /// returns at once and cannot add the years twice.
    /// </summary>
    public async Task LoadAsync() { if (_loaded) return; _loaded = true; foreach (Option o in await _module.OptionsAsync("/academic-years/select", "name", "id")) Years.Add(o); }
    async Task YearChangedAsync()
    {
        // If year A starts load 1 and year B starts load 2 before load 1 returns, load 1 finds
        // _termsLoad at 2 and stops without touching Terms.
        var load = ++_termsLoad;
        // The old year's terms are removed before the request, so they are not offered while the
        // new ones load.
        Terms.Clear(); Terms.Add(AnyTerm);
        List<Option> terms = _year.Id.Length > 0 ? await _module.OptionsAsync("/terms/select?academicYearId=" + _year.Id, "name", "id") : [];
        // A later year change started its own load; this one's terms are no longer wanted.
        if (load != _termsLoad) return;
        foreach (Option o in terms) Terms.Add(o);
        // The field is set directly and Changed is always invoked once, even when the term was
        // already "All terms", so every year change reloads the table.
        _term = AnyTerm; Raise(nameof(Term)); Raise(nameof(HasTerm)); Changed?.Invoke();
    }
}
public sealed class StudentProfileViewModel : TabbedScreen
{
    /// <summary>
    /// _detail holds the profile JSON that F reads; the two flags record whether each lazy tab has
    /// had its first load.
    /// </summary>
    readonly ModuleViewModel _list; readonly Guid _id; JsonElement _detail; string _name; bool _marksLoaded, _feesLoaded;
    public ObservableCollection<InfoCard> Cards { get; } = new();
    public StudentProfileViewModel(ModuleViewModel list, Guid id, string name)
    {
        _list = list; _id = id; _name = name;
        // Marks and fees are only there for roles that are allowed to see them.
        MeInfo me = list.Main.Me; CanManage = me.Can("students.manage"); CanSeeMarks = me.Can("assessments.view"); CanSeeFees = me.Can("fees.view");
        // Profile is always added first, so it has index 0, which ShowProfile relies on; without
        // both permissions Certificates gets index 1.
        AddTab("Profile");
        if (CanSeeMarks) MarksTab = AddTab("Academics");
        if (CanSeeFees) FeesTab = AddTab("Fees");
        CertificatesTab = AddTab("Certificates");
        // Both filters exist even when their tab was not added, so the commands and bindings that
        // use them never see null.
        MarksFilter = new TermFilter(list);
        MarksFilter.Changed += () => _ = LoadMarksAsync();
        FeesFilter = new TermFilter(list);
        FeesFilter.Changed += () => _ = LoadFeesAsync();
        // Report cards and statements are per term, so the save buttons use the same pickers.
        DownloadReportCard = new AsyncCommand(() => SaveAsync($"/students/{_id}/report-card?termId={MarksFilter.Term.Id}", _name + " report card.pdf"), () => MarksFilter.HasTerm);
        // The leading '&' is trimmed so the first parameter follows '?' directly; with no year or
        // term the path ends in '?'.
        DownloadStatement = new AsyncCommand(() => SaveAsync($"/students/{_id}/bills?{FeesFilter.Query.TrimStart('&')}", _name + " billing.pdf"));
        // _certificates is zero until LoadAsync reads it and then requeries the commands.
        DownloadCertificatesCommand = new AsyncCommand(() => DownloadCertificates(_list, _id, _name), () => _certificates > 0);
        // Changed fires on every year or term change, so requerying here keeps the report card
        // command in step with HasTerm.
        MarksFilter.Changed += InvalidateCommands;
        Marks = new MiniTable(new[]{new Col("Subject", e=>J.Str(e,"subjectName"),2), new Col("Year", e=>J.Str(e,"academicYearName")), new Col("Term", e=>J.Str(e,"termName")),
            new Col("Class score", e=>J.Str(e,"classScore")), new Col("Exam score", e=>J.Str(e,"examScore")), new Col("Total", e=>J.Str(e,"totalScore")),
            new Col("Grade", e=>J.Str(e,"grade")), new Col("Remark", e=>J.Str(e,"gradeRemark"),2), new Col("Status", e=>J.Str(e,"status"))}, "No marks recorded yet for this student.");
        Bills = new MiniTable(new[]{new Col("Bill no.", e=>J.Str(e,"billNumber")), new Col("Fee", e=>J.Str(e,"feeCategoryName"),2), new Col("Year", e=>J.Str(e,"academicYearName")),
            new Col("Term", e=>J.Str(e,"termName")), new Col("Billed", e=>J.Money(e,"originalAmount")), new Col("Paid", e=>J.Money(e,"amountPaid")), new Col("Due", e=>J.Money(e,"amountDue")), new Col("Status", e=>J.Str(e,"status"))},
            "No bills for this student yet.");
        // These keys match the rows built from nested payments in LoadFeesAsync.
        Payments = new MiniTable(new[]{new Col("Date", e=>J.Date(e,"paymentDate")), new Col("Bill no.", e=>J.Str(e,"billNumber")), new Col("Fee", e=>J.Str(e,"feeCategoryName"),2),
            new Col("Amount", e=>J.Money(e,"amountPaid")), new Col("Method", e=>J.Str(e,"method")), new Col("Reference", e=>J.Str(e,"referenceNo"))}, "No payments recorded yet.");
        Back = new RelayCommand(() => list.Main.Navigate(list));
        Edit = new AsyncCommand(EditAsync, () => CanEdit);
        DownloadProfile = new AsyncCommand(() => SaveAsync($"/students/{_id}/data", _name + " profile.pdf"));
        // Loading is started without awaiting, so the screen appears with IsLoading true; request
        // failures end up in Error.
        LoadAsync();
    }
    public bool CanManage { get; }
    public bool CanSeeMarks { get; }
    public bool CanSeeFees { get; }
    public TabChoice? MarksTab { get; }
    public TabChoice? FeesTab { get; }
    public TabChoice CertificatesTab { get; }
    public TermFilter MarksFilter { get; }
    public TermFilter FeesFilter { get; }
    public MiniTable Marks { get; }
    public MiniTable Bills { get; }
    public MiniTable Payments { get; }
    public RelayCommand Back { get; }
    public AsyncCommand Edit { get; }
    public AsyncCommand DownloadProfile { get; }
    public AsyncCommand DownloadReportCard { get; }
    public AsyncCommand DownloadStatement { get; }
    public AsyncCommand DownloadCertificatesCommand { get; }

    string _subtitle = "", _status = ""; bool _loading = true; ImageSource? _photo;
    /// <summary>
    /// Initials is derived from the name, so it is raised along with it.
    /// </summary>
    public string Name { get => _name; private set { if (Set(ref _name, value, nameof(Name))) Raise(nameof(Initials)); } }
    public string Subtitle { get => _subtitle; private set => Set(ref _subtitle, value, nameof(Subtitle)); }
    public string Status { get => _status; private set => Set(ref _status, value, nameof(Status)); }
    public ImageSource? Photo { get => _photo; private set => Set(ref _photo, value, nameof(Photo)); }
    /// <summary>
    /// ShowProfile also depends on loading, so it is raised here.
    /// </summary>
    public bool IsLoading { get => _loading; private set { if (Set(ref _loading, value, nameof(IsLoading))) Raise(nameof(ShowProfile)); } }
    /// <summary>
    /// Nothing in this class raises CanEdit when Status changes; LoadAsync raises it explicitly.
    /// </summary>
    public bool CanEdit => CanManage && _status != "Graduated" && !_loading;
    string _billed = "", _paid = "", _due = ""; bool _dueIsPositive;
    /// <summary>
    /// _billed stays empty until the billing summary succeeds, so HasBilling is false without fee
    /// permission or after a failed summary request.
    /// </summary>
    public bool HasBilling => _billed.Length > 0;
    public string Billed => _billed; public string Paid => _paid; public string Due => _due;
    public bool DueIsPositive => _dueIsPositive;

    // The number of approved certificates issued to this student. It is read-only here; certificates are made in the online system.
    int _certificates;
    /// <summary>
    /// N0 adds group separators for the current culture, for example 1200 becomes "1,200 approved
    /// certificates" where a comma is the separator.
    /// </summary>
    public string CertificatesText => _certificates == 0
        ? "No approved certificates for this student. Certificates are made in the online system and are not part of ZenbeZo yet."
        : $"{_certificates:N0} approved {(_certificates == 1 ? "certificate" : "certificates")} issued to this student.";
    public bool HasCertificates => _certificates > 0;

    /// <summary>
    /// Takes the first letters of the first and last words, so "abc def ghi" gives "AG", a single
    /// word "abc" gives "A", and a blank name gives "".
    /// </summary>
    public string Initials { get { string[] p = _name.Split(' ', StringSplitOptions.RemoveEmptyEntries); return p.Length == 0 ? "" : p.Length == 1 ? p[0][..1].ToUpperInvariant() : $"{p[0][0]}{p[^1][0]}".ToUpperInvariant(); } }

    /// <summary>
    /// Profile is always tab 0; it stays hidden until loading ends.
    /// </summary>
    public bool ShowProfile => Tab == 0 && !_loading;
    /// <summary>
    /// MarksTab is null when the tab was not added, and then this stays false.
    /// </summary>
    public bool ShowMarks => MarksTab != null && Tab == MarksTab.Index;
    public bool ShowFees => FeesTab != null && Tab == FeesTab.Index;
    public bool ShowCertificates => Tab == CertificatesTab.Index;
    protected override string[] TabFlags => new[] { nameof(ShowProfile), nameof(ShowMarks), nameof(ShowFees), nameof(ShowCertificates) };

    string Path(string path) => _list.School(path);

    async Task LoadAsync()
    {
        IsLoading = true;
        ApiResult r = await _list.Api.GetAsync(Path($"/students/{_id}/profile"));
        // On failure the cards remain empty and only the loading state is cleared.
        if (!r.Ok) { Error = r.Problems; IsLoading = false; return; }
        // Trim removes the space left when the first or last name is missing.
        _detail = r.Data; Name = (F("firstName") + " " + F("lastName")).Trim(); Status = F("status");
        Photo = await PhotoLoader.LoadAsync(_list.Api, F("imageUrl"));
        _certificates = J.Int(_detail, "approvedCertCount");
        // One line under the name.
        string cls = await ClassNameAsync(F("currentClassId"));
        // Empty parts are dropped so separators never double up, for example "A12", no class,
        // "Male" and "Active" give "A12  ·  Male  ·  Active".
        Subtitle = string.Join("  ·  ", new[] { F("admissionNumber"), cls, F("gender"), Status }.Where(x => x.Length > 0));
        Cards.Clear();
        Cards.Add(new InfoCard("Student", new InfoLine[]
        {   new("Full name", $"{F("firstName")} {F("otherNames")} {F("lastName")}".Replace("  ", " ").Trim()), new("Date of birth", J.Date(_detail, "dateOfBirth")),
            new("Gender", OrDash("gender")), new("Class", cls.Length > 0 ? cls : "Not given"), new("Admission number", OrDash("admissionNumber")),
            new("Religion", OrDash("religion")), new("Blood group", OrDash("bloodGroup")), new("Previous school", OrDash("previousSchool"))}));
        Cards.Add(new InfoCard("Parents and guardians", new InfoLine[]
        {   new("Mother", OrDash("motherName")), new("Mother's phone", OrDash("motherNumber")), new("Father", OrDash("fatherName")), new("Father's phone", OrDash("fatherNumber")),
            new("Guardian WhatsApp", OrDash("whatsAppNumber"))}));
        Cards.Add(new InfoCard("Emergency contact", new InfoLine[]{ new("Name", OrDash("emergencyName")), new("Phone", OrDash("emergencyNumber")), new("Relationship", OrDash("emergencyRelationship")), new("Address", OrDash("emergencyAddress"))}));
        Cards.Add(new InfoCard("Home", new InfoLine[]{ new("Address", OrDash("address")), new("Notes", OrDash("notes"))}));
        Raise(nameof(CertificatesText)); Raise(nameof(HasCertificates));
        // Requerying after loading lets Edit and the certificates command re-evaluate against the
        // loaded status and count.
        Raise(nameof(CanEdit)); IsLoading = false; InvalidateCommands();
        // The summary is fetched only with fee permission and after the profile is already shown.
        if (CanSeeFees) await LoadBillingSummaryAsync();
    }
    /// <summary>
    /// Fetches the whole class list and matches by id; an empty or unknown id yields "".
    /// </summary>
    async Task<string> ClassNameAsync(string classId) { if (classId.Length == 0) return ""; Option? c = (await _list.OptionsAsync("/classes/select", "className", "id")).FirstOrDefault(c => c.Id == classId); return c?.Name ?? ""; }
    async Task LoadBillingSummaryAsync()
    {
        ApiResult r = await _list.Api.GetAsync(Path($"/students/{_id}/billing/summary")); if (!r.Ok) return;
        // Amounts are shown with two decimals. DueIsPositive compares the raw decimal, so a zero
        // or negative balance gives false.
        _billed = J.Dec(r.Data, "totalOriginalAmount").ToString("N2"); _paid = J.Dec(r.Data, "totalAmountPaid").ToString("N2");
        _due = J.Dec(r.Data, "totalAmountDue").ToString("N2"); _dueIsPositive = J.Dec(r.Data, "totalAmountDue") > 0;
        foreach (string n in new[] { nameof(HasBilling), nameof(Billed), nameof(Paid), nameof(Due), nameof(DueIsPositive) }) Raise(n);
    }

    protected override async Task OpenTabAsync(int index)
    {
        // Each flag is set before the awaits so a quick second selection of the tab does not start
        // another first load; later reloads come from the filter's Changed event.
        if (MarksTab != null && index == MarksTab.Index && !_marksLoaded) { _marksLoaded = true; await MarksFilter.LoadAsync(); await LoadMarksAsync(); }
        else if (FeesTab != null && index == FeesTab.Index && !_feesLoaded) { _feesLoaded = true; await FeesFilter.LoadAsync(); await LoadFeesAsync(); }
    }
    async Task LoadMarksAsync()
    {
        // Requests the first page of up to 500 items with the filter's query appended; success
        // clears any earlier error.
        ApiResult r = await _list.Api.GetAsync(Path($"/students/{_id}/assessments?page=1&pageSize=500{MarksFilter.Query}")); if (!r.Ok) { Error = r.Problems; return; }
        Error = ""; Marks.Fill(J.Items(r.Data, "items"));
    }
    async Task LoadFeesAsync()
    {
        ApiResult r = await _list.Api.GetAsync(Path($"/students/{_id}/billing?page=1&pageSize=500{FeesFilter.Query}")); if (!r.Ok) { Error = r.Problems; return; }
        // The bills are materialized because they are enumerated twice, once for Bills and once
        // for their payments.
        Error = ""; List<JsonElement> bills = J.Items(r.Data, "items").ToList(); Bills.Fill(bills);
        List<JsonElement> payments = new();
        // Each payment nested in a bill becomes its own row carrying that bill's number and fee
        // name; a bill without a payments array adds nothing.
        foreach (JsonElement b in bills) if (b.TryGetProperty("payments", out JsonElement ps) && ps.ValueKind == JsonValueKind.Array) foreach (JsonElement p in ps.EnumerateArray())
        {
            Dictionary<string, object?> row = new()
            {
                ["billNumber"] = J.Str(b, "billNumber"), ["feeCategoryName"] = J.Str(b, "feeCategoryName"), ["paymentDate"] = J.Str(p, "paymentDate"),
                ["amountPaid"] = J.Dec(p, "amountPaid"), ["method"] = J.Str(p, "method"), ["referenceNo"] = J.Str(p, "referenceNo")
            };
            // Serializing to a JsonElement lets the Payments columns read rows with the same J
            // helpers used for API items.
            payments.Add(JsonSerializer.SerializeToElement(row));
        }
        // Dates are compared as text, not parsed.
        Payments.Fill(payments.OrderByDescending(p => J.Str(p, "paymentDate")));
    }
    async Task EditAsync()
    {
        // A fresh profile is fetched for the form rather than reusing _detail.
        JsonElement? detail = await SchoolModules.Detail(_list, $"/students/{_id}/profile");
        if (detail == null) { Error = _list.Error; return; }
        FormViewModel form = new("Edit student: " + _name, "The class is changed under Enrollments.", "Save", SchoolModules.StudentFields(detail.Value, new(), false, Photo),
            f => _list.Api.PutFormAsync(Path($"/students/{_id}"), f.FormBody(), f.Files()));
        // Cancelling returns to this same instance; saving opens a new instance so the profile
        // reloads, and the list reload is started without awaiting.
        _list.Main.Navigate(new FormPageViewModel(form, ok => { if (!ok) _list.Main.Navigate(this); else { _list.Main.Navigate(new StudentProfileViewModel(_list, _id, _name)); _list.ReloadAsync(); _list.Say("Student saved."); } }));
        // Navigation happens synchronously, so the command's task completes as soon as the form is
        // shown.
        await Task.CompletedTask;
    }
    /// <summary>
    /// Two steps: the API returns JSON with a downloadUrl, and FileSaver fetches it and asks where
    /// to save. A null result with an empty problem means nothing was saved and no error is shown.
    /// </summary>
    async Task SaveAsync(string path, string name)
    {
        Error = "";
        ApiResult r = await _list.Api.GetAsync(Path(path)); if (!r.Ok) { Error = r.Problems; return; }
        (string? gone, string problem) = await FileSaver.SaveAndOpenAsync(_list.Api, J.Str(r.Data, "downloadUrl"), name, "PDF document (*.pdf)|*.pdf");
        if (gone is null) { if (problem.Length > 0) Error = problem; return; }
        _list.Say("Saved.");
    }

    // Packs every certificate this student has earned into one zip. The server names and sorts the files, so this only saves what it is given.
    public static async Task DownloadCertificates(ModuleViewModel list, Guid id, string name)
    {
        // Static so callers can use it with only the list, id and name; it clears the list's error
        // before the download starts.
        list.Error = "";
        (byte[]? bytes, string? problems) = await list.Api.DownloadAsync(list.School($"/students/{id}/certificates/download"));
        // A fallback message covers a failed download that returns no problem text.
        if (bytes is null) { list.Error = problems ?? "The certificates could not be fetched."; return; }
        (string? gone, string problem) = await FileSaver.SaveAndOpenAsync(bytes, name + " certificates.zip", "Zip file (*.zip)|*.zip");
        if (gone is null) { if (problem.Length > 0) list.Error = problem; return; }
        list.Say("Saved.");
    }

    /// <summary>
    /// Asks every command to re-check whether it can run, which picks up changes to HasTerm,
    /// CanEdit and _certificates.
    /// </summary>
    static void InvalidateCommands() => CommandRequery.Invalidate();

    string F(string n) => J.Str(_detail, n);
    /// <summary>
    /// An empty field is shown as "Not given".
    /// </summary>
    string OrDash(string n) => F(n) is { Length: > 0 } s ? s : "Not given";
}
