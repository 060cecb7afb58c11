/*
 * Exercises, through the school's admin and platform routes on a shared SchoolApp, four jobs that
 * rest on delete rules, inserted child rows and optional request fields. One test deletes a newly
 * created academic year that has a census supplement, a grading system is edited by posting back
 * its own read reply with new scales, grading is set up again from the "Standard" template, and a
 * draft payroll run is recalculated after a raise. The year test must hand the school's current
 * year back to the fixture, because creating a year with IsCurrent true moves the current year
 * away from it.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace RennoRex.Tests;

/// <summary>
/// Jobs that rest on the delete rules, on new child rows being inserted and on optional request fields:
/// deleting a year, editing grading systems and setting grading up again, and recalculating
/// a payroll run.
/// </summary>
public class DeleteRulesAndRequestFieldsTests(SchoolApp app) : IClassFixture<SchoolApp>
{
    /// <summary>
    /// Three scales that replace the two the grading test creates. The bands meet at a 0.01 gap, 0
    /// to 39.99, 40 to 69.99 and 70 to 100, and their Order values run from 1 to 3.
    /// </summary>
    private static readonly object[] NewScales =
    [
        new { Grade = "A", MinScore = 70m, MaxScore = 100m, Remark = "Very good", Order = 1 },
        new { Grade = "B", MinScore = 40m, MaxScore = 69.99m, Remark = "Pass", Order = 2 },
        new { Grade = "F", MinScore = 0m, MaxScore = 39.99m, Remark = "Fail", Order = 3 },
    ];

    [Fact]
    public async Task A_year_with_a_census_supplement_and_no_classes_is_deleted()
    {
        // The year after the current one, so for a current year N the new year is named "N+1/N+2".
        var next = DateTime.UtcNow.Year + 1;
        // IsCurrent true makes this the school's current year. The supplement request that follows
        // names no year, and the test counts on it belonging to this one.
        var yearId = (await SchoolApp.ReadAsync(await app.Admin.PostAsJsonAsync(app.School("academic-years"),
            new { Name = $"{next}/{next + 1}", StartYear = next, EndYear = next + 1, IsCurrent = true }))).GetProperty("id").GetGuid();
        await SchoolApp.ReadAsync(await app.Admin.PutAsJsonAsync(app.School("data-exports/census-supplement"), new { ClassroomCount = 6, ToiletCountBoys = 2, ToiletCountGirls = 2 }));

        // The delete must succeed even though the year still has a census supplement attached.
        await SchoolApp.ReadAsync(await app.Admin.DeleteAsync(app.School($"academic-years/{yearId}")));

        // The fixture's year is made current again for the other tests.
        var year = await SchoolApp.ReadAsync(await app.Admin.GetAsync(app.School($"academic-years/{app.AcademicYearId}")));
        // The update takes the whole record, so the name and both years are sent back as read,
        // with only IsCurrent set.
        await SchoolApp.ReadAsync(await app.Admin.PutAsJsonAsync(app.School($"academic-years/{app.AcademicYearId}"), new
        {
            Name = year.GetProperty("name").GetString(), StartYear = year.GetProperty("startYear").GetInt32(),
            EndYear = year.GetProperty("endYear").GetInt32(), IsCurrent = true,
        }));
        // Checked after the restore, so a failing assertion still leaves the fixture's year
        // current.
        Assert.Equal(HttpStatusCode.NotFound, (await app.Admin.GetAsync(app.School($"academic-years/{yearId}"))).StatusCode);
    }

    [Fact]
    public async Task A_grading_system_is_edited_with_new_scales_sending_back_what_it_read()
    {
        // Made with two scales and no config.
        var id = (await SchoolApp.ReadAsync(await app.Admin.PostAsJsonAsync(app.School("grading-systems"), new
        {
            Name = "Mock exams",
            Scales = new[] { new { Grade = "P", MinScore = 50m, MaxScore = 100m, Order = 1 }, new { Grade = "F", MinScore = 0m, MaxScore = 49.99m, Order = 2 } },
        }))).GetProperty("id").GetGuid();
        // Read as a JsonNode so that the reply can be changed in place and sent back whole.
        var read = JsonNode.Parse((await SchoolApp.ReadAsync(await app.Admin.GetAsync(app.School($"grading-systems/{id}")))).GetRawText())!;
        // The config is missing or null in the read, and it goes back the same way, so the update
        // must accept the optional field left empty.
        Assert.Null(read["config"]);

        // The new scales carry no ids, so the update must insert new child rows rather than match
        // the old P and F rows.
        read["scales"] = JsonSerializer.SerializeToNode(NewScales);
        await SchoolApp.ReadAsync(await app.Admin.PutAsJsonAsync(app.School($"grading-systems/{id}"), read));

        var saved = await SchoolApp.ReadAsync(await app.Admin.GetAsync(app.School($"grading-systems/{id}")));
        // Sorted by order because the reply's array order is not relied on.
        Assert.Equal(["A", "B", "F"], saved.GetProperty("scales").EnumerateArray().OrderBy(s => s.GetProperty("order").GetInt32()).Select(s => s.GetProperty("grade").GetString()));
        // A minimum of 70 for "A" shows that the saved values came from the new scales.
        Assert.Equal(70m, saved.GetProperty("scales").EnumerateArray().Single(s => s.GetProperty("grade").GetString() == "A").GetProperty("minScore").GetDecimal());
    }

    [Fact]
    public async Task Setting_up_grading_again_from_its_template_replaces_the_scales()
    {
        // Single throws unless exactly one platform template is named "Standard".
        var standard = (await SchoolApp.ReadAsync(await app.Platform.GetAsync("/platform/grading-system-templates")))
            .EnumerateArray().Single(t => t.GetProperty("name").GetString() == "Standard");

        // Running the setup step again must replace the existing scales rather than add to them.
        await SchoolApp.ReadAsync(await app.Admin.PostAsJsonAsync(app.School("setup/two/grading"), new { GradingSystemTemplateId = standard.GetProperty("id").GetGuid() }));

        var system = (await SchoolApp.ReadAsync(await app.Admin.GetAsync(app.School("grading-systems"))))
            .EnumerateArray().Single(s => s.GetProperty("name").GetString() == "Standard");
        // Single on the name shows that no second system was made, and a count of 4 shows that the
        // scales were not doubled.
        Assert.Equal(4, system.GetProperty("scales").GetArrayLength());
    }

    [Fact]
    public async Task A_draft_run_recalculated_after_a_raise_pays_the_new_salary_with_PAYE_on_the_default_bands()
    {
        // A new staff member, so the run line looked up below belongs to this test alone.
        var staffId = SchoolApp.Id(await app.AddStaffAsync("Yaw", "Boateng"));
        // Sets the salary in major units, with a bank payout.
        Task<HttpResponseMessage> PaySalary(decimal salary) => app.Admin.PutAsJsonAsync(app.School($"payroll/staff/{staffId}/profile"),
            new { BasicSalaryMajor = salary, PayoutChannel = "BankAccount", BankCode = "GCB", BankAccountNumber = "1234567890" });

        await SchoolApp.ReadAsync(await PaySalary(3000m));
        // The draft run takes the salary as it stands now, which is 3000.
        var run = await SchoolApp.ReadAsync(await app.Admin.PostAsJsonAsync(app.School("payroll/runs"), new { Year = 2026, Month = 10 }));
        // Taxable 3000 - 15 - 150 = 2835: 0% to 490, 5% of 110, 10% of 130, 17.5% of 2105 = 0 + 5.50 + 13.00 + 368.38.
        Assert.Equal(386.88m, Line(run, staffId).GetProperty("payeMajor").GetDecimal());

        // The raise comes after the run is made, so the run still holds 3000 until it is
        // recalculated.
        await SchoolApp.ReadAsync(await PaySalary(5000m));
        var recalculated = await SchoolApp.ReadAsync(await app.Admin.PostAsync(app.School($"payroll/runs/{run.GetProperty("id").GetGuid()}/recalculate"), null));

        // Taxable 5000 - 25 - 250 = 4725: 5.50 + 13.00 + 17.5% of 3166.67 (554.17) + 25% of 828.33 (207.08).
        var line = Line(recalculated, staffId);
        // Gross shows the recalculation read the new salary.
        Assert.Equal(5000m, line.GetProperty("grossMajor").GetDecimal());
        Assert.Equal(779.75m, line.GetProperty("payeMajor").GetDecimal());
        // Net is the gross less both deductions and PAYE: 5000 − 25 − 250 − 779.75 = 3945.25.
        Assert.Equal(3945.25m, line.GetProperty("netPayMajor").GetDecimal());
    }

    /// <summary>
    /// Finds the one line for the staff member; Single throws if there is no such line or more than
    /// one.
    /// </summary>
    private static JsonElement Line(JsonElement run, Guid staffId) =>
        run.GetProperty("lines").EnumerateArray().Single(l => l.GetProperty("staffId").GetGuid() == staffId);
}
