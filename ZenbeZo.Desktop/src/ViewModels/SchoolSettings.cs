/*
 * Builds the school settings page and saves it. Create hands back a page that is still loading,
 * and BuildAsync fills it once the school's profile, report colours and report-card options have
 * been fetched in that order. SaveAsync checks the colours, then sends the profile with any newly
 * picked logo file, then the colours and the position option. It stops at the first failure and
 * refreshes the brand only after everything has saved.
 */
using System.Net.Http;
using System.Text.Json;
using System.Windows.Media;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>
/// The school's own details for Settings: the profile in six fields, plus the report
/// colours and whether the report card shows each student's position. They are kept
/// in three places on the school side, so they are saved one after the other.
/// </summary>
public static class SchoolSettings
{
    /// <summary>
    /// The page is returned at once and shows its busy mark until BuildAsync sets Content or Error
    /// on it.
    /// </summary>
    public static AsyncPageViewModel Create(MainViewModel main)
    {
        var page = new AsyncPageViewModel();
        _ = BuildAsync(main, page);
        return page;
    }

    private static async Task BuildAsync(MainViewModel main, AsyncPageViewModel page)
    {
        var profile = await main.Api.GetAsync($"/school/{main.Me.SchoolId}/profile");
        // Only a failed profile fetch shows an error. If the colour or option fetch fails, those
        // fields start empty or unticked instead.
        if (!profile.Ok) { page.Error = profile.Problems; return; }
        var colors = await main.Api.GetAsync($"/school/{main.Me.SchoolId}/settings");
        var options = await main.Api.GetAsync($"/school/{main.Me.SchoolId}/report-card-settings");

        var fields = IdentityFields(profile.Data, main.Brand.Logo);
        fields.Add(new TextField("PrimaryColor", "Main colour on reports", colors.Ok ? J.Str(colors.Data, "primaryColor") : "")
            { Section = "Reports", Hint = "A colour like #EA580C. Leave it empty for the standard colour." });
        fields.Add(new TextField("SecondaryColor", "Second colour on reports", colors.Ok ? J.Str(colors.Data, "secondaryColor") : "")
            { Section = "Reports", Hint = "A colour like #0F172A." });
        fields.Add(new CheckField("ShowPosition", "Show each student's position in class on the report card",
            options.Ok && J.Bool(options.Data, "showPositionOnReportCard")) { Section = "Reports", Wide = true });

        var form = new FormViewModel("School settings", "", "Save settings", fields,
            f => SaveAsync(main, f));
        // Whether or not the save worked, the user is taken back to Home; the success note appears
        // only when it did.
        page.Content = new FormPageViewModel(form, ok =>
        {
            main.Select("Home");
            if (ok) NotificationCenter.Instance.Success("School settings saved.");
        });
    }

    /// <summary>The identity fields, the picture one first since a school recognises itself by it.</summary>
    public static List<FormField> IdentityFields(JsonElement profile, ImageSource? logo)
    {
        string G(string name) => J.Str(profile, name);
        return new List<FormField>
        {
            new LogoField("Logo", "School logo or emblem", logo) { Section = "Identity", Wide = true },
            new TextField("Name", "School name", G("name")) { Required = true, Section = "Identity" },
            new TextField("Motto", "Motto", G("motto")) { Section = "Identity" },
            new TextField("Address", "Address", G("address")) { Required = true, Section = "Contact details", Wide = true },
            new TextField("Phone", "Phone number", G("phone")) { Required = true, Section = "Contact details", Hint = "10 digits, like 0241234567." },
            new TextField("Email", "Email", G("email")) { Required = true, Section = "Contact details" }
        };
    }

    /// <summary>
    /// Allows a hash sign and exactly six hex digits. For example "#EA580C" passes, while "EA580C"
    /// and "#EA580" do not.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex Hex =
        new("^#[0-9A-Fa-f]{6}$", System.Text.RegularExpressions.RegexOptions.Compiled);

    public static async Task<ApiResult> SaveAsync(MainViewModel main, FormViewModel f)
    {
        var logo = f.Field<LogoField>("Logo");
        // Name and Address are always sent, even when they are empty after trimming. Motto, Phone
        // and Email are sent only when something is written in them.
        var fields = new Dictionary<string, string>
        {
            ["Name"] = f.Field<TextField>("Name").Text.Trim(),
            ["Address"] = f.Field<TextField>("Address").Text.Trim()
        };
        foreach (var optional in new[] { "Motto", "Phone", "Email" })
        {
            var v = f.Field<TextField>(optional).Text.Trim();
            if (v.Length > 0) fields[optional] = v;
        }
        // A form built only from IdentityFields has no PrimaryColor field, so for such a form the
        // colour and position saves are skipped.
        var pickStandard = f.Fields.Any(x => x.Key == "PrimaryColor");
        string primary = "", secondary = "";
        if (pickStandard)
        {
            primary = f.Field<TextField>("PrimaryColor").Text.Trim();
            secondary = f.Field<TextField>("SecondaryColor").Text.Trim();
            // An empty colour passes here; it is sent as null below, which means the standard
            // colour.
            if ((primary.Length > 0 && !Hex.IsMatch(primary)) || (secondary.Length > 0 && !Hex.IsMatch(secondary)))
                return new ApiResult(false, 0, default, null, new[] { "Write a colour like #EA580C: a hash sign and six letters or numbers." });
        }

        var saved = await main.Api.PutFormAsync($"/school/{main.Me.SchoolId}/profile", fields,
            logo.Path is { } file ? new[] { new FilePart("Logo", file) } : null);
        // If the profile is saved but the colours then fail, the profile change stays saved, and
        // the error returned is that of the colour or option save.
        if (!saved.Ok) return saved;

        if (pickStandard)
        {
            var r = await main.Api.PutAsync($"/school/{main.Me.SchoolId}/settings",
                new { primaryColor = primary.Length == 0 ? null : primary, secondaryColor = secondary.Length == 0 ? null : secondary });
            if (!r.Ok) return r;
            var oneLine = await main.Api.PutAsync($"/school/{main.Me.SchoolId}/report-card-settings",
                new { showPositionOnReportCard = f.Field<CheckField>("ShowPosition").Checked });
            if (!oneLine.Ok) return oneLine;
        }
        // Run only after every save has worked, so a new logo or new colours show up in the app.
        // The profile's result is what the caller gets.
        await main.Brand.RefreshAsync(main.Api, main.Me.SchoolId);
        return saved;
    }
}
