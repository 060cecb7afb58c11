/*
 * Walks a school through six setup steps, building one form per step from server data and saving
 * each step back to the server before moving on. The constructor fills Steps from the parallel
 * Titles and Descriptions arrays and starts StartAsync, which reads the current state, marks
 * finished steps and opens the first unfinished one. MoveAsync is the single route between steps:
 * it clears messages, sets _index and IsCurrent, and asks BuildStepAsync for a form, which also
 * sets Intro and the _save delegate that NextAsync later calls. _index, _form and _save are shared
 * state that must stay in step with each other. Moving past the last step runs FinishAsync, which
 * shows the finished panel, waits briefly and calls the close action.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>
/// The setup guide. It takes a school through its basic settings one step at a
/// time and saves each step as it goes. It starts at the first step that is not
/// done yet and can be closed and reopened at any point.
/// </summary>
public sealed class SetupGuideViewModel : ScreenViewModel
{
    /// <summary>
    /// The order here is also the order of the cases in BuildStepAsync and of the Steps indexes
    /// tested in StartAsync. Descriptions is read with the same index, so it must be at least as
    /// long.
    /// </summary>
    private static readonly string[] Titles =
    {
        "School details", "Subjects", "Grading", "Academic year", "Terms", "Class work and exams",
    };

    private static readonly string[] Descriptions =
    {
        "Name, logo and contact details",
        "What your school teaches",
        "How marks become grades",
        "The year you are working in",
        "Name the terms of the year",
        "How the total score is split",
    };

    /// <summary>
    /// Source of Api, Me and Brand; _close is called by the Close command and at the end of
    /// FinishAsync.
    /// </summary>
    private readonly MainViewModel _main;
    private readonly System.Action _close;

    public SetupGuideViewModel(MainViewModel main, System.Action close)
    {
        _main = main;
        _close = close;
        // Step numbers are one-based, so the third title becomes Number 3; GoTo converts back with
        // Number - 1.
        for (int i = 0; i < Titles.Length; i++)
        {
            Steps.Add(new SetupStep(i + 1, Titles[i])
            {
                Description = Descriptions[i],
                IsFirst = i == 0,
                IsLast = i == Titles.Length - 1,
            });
        }

        // A step can only be jumped to if it is already done or is the current one, and never
        // after finishing. The move is started without being awaited.
        GoTo = new RelayCommand(o =>
        {
            if (o is SetupStep step && (step.Done || step.IsCurrent) && !_finished)
            {
                _ = MoveAsync(step.Number - 1);
            }
        });
        Close = new RelayCommand(_close);
        // Next and Back stay disabled while Form is null, which is the case while a step loads or
        // after it fails to load. Back is also disabled on the first step.
        Next = new AsyncCommand(NextAsync, () => _form != null && !_finished);
        Back = new AsyncCommand(() => MoveAsync(_index - 1), () => _form != null && _index > 0 && !_finished);
        Finish = new AsyncCommand(FinishAsync);
        // Not awaited, so the constructor returns before any server data arrives; until then every
        // step has Done false and Form is null.
        _ = StartAsync();
    }

    public ObservableCollection<SetupStep> Steps { get; } = new();

    public string SchoolName => _main.Brand.DisplayName;
    public SchoolBrand Brand => _main.Brand;

    public RelayCommand GoTo { get; }

    public RelayCommand Close { get; }

    /// <summary>Sign out from the top of the panel.</summary>
    public AsyncCommand SignOut => _main.SignOut;

    private FormViewModel? _form;
    public FormViewModel? Form { get => _form; private set => Set(ref _form, value); }

    private string _intro = "";
    public string Intro { get => _intro; private set => Set(ref _intro, value); }

    private string _notice = "";
    public string Notice
    {
        get => _notice;
        private set
        {
            // The rest runs only when Set reports a change. A non-empty notice also goes to the
            // notification centre; clearing it to "" only updates HasNotice.
            if (Set(ref _notice, value))
            {
                Raise(nameof(HasNotice));
                if (value.Length > 0)
                {
                    NotificationCenter.Instance.Success(value);
                }
            }
        }
    }

    public bool HasNotice => _notice.Length > 0;

    private bool _finished;
    public bool Finished 
    {
        get => _finished;
        private set 
        {
            // Working is derived from _finished, so it is raised here as well.
            if (Set(ref _finished, value))
            {
                Raise(nameof(Working));
            }
        }
    }

    public bool Working => !_finished;

    /// <summary>
    /// -1 means no step is open yet, and the heading properties fall back to neutral text. With
    /// _index 2 the heading reads "Step 3 of 6: Grading".
    /// </summary>
    private int _index = -1;

    public string Heading => _index >= 0
        ? $"Step {_index + 1} of {Titles.Length}: {Titles[_index]}"
        : "Set up your school";
    public string StepLabel => _index >= 0 ? $"STEP {_index + 1} OF {Titles.Length}" : "";
    public string StepTitle => _index >= 0 ? Titles[_index] : "Setting up";

    /// <summary>
    /// On the last step, index 5 of six, this reads "Save and finish", because NextAsync then moves
    /// past the end and finishes.
    /// </summary>
    public string NextText => _index < Titles.Length - 1 ? "Save and continue" : "Save and finish";

    /// <summary>The finished screen, shown instead of the form.</summary>
    public string FinishedTitle { get; private set; } = "All set!";
    /// <summary>
    /// These two are plain properties, so StartAsync and FinishAsync raise their change events by
    /// hand after setting them.
    /// </summary>
    public string FinishedText { get; private set; } = "Taking you to your home page...";

    /// <summary>
    /// Six requests are sent one after another; a failed request leaves its step not done rather
    /// than stopping the guide.
    /// </summary>
    private async Task StartAsync()
    {
        ApiResult profile = await _main.Api.GetAsync(School("/profile")).ConfigureAwait(true);
        ApiResult subjects = await _main.Api.GetAsync(School("/subjects/select")).ConfigureAwait(true);
        ApiResult grading = await _main.Api.GetAsync(School("/grading-systems")).ConfigureAwait(true);
        ApiResult years = await _main.Api.GetAsync(School("/academic-years/select")).ConfigureAwait(true);
        ApiResult terms = await _main.Api.GetAsync(School("/terms/select")).ConfigureAwait(true);
        ApiResult weight = await _main.Api.GetAsync(School("/assessment-weight")).ConfigureAwait(true);

        string phone = J.Str(profile.Data, "phone");
        string email = J.Str(profile.Data, "email");
        // School details count as done only when the profile has a phone or an email; a name alone
        // is not enough.
        Steps[0].Done = profile.Ok && (phone.Length > 0 || email.Length > 0);
        Steps[1].Done = subjects.Ok && J.Items(subjects.Data, "items").Any();
        Steps[2].Done = grading.Ok && J.Items(grading.Data, "items").Any();
        Steps[3].Done = years.Ok && J.Items(years.Data, "items").Any();
        Steps[4].Done = terms.Ok && J.Items(terms.Data, "items").Any();

        // Class work and exams counts as done only when the saved weight is a JSON object with a
        // positive totalScore.
        Steps[5].Done = weight.Ok && weight.Data.ValueKind == JsonValueKind.Object
                        && J.Dec(weight.Data, "totalScore") > 0;

        RefreshLines();

        // FindIndex returns -1 when every step is done. The finished panel is then shown without
        // closing, unlike FinishAsync.
        int next = Steps.ToList().FindIndex(s => !s.Done);
        if (next < 0)
        {
            FinishedTitle = "Everything is set up";
            FinishedText = "Your school is ready. You can change any of this later under School settings and the other sections of the menu.";
            Raise(nameof(FinishedTitle));
            Raise(nameof(FinishedText));
            Finished = true;
            Raise(nameof(Heading));
            return;
        }

        await MoveAsync(next).ConfigureAwait(true);
    }

    private async Task MoveAsync(int to)
    {
        // Messages are cleared before the range checks, so even a rejected move clears them.
        Error = "";
        Notice = "";
        if (to >= Titles.Length)
        {
            await FinishAsync().ConfigureAwait(true);
            return;
        }
        // Reached by Back from the first step, which is already disabled by its guard; the current
        // step stays as it was.
        if (to < 0)
        {
            return;
        }

        _index = to;
        foreach (SetupStep step in Steps)
        {
            step.IsCurrent = step.Number - 1 == to;
        }

        // Clearing Form before the await hides the old step's form and disables Next and Back
        // while the new one loads. If building fails, Form stays null, the step remains current
        // and Error holds the problems.
        Form = null;
        Raise(nameof(Heading));
        Raise(nameof(StepLabel));
        Raise(nameof(StepTitle));
        Raise(nameof(NextText));

        FormViewModel? form = await BuildStepAsync(to).ConfigureAwait(true);
        if (form == null)
        {
            return;
        }
        Form = form;
    }

    /// <summary>
    /// For each step this reads the server data, sets Intro and _save, and returns the form, or
    /// null after setting Error. The default case serves step 5 and any higher index.
    /// </summary>
    private async Task<FormViewModel?> BuildStepAsync(int step)
    {
        switch (step)
        {
            case 0:
            {
                ApiResult profile = await _main.Api.GetAsync(School("/profile")).ConfigureAwait(true);
                if (!profile.Ok)
                {
                    Error = profile.Problems;
                    return null;
                }
                Intro = "These appear on report cards and other documents. You can change them any time under School settings.";
                _save = form => SchoolSettings.SaveAsync(_main, form);
                return new FormViewModel("School details", "", "Save",
                    SchoolSettings.IdentityFields(profile.Data, _main.Brand.Logo), _save);
            }

            case 1:
            {
                // The school's own list is what gets saved; the templates only
                // offer names that can be ticked without typing them all out.
                ApiResult templates = await _main.Api.GetAsync("/setup/subjects").ConfigureAwait(true);
                // If reading the current list fails, nothing is pre-ticked; only a failed template
                // read stops the step.
                ApiResult current = await _main.Api.GetAsync(School("/setup/one/subjects")).ConfigureAwait(true);
                if (!templates.Ok)
                {
                    Error = templates.Problems;
                    return null;
                }
                // Saved items may be plain strings or objects with an id, and both are reduced to
                // an id.
                List<string> selected = current.Ok
                    ? J.Items(current.Data, "items").Select(e => e.ValueKind == JsonValueKind.String
                        ? e.GetString()! : J.Str(e, "id")).ToList()
                    : new List<string>();
                Intro = "Tick the subjects your school teaches. You can add more, or change them, later under Subjects.";
                _save = f => _main.Api.PostAsync(School("/setup/one/subjects"),
                    new { templateIds = f.Field<MultiField>("Subjects").JsonValue });
                return new FormViewModel("Subjects", "", "Save", new[]
                {
                    new MultiField("Subjects", "Subjects",
                        J.Items(templates.Data, "items").Select(t => new Option(J.Str(t, "id"), J.Str(t, "name"))), selected)
                    { Required = true, Wide = true },
                }, _save);
            }

            case 2:
            {
                ApiResult templates = await _main.Api.GetAsync("/setup/grading").ConfigureAwait(true);
                ApiResult current = await _main.Api.GetAsync(School("/setup/two/grading")).ConfigureAwait(true);
                if (!templates.Ok)
                {
                    Error = templates.Problems;
                    return null;
                }
                // The saved grading template is preselected, otherwise the first template; with no
                // templates at all nothing is selected.
                string current2 = current.Ok ? J.Str(current.Data, "gradingId") : "";
                var options = J.Items(templates.Data, "items")
                    .Select(t => new Option(J.Str(t, "id"), Describe(t))).ToList();
                Intro = "Choose how marks turn into grades. The grades and score ranges are copied into your school, and you can adjust them later under Grading.";
                // Selected! relies on NextAsync refusing to save while the required choice is
                // empty.
                _save = f => _main.Api.PostAsync(School("/setup/two/grading"),
                    new { gradingSystemTemplateId = f.Field<ChoiceField>("Grading").Selected!.Id });
                return new FormViewModel("Grading", "", "Save", new[]
                {
                    new ChoiceField("Grading", "Grading system", options,
                        current2.Length > 0 ? current2 : options.FirstOrDefault()?.Id)
                    { Required = true, Wide = true },
                }, _save);
            }

            case 3:
            {
                ApiResult current = await _main.Api.GetAsync(School("/setup/three/academic-year")).ConfigureAwait(true);
                // With no saved start year above zero, the current calendar year is offered.
                int start = current.Ok && current.Data.ValueKind == JsonValueKind.Object
                            && J.Int(current.Data, "startYear") > 0
                    ? J.Int(current.Data, "startYear")
                    : System.DateTime.Today.Year;
                Intro = "The year your school is working in now, for example 2026 to 2027.";
                _save = f =>
                {
                    // The number is read as decimal and truncated to int. A start of 2026 posts
                    // name "2026/2027", startYear 2026 and endYear 2027.
                    int yearStart = (int)(decimal)f.Field<NumberField>("StartYear").JsonValue;
                    return _main.Api.PostAsync(School("/setup/three/academic-year"),
                        new { name = $"{yearStart}/{yearStart + 1}", startYear = yearStart, endYear = yearStart + 1 });
                };
                return new FormViewModel("Academic year", "", "Save", new FormField[]
                {
                    new NumberField("StartYear", "The year it starts", start)
                    { Required = true, Hint = "For example 2026." },
                }, _save);
            }

            case 4:
            {
                ApiResult current = await _main.Api.GetAsync(School("/terms/select")).ConfigureAwait(true);
                // Saved terms are sorted by their order so they fill the first, second and third
                // fields in sequence.
                List<string> names = current.Ok
                    ? J.Items(current.Data, "items").OrderBy(t => J.Int(t, "order")).Select(t => J.Str(t, "name")).ToList()
                    : new List<string>();
                Intro = "Name the terms of the year. Leave the third empty if your school has two.";
                _save = f =>
                {
                    // Blank names are dropped before numbering, so "Autumn", "" and "Summer" post
                    // Autumn as order 1 and Summer as order 2.
                    var terms = new[] { "Term1", "Term2", "Term3" }
                        .Select(k => f.Field<TextField>(k).Text.Trim())
                        .Where(n => n.Length > 0)
                        .Select((n, i) => new { name = n, order = i + 1 })
                        .ToList();
                    return _main.Api.PostAsync(School("/setup/four/terms"), new { terms });
                };
                return new FormViewModel("Terms", "", "Save", new FormField[]
                {
                    new TextField("Term1", "First term", TermName(names, 0, "First Term")) { Required = true },
                    new TextField("Term2", "Second term", TermName(names, 1, "Second Term")),
                    new TextField("Term3", "Third term", TermName(names, 2, "Third Term")),
                }, _save);
            }

            default:
            {
                ApiResult current = await _main.Api.GetAsync(School("/assessment-weight")).ConfigureAwait(true);
                // Both scores keep the default 30 and 70 unless the saved weight has a positive
                // totalScore, in which case both come from the server.
                decimal classScore = current.Ok && current.Data.ValueKind == JsonValueKind.Object
                                     && J.Dec(current.Data, "totalScore") > 0
                    ? J.Dec(current.Data, "classScore")
                    : 30m;
                decimal examScore = current.Ok && current.Data.ValueKind == JsonValueKind.Object
                                    && J.Dec(current.Data, "totalScore") > 0
                    ? J.Dec(current.Data, "examScore")
                    : 70m;
                Intro = "What the class work and the exam are each marked out of. Together they make the total score, usually 100.";
                // This step sends the whole form body with PUT, unlike the other steps.
                _save = f => _main.Api.PutAsync(School("/assessment-weight"), f.JsonBody());
                return new FormViewModel("Class work and exams", "", "Save", new FormField[]
                {
                    new NumberField("ClassScore", "Class work out of", classScore) { Required = true },
                    new NumberField("ExamScore", "Exam out of", examScore) { Required = true },
                }, _save);
            }
        }
    }

    /// <summary>
    /// Builds an option label from the template name and up to five of its scales sorted by order,
    /// for example "name: A 80 to 100, B 70 to 79". Without a scales array only the name is used.
    /// </summary>
    private static string Describe(JsonElement template)
    {
        string scales = template.TryGetProperty("scales", out JsonElement s) && s.ValueKind == JsonValueKind.Array
            ? string.Join(", ", s.EnumerateArray().OrderBy(x => J.Int(x, "order")).Take(5)
                .Select(x => $"{J.Str(x, "grade")} {J.Str(x, "minScore")} to {J.Str(x, "maxScore")}"))
            : "";
        return scales.Length == 0 ? J.Str(template, "name") : J.Str(template, "name") + ": " + scales;
    }

    /// <summary>
    /// Checks the required fields, saves through the delegate set by BuildStepAsync, marks the step
    /// done and moves on. On the last step the move goes past the end and so runs FinishAsync.
    /// </summary>
    private async Task NextAsync()
    {
        if (_form == null)
        {
            return;
        }

        Error = "";
        Notice = "";
        // Fields are listed by their labels, so two empty required fields give "Please fill in:
        // Class work out of, Exam out of."
        var missing = _form.Fields.Where(f => f.Required && f.IsEmpty).Select(f => f.Label).ToList();
        if (missing.Count > 0)
        {
            Error = "Please fill in: " + string.Join(", ", missing) + ".";
            return;
        }

        ApiResult result = await _save!(_form).ConfigureAwait(true);
        if (!result.Ok)
        {
            Error = result.Problems;
            return;
        }

        // The step is marked done only after the server accepts the save; a failed save leaves it
        // and the form unchanged.
        Steps[_index].Done = true;
        NotificationCenter.Instance.Success(Titles[_index] + " saved.");
        RefreshLines();
        await MoveAsync(_index + 1).ConfigureAwait(true);
    }

    /// <summary>
    /// Sets the connecting line on the left of each step when the step before it is done; the first
    /// step's line is never lit.
    /// </summary>
    private void RefreshLines()
    {
        for (int i = 0; i < Steps.Count; i++)
        {
            Steps[i].LeftLit = i > 0 && Steps[i - 1].Done;
        }
    }

    /// <summary>
    /// Also bound to the Finish command, which can run at any time without checking that the steps
    /// are done.
    /// </summary>
    private async Task FinishAsync()
    {
        await _main.RefreshSetupAsync(openIfFresh: false).ConfigureAwait(true);
        foreach (SetupStep step in Steps)
        {
            step.IsCurrent = false;
        }
        Form = null;
        FinishedTitle = "All set!";
        FinishedText = "Taking you to your home page...";
        Raise(nameof(FinishedTitle));
        Raise(nameof(FinishedText));
        Finished = true;
        Raise(nameof(Heading));
        // The finished text stays on screen for 1.6 seconds before the close action runs.
        await Task.Delay(1600).ConfigureAwait(true);
        _close();
    }

    /// <summary>
    /// Starts as a delegate that returns a successful result, and is replaced by each
    /// BuildStepAsync before that step's form is shown.
    /// </summary>
    private System.Func<FormViewModel, Task<ApiResult>>? _save = _ => Task.FromResult(new ApiResult(true, 200, default, null, System.Array.Empty<string>()));

    public AsyncCommand Next { get; }

    public AsyncCommand Back { get; }

    public AsyncCommand Finish { get; }

    /// <summary>
    /// Requires _main.Me to be set; "/profile" becomes "/school/" followed by the school id and
    /// "/profile".
    /// </summary>
    private string School(string path) => "/school/" + _main.Me!.SchoolId + path;

    /// <summary>The term the school already calls, then the default name.</summary>
    private static string TermName(List<string> names, int i, string fallback)
        => i < names.Count ? names[i] : fallback;
}
