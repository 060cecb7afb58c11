/*
 * Builds the settings screen: choosing the auto-lock delay, backing up and restoring the school's
 * data, checking for updates and uninstalling. The constructor fixes the permission flags and
 * commands, then starts LoadAsync without waiting, which later fills Version, DataFolder and
 * LastBackup from two status calls. Backup and restore go through file dialogs and then POST the
 * chosen path to the local API. Notice and Error carry the outcome of each action, and every
 * non-empty Notice is also posted to NotificationCenter.
 */
using System.Globalization;
using System.IO;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using ZenbeZo.Desktop.Infrastructure;
using ZenbeZo.Desktop.Views;

namespace ZenbeZo.Desktop.ViewModels;

public sealed class AppSettingsViewModel : ScreenViewModel
{
    /// <summary>
    /// A file dialog filter in "description|pattern" form, used by both the save and the pick
    /// dialog so backups are written and read with the same extension.
    /// </summary>
    private const string BackupFilter = "ZenbeZo backup (*.pexikobackup)|*.pexikobackup";
    private readonly MainViewModel _main;
    private Option _autoLock;
    private string _notice = "";
    /// <summary>
    /// Shown until LoadAsync replaces it, or blanked when the user lacks the backup permission or
    /// the status call fails.
    /// </summary>
    private string _lastBackup = "Checking...";
    private string _dataFolder = "";
    private string _version = "";

    public AppSettingsViewModel(MainViewModel main)
    {
        _main = main;

        // Each Id is a minute count as invariant text, and "0" means never; the AutoLock setter
        // parses the Id back into an int.
        AutoLockChoices = new[]
        {
            new Option("0", "Never"),
            new Option("1", "After 1 minute"),
            new Option("5", "After 5 minutes"),
            new Option("10", "After 10 minutes"),
            new Option("15", "After 15 minutes"),
            new Option("30", "After 30 minutes"),
        };
        // The saved minutes are matched as invariant text, so a stored value that is not offered,
        // such as 7, falls back to index 2, the 5-minute choice. That fallback is only shown; it
        // is not saved until the user picks a choice.
        var saved = DesktopSettings.Current.AutoLockMinutes.ToString(CultureInfo.InvariantCulture);
        _autoLock = AutoLockChoices.FirstOrDefault(o => o.Id == saved) ?? AutoLockChoices[2];

        // The permissions are read once here, so these flags and every command or property built
        // on them stay fixed for the life of the screen.
        CanBackup = main.Me.Can("data.backup");
        CanRestore = main.Me.Can("data.restore");
        LockNow = main.LockNow;
        OpenWebsite = main.OpenWebsite;

        // The can-execute checks read UpdateService each time they are queried, so the buttons
        // follow the update state rather than a copy taken here.
        CheckForUpdates = new AsyncCommand(UpdateService.Current.CheckAsync, () => UpdateService.Current.CanCheck);
        RestartToUpdate = new RelayCommand(UpdateService.Current.RestartToUpdate, () => UpdateService.Current.IsReady);

        BackUp = new AsyncCommand(BackUpAsync, () => CanBackup);
        Restore = new AsyncCommand(RestoreAsync, () => CanRestore);
        // Disabled until LoadAsync fills DataFolder, which only happens for users who may back up
        // and when the backup status call succeeds.
        ShowDataFolder = new RelayCommand(() => Platform.Current.ShowFolder(DataFolder), () => DataFolder.Length > 0);

        Uninstall = new RelayCommand(UninstallApp);

        // Not awaited: the constructor returns at once and the loaded values reach the view later
        // through their property change notifications.
        _ = LoadAsync();
    }

    /// <summary>The ways of leaving this computer the screen can lock itself after.</summary>
    public IReadOnlyList<Option> AutoLockChoices { get; }

    public Option AutoLock
    {
        get => _autoLock;
        set
        {
            // Ignores null and a choice equal to the current one, so reselecting an option neither
            // saves nor repeats the notice.
            if (value == null || !Set(ref _autoLock, value)) return;
            DesktopSettings.Current.AutoLockMinutes = int.Parse(value.Id, CultureInfo.InvariantCulture);
            DesktopSettings.Current.Save();
            // For the Id "10" this gives "The screen will lock after 10 minutes without use."
            Notice = value.Id == "0"
                ? "The screen will not lock by itself."
                : "The screen will lock " + value.Name.ToLowerInvariant() + " without use.";
        }
    }

    public bool CanBackup { get; }
    public bool CanRestore { get; }
    public bool CanEitherBackupOrRestore => CanBackup || CanRestore;

    public string LastBackup
    {
        get => _lastBackup;
        private set => Set(ref _lastBackup, value);
    }

    public string DataFolder
    {
        get => _dataFolder;
        private set
        {
            // HasDataFolder and KeptText are computed from _dataFolder, so they are raised by hand
            // whenever it changes.
            if (!Set(ref _dataFolder, value)) return;
            Raise(nameof(HasDataFolder));
            Raise(nameof(KeptText));
        }
    }

    public bool HasDataFolder => _dataFolder.Length > 0;
    /// <summary>
    /// The uninstall section is shown only to users who hold the backup permission.
    /// </summary>
    public bool ShowUninstall => CanBackup;
    public bool CanUninstallHere => Platform.Current.CanUninstall;
    public bool NeedsManualUninstall => !CanUninstallHere;
    public string UninstallSteps => Platform.Current.UninstallSteps;
    public string KeptText => "Uninstalling removes the app from this computer. It does not delete your school's data. "
        + "Your records stay in " + FolderText + ", so if you install ZenbeZo again on this computer, everything is still there.";
    public string DeleteText => "To delete the data as well, close ZenbeZo and delete that folder yourself. Renvovex cannot do this for you, and it cannot be undone. "
        + "If you delete it and install the app again, you start from nothing: every student, class, fee, mark, payment and setting has to be added again, and you will need to enter your licence key again. "
        + "The only way back is a backup, which needs your recovery key. Make a backup first and keep it, with the recovery key, somewhere safe.";

