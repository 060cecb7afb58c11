/*
 * Shows one staff member's profile page. The constructor starts LoadAsync without awaiting it.
 * LoadAsync fetches the record through the list's API and fills the name, subtitle, photo and info
 * cards, then clears the loading flag so Edit can run. Edit fetches the current record and opens a
 * form page on it; after a successful save it opens a fresh profile for the same id, reloads the
 * list and reports the save, and after a cancel it returns to this same instance. DownloadProfile
 * asks for a download URL and passes it to the file saver. Every request goes through Path, which
 * scopes the route to the school via the list.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using System.Windows.Media;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>
/// A staff member's own page. It shows the member's contact, work and emergency details. Whoever may
/// manage staff can edit the record and download the profile document.
/// </summary>
public sealed class StaffProfileViewModel : ScreenViewModel
{
    /// <summary>
    /// The list screen this page was opened from. It supplies the API, navigation, school-scoped
    /// paths and user messages, and it is reloaded after an edit.
    /// </summary>
    private readonly ModuleViewModel _list;
    private readonly Guid            _id;

    public ObservableCollection<InfoCard> Cards { get; } = [];

    public StaffProfileViewModel(ModuleViewModel list, Guid id, string name)
    {
        _list     = list;
        _id       = id;
        _name     = name;
        CanManage = list.Main.Me.Can("staff.manage");

        Back            = new RelayCommand(() => list.Main.Navigate(list));
        // Edit stays disabled while a load is running. _loading starts true, so the command only
        // becomes usable once LoadAsync finishes and requeries the commands.
        Edit            = new AsyncCommand(EditAsync, () => CanManage && !_loading);
        DownloadProfile = new AsyncCommand(SaveProfileAsync, () => CanManage);

        // Not awaited: the constructor returns at once, and the page fills in when the request
        // completes.
        LoadAsync();
    }

    public bool             CanManage       { get; }
    public RelayCommand     Back            { get; }
    public AsyncCommand     Edit            { get; }
    public AsyncCommand     DownloadProfile { get; }

    private string _name;
    public string Name
    {
        get => _name;
        private set
        {
            if (Set(ref _name, value))
            {
                Raise(nameof(Initials));
            }
        }
    }

    private string _subtitle = "";
    public string Subtitle { get => _subtitle; private set => Set(ref _subtitle, value); }

    private string _status = "";
    public string Status { get => _status; private set => Set(ref _status, value); }

    private ImageSource? _photo;
    public ImageSource? Photo { get => _photo; private set => Set(ref _photo, value); }

    private bool _loading = true;
    public bool IsLoading { get => _loading; private set => Set(ref _loading, value); }

    public string Initials
    {
        get
        {
            // For example, "Ada Mary Lovelace" gives "AL", "Ada" gives "A", and a blank name gives
            // "".
            var parts = _name.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            return parts.Length switch
                {
                    0    => "",
                    1    => parts[0][..1].ToUpperInvariant(),
                    _ => $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant()
                };
        }
    }

    private string Path(string path) => _list.School(path);

    private async Task LoadAsync()
    {
        IsLoading = true;

        var response = await _list.Api.GetAsync(Path($"/staff/{_id}"));

        if (!response.Ok)
        {
            Error     = response.Problems;
            IsLoading = false;

            return;
        }

        var d = response.Data;

        string Str(string n) => J.Str(d, n);

        string Show(string n)
        {
            var value = Str(n);

            return string.IsNullOrEmpty(value) ? "Not given" : value;
        }

        // Trim drops the joining space when one part is missing, so first name "Ada" with an empty
        // last name gives "Ada", which Initials then reads as one part.
        Name = $"{Str("firstName")} {Str("lastName")}".Trim();
        Status    = Str("status");
        Photo     = await PhotoLoader.LoadAsync(_list.Api, Str("imageUrl"));

        // Empty pieces are filtered out so the separator never doubles up. For example, a teacher
        // with no employee number or gender shows "Teacher  ·  " followed by the status. Status is
        // set just above so it can be used here.
        Subtitle = string.Join("  ·  ", new[]
                                           {
                                               Str("employeeNumber"),
                                               J.Bool(d, "isTeacher") ? "Teacher" : "Staff",
                                               Str("gender"),
                                               Status
                                           }.Where(x => x.Length > 0));

        // Cleared before filling, so the collection holds only this record's cards.
        Cards.Clear();

        Cards.Add(new InfoCard("Contact",
                               [
                                   new InfoLine("Email", Show("email")),
                                   new InfoLine("Phone", Show("phoneNumber")),
                                   new InfoLine("WhatsApp", Show("whatsAppNumber")),
                                   new InfoLine("Address", Show("address"))
                               ]));

        Cards.Add(new InfoCard("Work",
                               [
                                   new InfoLine("Employee number", Show("employeeNumber")),
                                   new InfoLine("Role", J.Bool(d, "isTeacher") ? "Teacher" : "Staff member"),
                                   new InfoLine("Highest qualification", Show("highestQualification"))
                               ]));

        Cards.Add(new InfoCard("Emergency contact",
                               [
                                   new InfoLine("Name", Show("emergencyName")),
                                   new InfoLine("Phone", Show("emergencyNumber"))
                               ]));

        // Unlike the other fields, which show "Not given", notes get a card only when there is
        // text.
        if (Str("notes").Length > 0)
        {
            Cards.Add(new InfoCard("Notes", [new InfoLine("Notes", Str("notes"))]));
        }

        IsLoading = false;
        // Makes the commands re-check whether they can run, so Edit, which depends on _loading, is
        // re-evaluated now that loading is done.
        CommandRequery.Invalidate();
    }

    private async Task EditAsync()
    {
        // Fetches the record again rather than reusing the shown cards, so the form starts from
        // the full stored record; when it returns null, the list's error is shown instead.
        var current = await SchoolModules.Detail(_list, $"/staff/{_id}");

        if (current == null)
        {
            Error = _list.Error;

            return;
        }

        var form = new FormViewModel(
                                     $"Edit staff member: {_name}",
                                     "",
                                     "Save",
                                     SchoolModules.StaffFields(current.Value, Photo),
                                     f => _list.Api.PutFormAsync(Path($"/staff/{_id}"), f.FormBody(), f.Files()));

        _list.Main.Navigate(new FormPageViewModel(form,
                                                  ok =>
                                                  {
                                                      if (!ok)
                                                      {
                                                          _list.Main.Navigate(this);

                                                          return;
                                                      }

                                                      // A new profile page reloads the saved record
                                                      // instead of refreshing this one. It is given the
                                                      // old _name, which its own load replaces when the
                                                      // data arrives.
                                                      _list.Main.Navigate(new StaffProfileViewModel(_list, _id, _name));
                                                      _list.ReloadAsync();
                                                      _list.Say("Staff member saved.");
                                                  }));
    }

    /// <summary>
    /// Asks the school for the profile document, then saves it where the user chooses and opens it.
    /// </summary>
    private async Task SaveProfileAsync()
    {
        // Clears any earlier error so a message from a previous attempt does not linger.
        Error = "";

        var response = await _list.Api.GetAsync(Path($"/staff/{_id}/data"));

        if (!response.Ok)
        {
            Error = response.Problems;

            return;
        }

        var (saved, problem) = await FileSaver.SaveAndOpenAsync(
                                                                _list.Api,
                                                                J.Str(response.Data, "downloadUrl"),
                                                                $"{_name} profile.pdf",
                                                                "PDF document (*.pdf)|*.pdf");

        // A null path with an empty problem ends quietly, with no error set and no "Saved."
        // message.
        if (saved == null)
        {
            if (problem.Length > 0)
            {
                Error = problem;
            }

            return;
        }

        _list.Say("Saved.");
    }
}
