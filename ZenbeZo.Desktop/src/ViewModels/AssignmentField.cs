using System.Collections.ObjectModel;
using System.Text.Json;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>
/// What a teacher is in charge of. The role decides whether a line needs a subject. A class teacher is
/// named once, for the whole class. A subject teacher picks the class and then the subjects taught there.
/// </summary>
public sealed class AssignmentField : FormField
{
    public const string None         = "";
    public const string ClassTeacher = "ClassTeacher";
    public const string SubjectTeacher = "SubjectTeacher";

    private readonly Func<string, Task<List<Option>>> _subjectsOf;

    private string _kind = None;

    public ObservableCollection<AssignmentRow> Rows { get; } = [];

    public AssignmentField(string key, string label, IReadOnlyList<Option> classes, Func<string, Task<List<Option>>> subjectsOf)
        : base(key, label)
    {
        Classes      = classes;
        _subjectsOf  = subjectsOf;

        // A new line is made only by the user; it starts with no class and all subjects.
        AddRow    = new RelayCommand(() => Rows.Add(new AssignmentRow(this)));
        RemoveRow = new RelayCommand(row =>
                                     {
                                         if (row is AssignmentRow r)
                                         {
                                             Rows.Remove(r);
                                         }
                                     });
    }

    public IReadOnlyList<Option> Classes { get; }

    public RelayCommand AddRow    { get; }
    public RelayCommand RemoveRow { get; }

    public bool IsClassTeacher   => _kind == ClassTeacher;
    public bool IsSubjectTeacher => _kind == SubjectTeacher;
    public bool IsNone           => _kind == None;

    public string Kind
    {
        get => _kind;
        set
        {
            // Choosing the role already in place keeps the lines as they are.
            if (!Set(ref _kind, value))
            {
                return;
            }

            // A fresh role carries no lines: they mean something different to each of them.
            Rows.Clear();

            // Each role starts with one empty line so there is always a line to fill in; no role
            // has none.
            if (value != None)
            {
                Rows.Add(new AssignmentRow(this));
            }

            // Run after the clearing, so only the new line is refreshed, and it is refreshed with
            // the new role.
            foreach (var row in Rows)
            {
                row.RefreshKind();
            }

            Raise(nameof(IsClassTeacher));
            Raise(nameof(IsSubjectTeacher));
            Raise(nameof(IsNone));
        }
    }

    internal Task<List<Option>> SubjectsOfAsync(string classId) => _subjectsOf(classId);

    public override bool IsEmpty => false;

    /// <summary>
    /// Null because the value is sent as the list from ToInputs, not as a single form value.
    /// </summary>
    public override object? JsonValue => null;

    public override string? Problem
    {
        get
        {
            if (_kind == None)
            {
                return null;
            }

            if (_kind == ClassTeacher)
            {
                // Only the first line counts for a class teacher; any further lines are not
                // checked here.
                var row = Rows.FirstOrDefault();

                if (row?.Class == null)
                {
                    return "Choose the class this teacher is in charge of.";
                }

                // All subjects needs no ticks; otherwise at least one subject must be ticked.
                if (!row.AllSubjects && !row.Subjects.Any(s => s.Checked))
                {
                    return "Choose the subjects this class teacher takes in the class, or choose all subjects.";
                }

                return null;
            }

            // A subject teacher needs at least one line, and every line a class.
            if (Rows.Count == 0 || Rows.Any(r => r.Class == null))
            {
                return "Choose a class for each line, and tick the subjects this teacher teaches there.";
            }

            foreach (var row in Rows.Where(r => !r.Subjects.Any(s => s.Checked)))
            {
                return $"Tick at least one subject for {row.Class!.Name}.";
            }

            // One class, one line. A teacher who teaches two subjects of a class ticks both of them on
            // that class's line; the same class on two lines would be taught twice over.
            if (Rows.GroupBy(r => r.Class!.Id).FirstOrDefault(g => g.Count() > 1) is { } duplicates)
            {
                return $"{duplicates.First().Class!.Name} is listed twice. Put all its subjects on one line.";
            }

            return null;
        }
    }

    /// <summary>
    /// One input per ticked subject. A class teacher in charge of all subjects of a class gets a single
    /// input for that class.
    /// </summary>
    public List<object> ToInputs()
    {
        var items = new List<object>();

        if (_kind == None)
        {
            return items;
        }

        foreach (var row in Rows.Where(r => r.Class != null))
        {
            // Assumes each class id is a Guid; any other id throws a FormatException.
            var classId = Guid.Parse(row.Class!.Id);

            // One input with no subject and allSubjects true stands for the whole class; ticked
            // subjects on that line are not sent.
            if (_kind == ClassTeacher && row.AllSubjects)
            {
                items.Add(new
                          {
                              kind        = ClassTeacher,
                              classRoomId = classId,
                              subjectId   = (Guid?)null,
                              allSubjects = true
                          });

                continue;
            }

            // A line with no ticked subjects sends nothing, so Problem must reject such lines
            // before saving.
            foreach (var subject in row.Subjects.Where(s => s.Checked))
            {
                items.Add(new
                          {
                              kind        = _kind,
                              classRoomId = classId,
                              subjectId   = (Guid?)Guid.Parse(subject.Option.Id),
                              allSubjects = false
                          });
            }
        }

        return items;
    }