    /// <summary>
    /// Wording used while the folder is unknown, before loading ends or when the status call gave
    /// nothing.
    /// </summary>
    private string FolderText => _dataFolder.Length > 0 ? _dataFolder : "the ZenbeZo data folder on this computer";

    public RelayCommand ShowDataFolder { get; }
    public RelayCommand Uninstall { get; }

    private void UninstallApp()
    {
        // Nothing happens unless the user confirms; the message names the data folder so they know
        // their data stays.
        var ok = Dialogs.Confirm("Uninstall ZenbeZo?",
            "ZenbeZo will close and be removed from this computer. Your school's data is not deleted: it stays in "
            + FolderText + ", and installing the app again later picks it up.\n\n"
            + "Have you made a recent backup? You can cancel now and back up first.",
            "Uninstall", true);
        if (!ok) return;
        Platform.Current.StartUninstall();
    }

    public string Version
    {
        get => _version;
        private set => Set(ref _version, value);
    }

    public string Notice
    {
        get => _notice;
        private set
        {
            // When Set returns false the text is unchanged and no toast is posted, which is why
            // BackUpAsync and RestoreAsync clear Notice first so a repeated message shows again.
            if (!Set(ref _notice, value)) return;
            Raise(nameof(HasNotice));
            if (value.Length > 0) NotificationCenter.Instance.Success(value);
        }
    }

    public bool HasNotice => _notice.Length > 0;
    public RelayCommand LockNow { get; }
    public RelayCommand OpenWebsite { get; }

    public UpdateService Updates => UpdateService.Current;
    public AsyncCommand CheckForUpdates { get; }
    public RelayCommand RestartToUpdate { get; }

    public AsyncCommand BackUp { get; }
    public AsyncCommand Restore { get; }

    private async Task LoadAsync()
    {
        // The version is fetched for every user; a missing or unreadable status leaves it empty.
        var status = await _main.Api.GetAsync("/lite/status");
        var s = status.As<StatusInfo>();
        Version = s?.Version ?? "";

        // Users without the backup permission never query the backup status, so DataFolder stays
        // empty and LastBackup is blank.
        if (!CanBackup)
        {
            LastBackup = "";
            return;
        }

        var backup = await _main.Api.GetAsync("/lite/backup/status");
        if (!backup.Ok)
        {
            LastBackup = "";
            return;
        }
        DataFolder = J.Str(backup.Data, "root");

        var raw = J.Str(backup.Data, "lastBackup");
        // A parsable timestamp is shown in local time with the "f" pattern (long date, short time)
        // of the current culture; a missing or unparsable value is read as no backup yet.
        LastBackup = DateTimeOffset.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.None, out var at)
            ? $"Last backup: {at.ToLocalTime():f}."
            : "No backup has been made yet.";
    }

    private async Task BackUpAsync()
    {
        // Clearing both drops messages left by an earlier action.
        Error = "";
        Notice = "";

        // Characters that are not allowed in file names are removed from the school name, so "A/B
        // School" becomes "AB School", and today's date is added in yyyy-MM-dd form as the default
        // name.
        var school = new string(_main.Brand.DisplayName.Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());
        var target = FileSaver.ChooseSavePath(BackupFilter, $"ZenbeZo {school} {DateTime.Today:yyyy-MM-dd}.pexikobackup",
            "Save a backup of the school's data");
        // A null path means the dialog was cancelled.
        if (target == null) return;

        Notice = "Making the backup. This can take a minute.";
        var result = await _main.Api.PostAsync("/lite/backup", new { path = target });
        if (!result.Ok)
        {
            Notice = "";
            Error = result.Problems;
            return;
        }

        // Bytes become megabytes by dividing twice by 1024, so 5,242,880 bytes shows as "5.0 MB".
        var mb = J.Dec(result.Data, "sizeBytes") / 1024m / 1024m;
        Notice = $"The backup ({mb:0.0} MB) was saved to {target}. Keep it somewhere safe, away from this computer, and keep the recovery key with it.";
        // Reloads the status so LastBackup shows the backup just made.
        await LoadAsync();
    }

    private async Task RestoreAsync()
    {
        Error = "";
        Notice = "";

        // The user confirms before the file dialog opens, and cancelling either step leaves the
        // data untouched.
        var ok = Dialogs.Confirm("Restore from a backup?",
            "This replaces everything in ZenbeZo with what is in the backup: every student, mark, payment and setting. "
            + "Your current data is not lost: it is kept in a safety folder first.\n\n"
            + "ZenbeZo will then lock, and you will need the recovery key of the school the backup came from (the one printed when that school was set up).",
            "Choose a backup");
        if (!ok) return;

        var source = FileSaver.Pick(BackupFilter, "Choose the backup to restore");
        if (source == null) return;

        var result = await _main.Api.PostAsync("/lite/restore", new { path = source });
        if (!result.Ok)
        {
            Error = result.Problems;
            return;
        }

        // After a restore the shell runs its start sequence again, and the confirmation text tells
        // the user to expect the lock and the need for the recovery key.
        await _main.Shell.StartAsync();
    }
}
