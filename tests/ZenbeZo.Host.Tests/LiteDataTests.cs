/*
 * Drives the host's backup, restore, audit, fee-audit, fee-check, file and template endpoints
 * through the Owner's signed-in client from the shared collection fixture. All these tests share
 * one store, so a test that damages a row puts it back in a finally block. The restore test takes
 * its own backup just before the change it then expects to lose. Direct store edits go through the
 * fixture's Store helper, which saves after the work runs, so the host sees them on its next
 * request.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace ZenbeZo.Host.Tests;

/// <summary>Backups, the audit trail, the fee checks, files and templates.</summary>
[Collection("lite school")]
public class LiteDataTests(LiteSchool school)
{
    private HttpClient Owner => school.Owner;

    /// <summary>
    /// Asks the status endpoint where backups go, so the tests place their backup files in the
    /// folder the host offers rather than one they choose.
    /// </summary>
    private async Task<string> BackupFolderAsync() =>
        (await Owner.GetFromJsonAsync<JsonElement>("/lite/backup/status")).Str("folder");

    [Fact]
    public async Task A_backup_goes_into_the_apps_own_Backups_folder_the_status_offers()
    {
        var folder = await BackupFolderAsync();
        // The offered folder is the Backups subfolder of the app's store folder.
        Assert.Equal(Path.Combine(school.App.StoreFolder, "Backups"), folder);
        // As on a fresh store, where nothing has made the folder yet.
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, recursive: true);
        }
        // The target lies inside the folder just removed, so the backup call itself has to bring
        // the Backups folder into being.
        var target = Path.Combine(folder, "Akwaaba 2026.pexikobackup");

        var made = await Owner.PostAsJsonAsync("/lite/backup", new { path = target }).OkAsync();

        // The reported size must equal the length of the file written to disk.
        Assert.Equal(new FileInfo(target).Length, made.GetProperty("sizeBytes").GetInt64());
        using (var zip = ZipFile.OpenRead(target))
        {
            // Assert.Subset takes the superset first: the archive may hold more entries, but it
            // must contain the database, the key file and the manifest.
            Assert.Subset(zip.Entries.Select(e => e.FullName).ToHashSet(), new HashSet<string> { "zenbezo.db", "zenbezo.keys", "manifest.json" });
        }
        var status = await Owner.GetFromJsonAsync<JsonElement>("/lite/backup/status");
        // The status's last backup time is the creation time the backup call returned.
        Assert.Equal(made.GetProperty("createdAt").GetDateTimeOffset(), status.GetProperty("lastBackup").GetDateTimeOffset());
        // The audit lists newest first, so take=1 gives the entry this backup just wrote.
        Assert.Equal("backup.created", (await Owner.GetFromJsonAsync<JsonElement>("/lite/audit?take=1"))[0].Str("action"));

        // Unlike the Backups folder, a missing subfolder is not made: the call is refused with 400
        // and a message for the user.
        var missing = await Owner.PostAsJsonAsync("/lite/backup", new { path = Path.Combine(folder, "no-such-folder", "x.pexikobackup") })
            .RefusedAsync(HttpStatusCode.BadRequest);
        Assert.Contains("That folder does not exist.", missing);
    }

    [Fact]
    public async Task A_restore_from_the_Backups_folder_locks_the_app_and_brings_back_the_data_as_it_was()
    {
        var backup = Path.Combine(await BackupFolderAsync(), "before-change.pexikobackup");
        await Owner.PostAsJsonAsync("/lite/backup", new { path = backup }).OkAsync();
        // A fee category made after the backup, whose absence after the restore shows the data
        // went back.
        var later = await Owner.PostAsJsonAsync(school.School("fee-categories"), new { name = "Made after the backup" }).OkAsync();

        var restored = await Owner.PostAsJsonAsync("/lite/restore", new { path = backup }).OkAsync();

        // Restoring locks the app. The result and the app status both say so, and other endpoints
        // answer 503 until it is unlocked.
        Assert.Equal("Locked", restored.Str("result"));
        Assert.Equal("Locked", (await Owner.GetFromJsonAsync<JsonElement>("/lite/status")).Str("status"));
        await Owner.GetAsync("/lite/users").RefusedAsync(HttpStatusCode.ServiceUnavailable);
        // The recovery key returned by first-run setup unlocks the app, and the Owner then signs
        // in again before any school read.
        await Owner.PostAsJsonAsync("/lite/unlock", new { recoveryKey = school.Setup.Str("recoveryKey") }).OkAsync();
        await school.SignInOwnerAsync();
        // The category made after the backup is gone, while a class from before it is still there.
        await Owner.GetAsync(school.School($"fee-categories/{later.Str("id")}")).RefusedAsync(HttpStatusCode.NotFound);
        Assert.Equal("Basic 1", (await Owner.GetFromJsonAsync<JsonElement>(school.School($"classes/{school.Basic1}"))).Str("className"));
        // The store in use before the restore is kept in a before-restore-* folder beside the
        // backup, holding its own database file.
        Assert.Contains(Directory.GetDirectories(Path.GetDirectoryName(backup)!, "before-restore-*"),
            parked => File.Exists(Path.Combine(parked, "zenbezo.db")));
    }

    [Fact]
    public async Task The_audit_log_lists_actions_newest_first_and_its_chain_shows_a_changed_row()
    {
        // Making a user is audited, so it becomes the newest entry.
        await school.NewUserAsync("audited", "Storekeeper");

        var newest = (await Owner.GetFromJsonAsync<JsonElement>("/lite/audit?take=1"))[0];
        Assert.Equal("user.created", newest.Str("action"));
        // The actor is the Owner created at setup.
        Assert.Equal("Ama Owusu", newest.Str("actorName"));
        Assert.Contains("\"audited\" was created as Storekeeper", newest.Str("detail"));
        // The chain check and the security status must count the same number of entries.
        var verify = await Owner.GetFromJsonAsync<JsonElement>("/lite/audit/verify");
        Assert.True(verify.GetProperty("intact").GetBoolean());
        var security = await Owner.GetFromJsonAsync<JsonElement>("/lite/security/status");
        Assert.Equal(verify.GetProperty("entries").GetInt64(), security.GetProperty("auditEntries").GetInt64());
        Assert.Equal(1, security.GetProperty("activeOwners").GetInt32());

        var sequence = newest.GetProperty("sequence").GetInt64();
        // Rewriting one entry's detail in the store, without going through the host, breaks the
        // chain at that entry's sequence number.
        var detail = school.Store(db => db.LiteAuditEntries.Single(a => a.Sequence == sequence).Detail = "Nothing happened here.");
        try
        {
            var broken = await Owner.GetFromJsonAsync<JsonElement>("/lite/audit/verify");
            Assert.False(broken.GetProperty("intact").GetBoolean());
            Assert.Equal(sequence, broken.GetProperty("brokenAtSequence").GetInt64());
        }
        finally
        {
            // Putting the detail back leaves the chain intact for the other tests on this store.
            school.Store(db => db.LiteAuditEntries.Single(a => a.Sequence == sequence).Detail = newest.Str("detail"));
        }
    }

    [Fact]
    public async Task The_fee_audit_names_who_billed_and_took_a_payment_in_cedis()
    {
        var classId = await school.NewClassAsync("Fee audit class");
        await school.NewStudentAsync(classId, "Adwoa");
        // One student in the class gives a single bill of 500.
        var bill = (await school.BillsAsync(await school.NewFeeAsync(classId, "Audit fee", 500m))).Single();
        await Owner.PostAsJsonAsync(school.School("payments"), new { studentBillId = bill.Str("id"), amountPaid = 120.50m, method = "Cash" }).OkAsync();

        var audit = await Owner.GetFromJsonAsync<JsonElement>("/lite/fees/audit");

        var rows = audit.GetProperty("entries").EnumerateArray().Where(e => e.Str("billNumber") == bill.Str("billNumber"))
            .Select(e => $"{e.Str("action")} {e.GetProperty("amount").GetDecimal()} {e.Str("actor")} {e.Str("student")}");
        // Newest first: the payment is listed above the bill it was taken against, each naming the
        // same actor and student.
        Assert.Equal(new[] { "PaymentRecorded 120.5 Ama Owusu Adwoa Mensah", "BillGenerated 500 Ama Owusu Adwoa Mensah" }, rows);
    }

    [Fact]
    public async Task Fee_checks_pass_a_sound_bill_and_find_one_whose_paid_figure_disagrees_with_its_payments()
    {
        var classId = await school.NewClassAsync("Fee check class");
        await school.NewStudentAsync(classId, "Akosua");
        var bill = (await school.BillsAsync(await school.NewFeeAsync(classId, "Checked fee", 300m))).Single();
        await Owner.PostAsJsonAsync(school.School("payments"), new { studentBillId = bill.Str("id"), amountPaid = 100m, method = "Cash" }).OkAsync();
        async Task<List<JsonElement>> FindingsAsync() =>
            (await Owner.GetFromJsonAsync<JsonElement>("/lite/fees/checks")).GetProperty("findings").EnumerateArray()
                .Where(f => f.Str("billNumber") == bill.Str("billNumber")).ToList();
        // A bill whose paid figure matches its one payment yields no finding.
        Assert.Empty(await FindingsAsync());

        // A bill row damaged in the store: it says 150.00 was paid where its payments add up to 100.00.
        var billId = bill.GetProperty("id").GetGuid();
        // The store keeps the paid figure in hundredths, so 15000 is the GHS 150.00 the message
        // quotes, against 100.00 of payments.
        school.Store(db => db.StudentBills.Single(b => b.Id == billId).AmountPaid = 15000);

        var finding = Assert.Single(await FindingsAsync(), f => f.Str("kind") == "paid-does-not-match-payments");
        Assert.Equal("problem", finding.Str("severity"));
        Assert.Equal("The bill says GHS 150.00 was paid, but its payments add up to GHS 100.00.", finding.Str("message"));
    }

    [Fact]
    public async Task A_student_photo_is_sealed_on_disk_and_served_back_through_its_file_link()
    {
        var student = await school.NewStudentAsync(school.Basic2, "Photo", LiteSchool.Photo);

        var link = student.Str("imageUrl");
        // The link is a files path ending in a 36-character id of hex digits and dashes.
        Assert.Matches("^/lite/files/[0-9a-f-]{36}$", link);
        using var photo = await Owner.GetAsync(link);

        Assert.Equal(HttpStatusCode.OK, photo.StatusCode);
        Assert.Equal("image/png", photo.Content.Headers.ContentType!.MediaType);
        Assert.Equal(LiteSchool.Photo, await photo.Content.ReadAsByteArrayAsync());
        var servedFrom = photo.RequestMessage!.RequestUri!.AbsolutePath;
        // The client followed the link to another path, the one that names the stored file.
        Assert.NotEqual(link, servedFrom);
        // The last path segment, unescaped, is the file's name under the store's files folder.
        var key = Uri.UnescapeDataString(servedFrom["/lite/files/".Length..]);
        var sealedFile = await File.ReadAllBytesAsync(Path.Combine(school.App.StoreFolder, "files", key));
        // The bytes on disk differ from the PNG, while the bytes served back match it.
        Assert.NotEqual(LiteSchool.Photo, sealedFile);
    }

    [Fact]
    public async Task Templates_offer_the_roles_grading_systems_and_subjects_to_start_from()
    {
        var roles = await Owner.GetFromJsonAsync<JsonElement>("/lite/templates");
        Assert.True(roles.EnumerateArray().Single(r => r.Str("name") == "Owner").GetProperty("isOwner").GetBoolean());
        // The role's permission keys come back as one text, which must include attendance marking.
        Assert.Contains("attendance.mark", roles.EnumerateArray().Single(r => r.Str("name") == "Class teacher").Str("keys"));

        var grading = (await Owner.GetFromJsonAsync<JsonElement>("/lite/grading-templates")).EnumerateArray().Single(t => t.Str("name") == "BECE Grading");
        // The BECE grading template carries nine scales.
        Assert.Equal(9, grading.GetProperty("scales").GetArrayLength());
        var subjects = await Owner.GetFromJsonAsync<JsonElement>("/setup/subjects");
        Assert.Equal("Science", subjects.EnumerateArray().Single(s => s.Str("id") == "c0000000-0000-0000-0000-000000000003").Str("name"));
        var setupGrading = await Owner.GetFromJsonAsync<JsonElement>("/setup/grading");
        // The grading chosen in setup step two is the school's default.
        Assert.True(setupGrading.EnumerateArray().Single(t => t.GetProperty("id").GetGuid() == LiteSchool.BeceTemplate).GetProperty("isDefault").GetBoolean());
    }
}