    /// <summary>
    /// Rebuilds the lines a user already has. Lines of the same class are put back together so that a
    /// teacher and his subjects are edited on one line, not spread over several.
    /// </summary>
    public async Task LoadAsync(IReadOnlyList<JsonElement> existing)
    {
        // Any class-teacher input makes the whole field a class teacher, and subject-teacher
        // inputs are then left out by the filter below; no inputs leave the field empty with no
        // role.
        var kind = existing.Any(a => J.Str(a, "kind") == ClassTeacher)
                       ? ClassTeacher
                       : existing.Any() ? SubjectTeacher : None;

        if (kind == None)
        {
            return;
        }

        // Setting the role adds an empty line; it is cleared so only the lines rebuilt from the
        // inputs remain.
        Kind = kind;
        Rows.Clear();

        foreach (var group in existing.Where(a => J.Str(a, "kind") == kind).GroupBy(a => J.Str(a, "classRoomId")))
        {
            var row = new AssignmentRow(this);
            Rows.Add(row);

            // One whole-class input in the group is enough to mark the line as all subjects.
            row.AllSubjects = group.Any(a => J.Bool(a, "allSubjects"));

            // The id is matched without regard to case. A class no longer listed still leaves a
            // line, with no class, so Problem asks the user to choose one.
            var classRoom = Classes.FirstOrDefault(c => c.Id.Equals(group.Key, StringComparison.OrdinalIgnoreCase));

            if (classRoom != null)
            {
                await row.SetClassAsync(classRoom,
                                        group.Where(a => !J.Bool(a, "allSubjects"))
                                             .Select(a => J.Str(a, "subjectId")));
            }
        }
    }
}

/// <summary>
/// One line of the assignment: a class, and the subjects this teacher teaches in it. A class teacher of
/// the class skips the subjects: he is in charge of the whole of it.
/// </summary>
public sealed class AssignmentRow : ObservableObject
{
    private readonly AssignmentField _owner;

    private Option? _class;
    private bool    _loading;
    private int     _loadVersion;
    /// <summary>
    /// A new line starts in charge of all subjects, which matters only for a class teacher.
    /// </summary>
    private bool    _all = true;

    public ObservableCollection<TickItem> Subjects { get; } = [];

    public AssignmentRow(AssignmentField owner)
    {
        _owner = owner;
    }

    public Option? Class
    {
        get => _class;
        set
        {
            if (Set(ref _class, value))
            {
                LoadSubjectsAsync();
            }
        }
    }

    public bool AllSubjects
    {
        get => _all;
        set
        {
            if (Set(ref _all, value))
            {
                Raise(nameof(OnlySome));
                Raise(nameof(ShowTicks));
            }
        }
    }

    public bool OnlySome
    {
        get => !_all;
        set => AllSubjects = !value;
    }

    /// <summary>
    /// A subject teacher always ticks subjects; a class teacher does so only when not in charge of
    /// all of them.
    /// </summary>
    public bool ShowTicks => !_owner.IsClassTeacher || !_all;

    public bool IsLoading
    {
        get => _loading;
        private set
        {
            if (Set(ref _loading, value))
            {
                Raise(nameof(NoSubjectsText));
            }
        }
    }

    public bool HasClass => _class != null;

    public string NoSubjectsText => _class == null
                                            ? ""
                                            : _loading
                                                ? "Loading the subjects of this class..."
                                                : Subjects.Count == 0
                                                    ? "This class has no subjects yet. Add them under Classes."
                                                    : "";

    internal void RefreshKind() => Raise(nameof(ShowTicks));

    public async Task SetClassAsync(Option option, IEnumerable<string>? ticked)
    {
        // The field is set directly instead of through Class, whose setter would start a second
        // load without the ticked subjects.
        _class = option;
        Raise(nameof(Class));

        await LoadSubjectsAsync(ticked);
    }

    /// <summary>
    /// Loads the subjects of the chosen class and ticks the ones given.
    /// </summary>
    public async Task LoadSubjectsAsync(IEnumerable<string>? ticked = null)
    {
        Raise(nameof(HasClass));
        var version = ++_loadVersion;
        Subjects.Clear();

        if (_class == null)
        {
            Raise(nameof(NoSubjectsText));

            return;
        }

        IsLoading = true;

        var subjects = await _owner.SubjectsOfAsync(_class.Id);

        // A later choice of class started its own load; this one's subjects are no longer wanted.
        if (version != _loadVersion)
        {
            return;
        }

        // With no subjects given, none start ticked.
        var held     = ticked?.ToHashSet() ?? [];

        foreach (var subject in subjects)
        {
            // Subject ids are matched by exact text here, unlike the case-blind class match when
            // loading.
            Subjects.Add(new TickItem(subject, held.Contains(subject.Id)));
        }

        IsLoading = false;
        Raise(nameof(NoSubjectsText));
    }
}
