using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

// One data-entry dialog: a list of fields plus how to send them. The dialog validates
// on its own and posts through [_submit].
public sealed class FormViewModel : ScreenViewModel
{
    private readonly Func<FormViewModel, Task<ApiResult>> _submit;

    public FormViewModel(string title, string lead, string submitText,
        IEnumerable<FormField> fields, Func<FormViewModel, Task<ApiResult>> submit)
    {
        Title = title;
        Lead = lead;
        SubmitText = submitText;
        // The fields are copied once, so later changes to the passed sequence do not reach the
        // form.
        Fields = [.. fields];
        _submit = submit;
        Save = new AsyncCommand(SaveAsync);
        CancelCommand = new RelayCommand(() => Close?.Invoke(false));
    }

    public string Title { get; }
    public string Lead { get; }
    public string SubmitText { get; }
    public IReadOnlyList<FormField> Fields { get; }
    public AsyncCommand Save { get; }
    public RelayCommand CancelCommand { get; }

    public ApiResult? Result { get; private set; }

    // Wired by the window's code-behind; a page host wires its own handler.
    public Action<bool>? Close { get; set; }

    /// <summary>
    /// Throws when no field has the key or when it is of another type; callers must name a field
    /// that exists.
    /// </summary>
    public T Field<T>(string key) where T : FormField => (T)Fields.First(f => f.Key == key);

    // camelCase body for a JSON submit.
    public Dictionary<string, object?> JsonBody()
    {
        var body = new Dictionary<string, object?>();
        // A later key that camel-cases to the same name overwrites the earlier one, so "Name" and
        // "name" end up as a single entry.
        foreach (var field in Fields) body[Camel(field.Key)] = field.JsonValue;
        return body;
    }

    // Multipart body: empty values left out.
    public Dictionary<string, string> FormBody()
    {
        var body = new Dictionary<string, string>();
        foreach (var field in Fields)
        {
            var value = field.FormValue;
            // A field whose form value is null or empty is left out entirely rather than sent
            // blank.
            if (!string.IsNullOrEmpty(value)) body[field.Key] = value;
        }
        return body;
    }

    /// <summary>
    /// Only photo fields holding bytes are sent, each under its own key and always with the file
    /// name "photo.jpg".
    /// </summary>
    public List<FilePart> Files() =>
        Fields.OfType<PhotoField>().Where(p => p.Bytes is not null)
              .Select(p => new FilePart(p.Key, "photo.jpg", p.Bytes!)).ToList();

    private static string Camel(string key) =>
        key.Length == 0 ? key : char.ToLowerInvariant(key[0]) + key[1..];

    private Task SaveAsync() => RunAsync(async () =>
    {
        // Every blank required field is named at once; a blank never reaches the server.
        var blank = Fields.Where(f => f.Visible && f.Required && f.IsEmpty).Select(f => f.Label).ToList();
        if (blank.Count > 0) { Error = "Please fill in: " + string.Join(", ", blank) + "."; return; }

        // Only the first visible field's problem is shown, in field order; hidden fields are never
        // checked.
        var problem = Fields.Where(f => f.Visible).Select(f => f.Problem).FirstOrDefault(p => p is not null);
        if (problem is not null) { Error = problem; return; }

        // Hidden number fields are checked here as well, and a blank one passes because blank was
        // already handled by Required.
        var number = Fields.OfType<NumberField>().FirstOrDefault(n => !n.IsEmpty && !n.TryGet(out _));
        if (number is not null) { Error = number.Label + " must be a number."; return; }

        var result = await _submit(this);
        // On failure the form stays open with the server's problems shown, and Result keeps its
        // earlier value.
        if (!result.Ok) { Error = result.Problems; return; }

        // Result is set before Close so the host can read it in its close handler.
        Result = result;
        Close?.Invoke(true);
    });
}

// The same form, shown as a page instead of a dialog.
public sealed class FormPageViewModel : ScreenViewModel
{
    public FormPageViewModel(FormViewModel form, Action<bool> done)
    {
        Form = form;
        // This replaces any Close handler set earlier, so the dialog's own wiring no longer runs.
        form.Close = ok => done(ok);
        Cancel = new RelayCommand(() => done(false));
        // Groups follow the order in which each section first appears among the fields.
        FieldGroups = [.. form.Fields.GroupBy(f => f.Section)
            .Select(g => new FieldGroup(g.Key, [.. g]))];
        FieldView = new ListCollectionView(form.Fields.ToList());
        FieldView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(FormField.Section)));
    }

    public FormViewModel Form { get; }
    public string Title => Form.Title;
    public string SubmitText => Form.SubmitText;
    public IReadOnlyList<FieldGroup> FieldGroups { get; }
    public ICollectionView FieldView { get; }
    public RelayCommand Cancel { get; }
}

// One block of a form: a titled set of fields.
public sealed record FieldGroup(string Name, IReadOnlyList<FormField> Fields);
