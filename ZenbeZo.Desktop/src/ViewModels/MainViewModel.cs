/*
 * Runs the signed-in shell: it builds the sidebar pages, shows one page at a time, keeps
 * back/forward history, locks and unlocks the session, and shows licence and setup state. The
 * constructor collects page entries from the module factories, adding some only with permission,
 * then sorts them by the Layout table and splits them into groups. Choosing a page goes through
 * Selected, which creates the page, sets Section, highlights its group and calls Record to add a
 * history entry. Go restores an earlier entry without creating the page again. An idle timer and
 * the Windows session-lock event both call Lock, and Dispose must run to stop the timer and detach
 * from the static SystemEvents event.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using ZenbeZo.Desktop.Infrastructure;
using ZenbeZo.Desktop.Views;
using System.Windows.Input;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>The signed-in shell: grouped sidebar and one content page.</summary>
public sealed class MainViewModel : ScreenViewModel, IDisposable
{
    /// <summary>
    /// The current sidebar page; null while an outside page from ShowOutsideMenu is showing.
    /// </summary>
    private NavItem? _selected;
    private object? _section;
    /// <summary>
    /// The page that Create made for the selected item, which Reselect goes back to; Section may
    /// differ after Navigate opens a deeper page.
    /// </summary>
    private object? _root;
    private string _banner = "";
    private bool _bannerBlocks;
    private bool _locked;
    private string _unlockPassword = "";
    private string _unlockError = "";
    private RelayCommand? _reselect;
    private readonly DispatcherTimer _idleTimer;

    /// <summary>
    /// While true, Record adds nothing; Go sets it for the time it takes to restore a visit.
    /// </summary>
    private bool _restoring;
    private bool _userMenuOpen;
    private SetupGuideViewModel? _setupPage;
    private PhotoDirectory? _photos;

    public ShellViewModel Shell { get; }

    /// <summary>
    /// Created on first read and kept for the rest of this shell's life, tied to the signed-in
    /// user's school.
    /// </summary>
    public PhotoDirectory Photos => _photos ??= new PhotoDirectory(Api, Me.SchoolId);
    public LiteApi Api => Shell.Api;

    public ObservableCollection<NavGroup> Groups { get; } = [];

    public SchoolBrand Brand { get; } = new();

    /// <summary>The groups actually shown; <see cref="Groups"/> keeps every one for search.</summary>
    public ObservableCollection<NavGroup> Rail { get; } = [];
    public MeInfo Me { get; }
    public ObservableCollection<NavItem> Items { get; }

    public NavState Nav => NavState.Instance;

    /// <summary>
    /// A page's index in this table is its sort key, and the table also sets its group and glyph.
    /// Home's empty group puts it in a group of its own. Titles missing from the table are handled
    /// in the constructor.
    /// </summary>
    private static readonly (string Title, string Group, string Glyph)[] Layout =
    [
        ("Home", "", "\uE80F"),
        ("Students", "Records", "\uE716"), ("Staff", "Records", "\uEE57"),
        ("Enrollments", "Records", "\uE7BE"), ("Classes", "Records", "\uE8F1"),
        ("Subjects", "Records", "\uE736"), ("Academic years", "Records", "\uE787"),
        ("Attendance", "Academics", "\uE71D"), ("Marks", "Academics", "\uE70F"),
        ("Remarks", "Academics", "\uE90A"), ("Grading", "Academics", "\uE734"),
        ("Report cards", "Academics", "\uE8A5"), ("Timetable", "Academics", "\uE121"),
        ("School days", "Academics", "\uE161"), ("Fee categories", "Fees", "\uE8EC"),
        ("Fee templates", "Fees", "\uE8FD"), ("Bills", "Fees", "\uE7C3"),
        ("Payments", "Fees", "\uE8C7"), ("Billing audit", "Fees", "\uE9D9"),
        ("Fee checks", "Fees", "\uE73E"), ("Pay runs", "Finance", "\uE825"),
        ("Pay settings", "Finance", "\uE713"), ("Loans", "Finance", "\uEAFC"),
        ("Statutory payments", "Finance", "\uE8A1"), ("Expenses", "Finance", "\uE9F9"),
        ("Expense categories", "Finance", "\uE8B7"), ("Stock", "Stores", "\uE7B8"),
        ("Issued items", "Stores", "\uE8F4"), ("Stock categories", "Stores", "\uE8B7"),
        ("People", "Administration", "\uE77B"), ("Activity log", "Administration", "\uE81C"),
        ("Licence", "Administration", "\uE8D7"), ("School settings", "Settings", "\uE80F"),
        ("Account settings", "Settings", "\uE77B"), ("App settings", "Settings", "\uE713"),
    ];

    /// <summary>
    /// Glyph for each group title; a group missing here gets an empty glyph through
    /// GetValueOrDefault.
    /// </summary>
    private static readonly Dictionary<string, string> GroupGlyphs = new()
    {
        ["Records"] = "\uE8F1", ["Academics"] = "\uE736", ["Fees"] = "\uE8C7", ["Finance"] = "\uE825",
        ["Stores"] = "\uE7B8", ["Administration"] = "\uE7EF", ["More"] = "\uE712", [""] = "\uE80F",
        ["Settings"] = "\uE713",
    };

    public MainViewModel(ShellViewModel shell, MeInfo me, string? section)
    {
        Shell = shell;
        Me = me;
        // Home is always added, and it sits at index 0 of Layout, so after sorting it is always
        // ordered[0], which the initial selection below falls back to.
        var modules = new List<NavItem> { new("Home", () => new HomeViewModel(this)) };
        modules.AddRange(SchoolModules.For(this));
        modules.AddRange(RosterModules.For(this));
        modules.AddRange(PeopleMoneyModules.For(this));
        modules.AddRange(StoresModules.For(this));
        // Pages that depend on a permission are added only when the user has it, so they are
        // missing from Items, Groups and search for everyone else.
        if (me.Can("users.manage"))
        {
            modules.Add(new NavItem("People", () => new PeopleViewModel(this)));
        }
        if (me.Can("audit.view"))
        {
            modules.Add(new NavItem("Activity log", () => new ActivityViewModel(this)));
        }
        modules.Add(new NavItem("Licence", () => new LicenceViewModel(this)));
        modules.Add(new NavItem("Account settings", () => new AccountViewModel(this)));
        modules.Add(new NavItem("App settings", () => new AppSettingsViewModel(this)));
        modules.Add(new NavItem("School settings", () => SchoolSettings.Create(this)));

        // Each item gets its Layout index as a key. For example, "Marks" is found at index 8, so
        // it gets key 8 and the Academics group. A title not in Layout gets key int.MaxValue and
        // the "More" group, so it sorts after every listed page. OrderBy is stable, so such pages
        // keep the order the modules gave them.
        var laidOut = modules
            .Select(item => (item, at: Array.FindIndex(Layout, l => l.Title == item.Title)))
            .Select(x => {
                var (group, glyph) = x.at >= 0 ? (Layout[x.at].Group, Layout[x.at].Glyph) : ("More", "\uE712");
                return (
                    key: x.at >= 0 ? x.at : int.MaxValue,
                        item: x.item with {
                        Group = group,
                        Glyph = glyph,
                    }
                );
            });
        var ordered = laidOut.OrderBy(x => x.key).Select(x => x.item).ToList();
        Items = new ObservableCollection<NavItem>(ordered);

        // GroupBy keeps the order in which each group first appears, so the groups follow the
        // sorted pages: Home's group first, then Records, and so on. Each group selects a page by
        // setting Selected.
        foreach (var g in ordered.GroupBy(i => i.Group))
        {
            var made = new NavGroup(
                g.Key, GroupGlyphs.GetValueOrDefault(g.Key, ""), g, i => Selected = i,
                ReselectCommand
            );
            // Activate is set after the group is built because the command needs the finished
            // instance.
            made.Activate = new RelayCommand(() => Activate(made));
            Groups.Add(made);
        }

        // First throws if no Settings group exists, but Account settings and App settings are
        // always added, so the group is always there.
        SettingsGroup = Groups.First(g => g.Title == "Settings");

        // Settings is left out of the rail because SettingsGroup reaches it from the top bar;
        // Groups still holds it for search.
        foreach (var group in Groups.Where(g => g.Title != "Settings"))
        {
            Rail.Add(group);
        }

        // ShowPanel depends on the collapsed flag, so both panel properties are raised again
        // whenever that flag changes.
        NavState.Instance.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(NavState.Collapsed))
            {
                Raise(nameof(ShowPanel));
                Raise(nameof(PanelWidth));
            }
        };

        Photo = new ProfilePicture(me.Id);

        // Only one group open at a time once the sidebar is expanded - choosing a
        // section collapses the others. Ignored while collapsed, since only one
        // flyout can be open at once anyway.
        foreach (var g in Groups)
        {
            g.Opened = opened =>
            {
                if (NavState.Instance.Collapsed)
                {
                    return;
                }
                foreach (var other in Groups.Where(g => g.HasHeader && g != opened))
                {
                    other.IsExpanded = false;
                }
            };
        }

        // Shared by SignOut and MenuSignOut. If the user declines the confirmation, the session
        // stays as it is.
        async Task ConfirmSignOutAsync()
        {
            if (!Dialogs.Confirm("Sign out?", "You will need your password to sign in again.", "Sign out"))
            {
                return;
            }
            await shell.SignOutAsync();
        }

        Search = new GlobalSearchViewModel(this);
        // CanExecute reads _at, which is why Record and Go call CommandRequery.Invalidate after
        // changing it.
        GoBack = new RelayCommand(() => Go(_at - 1), () => _at > 0);
        GoForward = new RelayCommand(() => Go(_at + 1), () => _at < _history.Count - 1);
        MenuAccount = new RelayCommand(() => MenuDo(ShowAccount));
        MenuAppSettings = new RelayCommand(() => MenuDo(() => Select("App settings")));
        MenuLock = new RelayCommand(() => MenuDo(Lock));
        MenuWebsite = new RelayCommand(() => MenuDo(ShellViewModel.OpenWebsite));
        MenuSetup = new RelayCommand(() => MenuDo(OpenSetupGuide));
        MenuSignOut = new AsyncCommand(async () =>
        {
            UserMenuOpen = false;
            await ConfirmSignOutAsync();
        });
        SignOut = new AsyncCommand(ConfirmSignOutAsync);
        OpenLicence = new RelayCommand(() => Select("Licence"));
        OpenAccount = new RelayCommand(ShowAccount);
        OpenAppSettings = new RelayCommand(() => Select("App settings"));
        OpenSchoolSettings = new RelayCommand(() => Select("School settings"));
        OpenSetup = new RelayCommand(OpenSetupGuide);
        OpenWebsite = new RelayCommand(ShellViewModel.OpenWebsite);
        ToggleSidebar = new RelayCommand(() => NavState.Instance.Toggle());
        LockNow = new RelayCommand(Lock);
        // Unlock is enabled only while a password has been typed.
        Unlock = new AsyncCommand(UnlockAsync, () => UnlockPassword.Length > 0);
        // Opens the requested section if a page with that title exists, otherwise Home. This runs
        // the Selected setter, which also writes the first history entry.
        Selected = ordered.FirstOrDefault(i => i.Title == section) ?? ordered[0];

        // These refreshes are started but not awaited, so the constructor returns before their
        // results arrive.
        _ = RefreshBannerAsync();
        _ = Brand.RefreshAsync(Api, Me.SchoolId);
        // The setup guide may open by itself only when no starting section was requested.
        _ = RefreshSetupAsync(section is null);

        // Touch right after Start makes idle time count from when the shell opened. The 15-second
        // tick means an automatic lock can come up to 15 seconds after the limit.
        IdleMonitor.Start();
        IdleMonitor.Touch();
        _idleTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(15) };
        _idleTimer.Tick += (_, _) => CheckIdle();
        _idleTimer.Start();

        // Windows already knows when the session is locked, and honouring it is more
        // trustworthy than guessing from keyboard silence.
        SystemEvents.SessionSwitch += OnSessionSwitch;
    }

    /// <summary>Activates the group and shows its first page, if not already there.</summary>
    private void Activate(NavGroup group)
    {
        ActiveGroup = group;
        var first = group.Items.FirstOrDefault();
        // && binds tighter than ||, so this returns when the group is empty or when the current
        // page already belongs to it; in both cases the group becomes active without changing the
        // page.
        if (first is null || _selected is not null && group.Items.Contains(_selected))
        {
            return;
        }
        Selected = first;
    }

    // Back/forward through what has been opened, the way a browser works.
    private readonly List<Visit> _history = [];
    /// <summary>
    /// Index of the current visit in _history; -1 until the first Record.
    /// </summary>
    private int _at = -1;
    public RelayCommand GoBack { get; }
    public RelayCommand GoForward { get; }
    public GlobalSearchViewModel Search { get; }

    /// <summary>The screen and the page rail state that produced it.</summary>
    private sealed record Visit(NavItem? Item, object? Root, object? Section);

    /// <summary>
    /// Adds the current screen as a history entry. Nothing is added during a restore, with no
    /// section, or when the section is the same object as the current entry's. Entries ahead of _at
    /// are dropped, as a browser does. For example, with 5 entries and _at at 2, entries 3 and 4
    /// go, the new one becomes index 3, and _at becomes 3.
    /// </summary>
    private void Record()
    {
        if (_restoring || Section is null)
        {
            return;
        }
        if (_at >= 0 && _history[_at].Section == Section)
        {
            return;
        }
        if (_at < _history.Count - 1)
        {
            _history.RemoveRange(_at + 1, _history.Count - _at - 1);
        }
        _history.Add(new(_selected, _root, Section));
        // History is capped at 60. The 61st entry pushes out the oldest, and _at is then set to
        // 59.
        if (_history.Count > 60)
        {
            _history.RemoveAt(0);
        }
        _at = _history.Count - 1;
        CommandRequery.Invalidate();
    }

    /// <summary>
    /// Restores a visit by writing the fields directly instead of going through the Selected
    /// setter. This way the saved page object comes back without being created again, and no new
    /// entry is recorded. Raising Selected afterwards updates the bindings.
    /// </summary>
    private void Go(int to)
    {
        if (to < 0 || to >= _history.Count)
        {
            return;
        }
        var visit = _history[to];
        _at = to;
        _restoring = true;
        _selected = visit.Item;
        _root = visit.Root;
        Section = visit.Section;
        Raise(nameof(Selected));
        Highlight(visit.Item, false);
        _restoring = false;
        CommandRequery.Invalidate();
    }

    /// <summary>Account and display menu is open.</summary>
    public bool UserMenuOpen { get => _userMenuOpen; set => Set(ref _userMenuOpen, value); }
    public bool IsThemeSystem {
        // Any stored theme other than Light or Dark, including none, counts as System.
        get => DesktopSettings.Current.Theme is not "Light" and not "Dark";
        // Setting false does nothing; only the option being set to true writes the theme.
        set { if (value) SetTheme("System"); }
    }
    public bool IsThemeLight {
        get => DesktopSettings.Current.Theme == "Light";
        set { if (value) SetTheme("Light"); }
    }
    public bool IsThemeDark {
        get => DesktopSettings.Current.Theme == "Dark";
        set { if (value) SetTheme("Dark"); }
    }

    /// <summary>
    /// Does nothing if the choice is unchanged. Otherwise it saves the setting before applying it,
    /// then raises all three flags so only one reads true.
    /// </summary>
    private void SetTheme(string choice)
    {
        if (DesktopSettings.Current.Theme == choice)
        {
            return;
        }
        DesktopSettings.Current.Theme = choice;
        DesktopSettings.Current.Save();
        ThemeService.Apply(choice);
        Raise(nameof(IsThemeSystem));
        Raise(nameof(IsThemeLight));
        Raise(nameof(IsThemeDark));
    }
    public RelayCommand MenuSetup { get; private set; }
    public RelayCommand MenuAccount { get; }
    public RelayCommand MenuAppSettings { get; }
    public RelayCommand MenuLock { get; }
    public RelayCommand MenuWebsite { get; }
    public AsyncCommand MenuSignOut { get; }
    /// <summary>
    /// Closes the account menu before running the action, so the menu is not left open over the
    /// page the action opens.
    /// </summary>
    private void MenuDo(Action action)
    {
        UserMenuOpen = false;
        action();
    }

    /// <summary>The current page.</summary>
    public NavItem? Selected
    {
        get => _selected;
        set
        {
            // A null value is ignored, and so is choosing the current item again, because Set
            // reports no change. Every real change calls Create, giving a new page instance.
            if (value is null || !Set(ref _selected, value))
            {
                return;
            }
            _root = value.Create();
            Section = _root;
            Highlight(value);
            Record();
        }
    }

    /// <summary>Marks only the page's own group as selected and makes it the active one.</summary>
    private void Highlight(NavItem? value, bool expand = true)
    {
        // Each group is told about the page only if it contains it, and the others are cleared.
        // The group holding the page becomes the active one.
        foreach (var group in Groups)
        {
            var hitting = value is not null && group.Items.Contains(value);
            group.SetSelected(hitting ? value : null);
            if (hitting)
            {
                ActiveGroup = group;
            }
        }
    }

    /// <summary>The settings cog in the top bar - one route to all three settings pages.</summary>
    public NavGroup SettingsGroup { get; private set; }

    /// <summary>The operator, so the sidebar shows who is signed in rather than an app name.</summary>
    public ProfilePicture Photo { get; private set; }
    private NavGroup? _active;

    /// <summary>The open group - its pages show docked beside the rail.</summary>
    public NavGroup? ActiveGroup
    {
        get => _active;
        private set
        {
            // Keeps the IsActive flags in step, so at most one group is marked active, and
            // recomputes the docked panel.
            if (!Set(ref _active, value))
            {
                return;
            }
            foreach (var group in Groups)
            {
                group.IsActive = group == value;
            }
            Raise(nameof(ShowPanel));
            Raise(nameof(PanelWidth));
        }
    }

    /// <summary>The pane exists only while the rail is out - otherwise it reserves width for nothing.</summary>
    public bool ShowPanel => !NavState.Instance.Collapsed && _active is { Items.Count: > 1 };

    /// <summary>0 when hidden.</summary>
    public GridLength PanelWidth => new(ShowPanel ? 236 : 0);

    public RelayCommand ToggleSidebar { get; }

    /// <summary>
    /// Changed only by Selected, Navigate, Reselect, Go and ShowOutsideMenu.
    /// </summary>
    public object? Section { get => _section; private set => Set(ref _section, value); }

    public string DisplayName => Me.Name;

    /// <summary>
    /// Owner takes precedence. Otherwise the template name is shown, or "Staff" when there is none.
    /// </summary>
    public string RoleText => Me.IsOwner ? "Owner" : Me.Template ?? "Staff";
    public string SignedInAs => $"{Me.Name} ({RoleText})";

    /// <summary>First and last initial, or one for a single-word name.</summary>
    public string Initials
    {
        get
        {
            // Empty entries are dropped, so extra spaces do no harm. For example, "Ada Mary
            // Lovelace" gives "AL", "ada" gives "A", and a blank name gives "?".
            var parts = Me.Name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return parts.Length switch
            {
                0 => "?",
                1 => parts[0][..1].ToUpperInvariant(),
                _ => $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant(),
            };
        }
    }
    public AsyncCommand SignOut { get; }
    public RelayCommand OpenLicence { get; }
    public RelayCommand OpenAccount { get; }
    public RelayCommand OpenAppSettings { get; }
    public RelayCommand OpenSchoolSettings { get; }
    public RelayCommand OpenSetup { get; }
    public RelayCommand OpenWebsite { get; }

    public RelayCommand LockNow { get; }

    /// <summary>
    /// Created lazily so the constructor can hand it to each group before any other command exists.
    /// </summary>
    public RelayCommand ReselectCommand => _reselect ??= new RelayCommand(Reselect);

    /// <summary>Shell-level message, for example a grace or read-only licence period.</summary>
    public string Banner
    {
        get => _banner;
        // HasBanner is raised only when the text actually changes.
        private set { if (Set(ref _banner, value)) { Raise(nameof(HasBanner)); } }
    }

    public bool HasBanner => _banner.Length > 0;

    /// <summary>When read-only, the current page is covered.</summary>
    public bool BannerBlocks
    {
        get => _bannerBlocks;
        private set => Set(ref _bannerBlocks, value);
    }

    /// <summary>Covers the shell; the session and any unsaved page survive underneath.</summary>
    public bool IsLocked
    {
        get => _locked;
        private set { if (Set(ref _locked, value)) { Raise(nameof(IsUnlocked)); } }
    }

    public bool IsUnlocked => !_locked;

    public string UnlockPassword
    {
        get => _unlockPassword;
        set => Set(ref _unlockPassword, value);
    }

    public string UnlockError
    {
        get => _unlockError;
        private set { if (Set(ref _unlockError, value)) { Raise(nameof(HasUnlockError)); } }
    }

    public bool HasUnlockError => _unlockError.Length > 0;
    public AsyncCommand Unlock { get; }

    /// <summary>Manual lock or automatic idle lock - clear results, keep your place.</summary>
    public void Lock()
    {
        // A second Lock while already locked does nothing. The menu, search results, typed
        // password and error are cleared before the cover shows, and the page stays in memory
        // underneath.
        if (IsLocked)
        {
            return;
        }

        // Nothing should be behind the cover.
        UserMenuOpen = false;
        Search.Clear.Execute(null);
        UnlockPassword = "";
        UnlockError = "";
        IsLocked = true;

        // The logout request is not awaited, so the shell locks straight away whatever the server
        // answers.
        _ = Api.PostAsync("/lite/auth/logout");
    }

    private async Task UnlockAsync()
    {
        UnlockError = "";
        // Signs in again with the stored username. Both failure and success clear the typed
        // password.
        var result = await Api.PostAsync(
            "/lite/auth/login", new { username = Me.Username, password = UnlockPassword }
        );
        if (!result.Ok)
        {
            UnlockPassword = "";
            // A 400 or 401 is treated as a wrong password; any other failure shows the server's
            // problem text.
            UnlockError = result.Status is 400 or 401
                ? "That password is not right. Try again."
                : result.Problems;
            return;
        }
        UnlockPassword = "";
        // Resetting idle time stops the next timer tick from locking again at once.
        IdleMonitor.Touch();
        IsLocked = false;

        // The licence may have changed while locked.
        await RefreshBannerAsync();
    }

    private void CheckIdle()
    {
        // A value of zero or less turns off automatic locking. For example, with 10 minutes and 10
        // minutes 3 seconds of idle time, the next tick locks.
        var minutes = DesktopSettings.Current.AutoLockMinutes;
        if (IsLocked || minutes <= 0)
        {
            return;
        }
        if (IdleMonitor.IdleFor >= TimeSpan.FromMinutes(minutes))
        {
            Lock();
        }
    }

    private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
    {
        // Only a Windows lock is acted on. Unlocking Windows does not unlock the shell, so the
        // password is still needed.
        if (e.Reason == SessionSwitchReason.SessionLock)
        {
            Ui.Run(Lock);
        }
    }

    public void Dispose()
    {
        // SystemEvents is static, so without removing the handler it keeps this view model alive
        // and can still lock it.
        _idleTimer.Stop();
        SystemEvents.SessionSwitch -= OnSessionSwitch;
    }

    /// <summary>
    /// Shows a deeper page under the current item without changing _selected or _root, so Reselect
    /// can return to the item's first page.
    /// </summary>
    public void Navigate(object section)
    {
        Section = section;
        Record();
    }

    /// <summary>Opens the page with this title, if there is one.</summary>
    public void Select(string title)
    {
        // An unknown title assigns the current page again, which the setter ignores.
        Selected = Items.FirstOrDefault(i => i.Title == title) ?? Selected;
    }

    /// <summary>Choosing the current page again puts it back to where it opened.</summary>
    public void Reselect()
    {
        // Does nothing when already on the root page or when there is no root, as after
        // ShowOutsideMenu.
        if (_root is not null && Section != _root)
        {
            Section = _root;
            Record();
        }
    }

    private void ShowAccount() => Select("Account settings");

    /// <summary>Replaces the page area with an outside page, without a sidebar item.</summary>
    public void ShowOutsideMenu(object? page)
    {
        // Clearing the fields directly means that picking any sidebar item later, even the
        // previous one, counts as a change and creates a fresh page.
        _selected = null;
        _root = null;
        foreach (var g in Groups)
        {
            g.SetSelected(null);
        }
        Raise(nameof(Selected));
        Section = page;
        Record();
    }

    /// <summary>Updates the banner from the licence status.</summary>
    public async Task RefreshBannerAsync()
    {
        // An unreadable reply or an Active licence clears the banner. Any other state shows the
        // server's message, and the page is covered when writing is not allowed.
        var result = await Api.GetAsync("/lite/licence");
        var state = result.As<LicenceInfo>();
        if (state is null || state.State == "Active")
        {
            Banner = "";
            BannerBlocks = false;
            return;
        }
        Banner = state.Message;
        BannerBlocks = !state.CanWrite;
    }

    public SetupGuideViewModel? SetupPage
    {
        get => _setupPage;
        private set { if (Set(ref _setupPage, value)) { Raise(nameof(ShowSetup)); } }
    }
    public bool ShowSetup => _setupPage is not null;

    /// <summary>
    /// Starts true, so no pending hint shows until a check finds something missing.
    /// </summary>
    private bool _setupDone = true;

    /// <summary>Whether anything is still missing, so the sidebar can say so.</summary>
    public bool SetupDone
    {
        get => _setupDone;
        private set { if (Set(ref _setupDone, value)) { Raise(nameof(SetupPending)); } }
    }

    public bool SetupPending => !_setupDone;

    private void OpenSetupGuide()
    {
        // Only one guide is created; calling again while it is open does nothing.
        if (SetupPage is null)
        {
            SetupPage = new SetupGuideViewModel(this, CloseSetup);
        }
    }

    private void CloseSetup()
    {
        // Clearing _selected makes Select("Home") count as a change even when Home was already
        // chosen, so a fresh Home page is created. The setup state is then checked again.
        SetupPage = null;
        _selected = null;
        Select("Home");
        _ = RefreshSetupAsync();
    }

    /// <summary>
    /// Answers "is there anything set yet?", counting whatever comes back empty as
    /// work left to do.
    /// </summary>
    /// <remarks>
    /// Conservative on failure: a list we could not read leaves the state as it was.
    /// The guide opens by itself only when asked to, when no academic year exists yet
    /// and the user may manage academics.
    /// </remarks>
    public async Task RefreshSetupAsync(bool openIfFresh = false)
    {
        string School(string path) => $"/school/{Me.SchoolId}{path}";

        // The three requests run one after another. If any one fails, the method returns and
        // SetupDone keeps its old value.
        var years = await Api.GetAsync(School("/academic-years/select"));
        var grading = await Api.GetAsync(School("/grading-systems"));
        var subjects = await Api.GetAsync(School("/subjects/select"));
        if (!years.Ok || !grading.Ok || !subjects.Ok)
        {
            return;
        }

        var hasYear = J.Items(years.Data).Any();
        // Setup counts as done only when all three replies contain at least one item.
        SetupDone = hasYear
            && J.Items(grading.Data).Any()
            && J.Items(subjects.Data).Any();

        // The guide opens by itself only when it was asked to, no academic year exists, the user
        // may manage academics and the shell is not locked.
        if (!openIfFresh || hasYear || !Me.Can("academics.manage") || IsLocked)
        {
            return;
        }
        OpenSetupGuide();
    }
}

/// <summary>
/// A labelled figure with the command that opens it. ToString gives "Label: Value", for example
/// "Students: 120".
/// </summary>
public sealed record StatCard(string Label, string Value, string Glyph, ICommand Open)
{
    public override string ToString() => Label + ": " + Value;
}

/// <summary>
/// A line of text with a button caption and the command that button runs.
/// </summary>
public sealed record AttentionItem(string Text, string Button, ICommand Command);

/// <summary>
/// ToString returns just the title.
/// </summary>
public sealed record QuickAction(string Title, string Glyph, ICommand Command)
{
    public override string ToString() => Title;
}

/// <summary>
/// Three display strings for one line of recent activity.
/// </summary>
public sealed record RecentLine(string Title, string Detail, string Amount);

/// <summary>
/// One bar with its label and value text. ToString gives "Label: Value", and Height is kept as a
/// separate number.
/// </summary>
public sealed record Bar(string Label, string Value, double Height)
{
    public override string ToString() => Label + ": " + Value;
}
