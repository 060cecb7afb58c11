using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>The dashboard a signed-in person sees first: a welcome, the school at a glance, and what needs them now.</summary>
public sealed class HomeViewModel : ScreenViewModel
{
	private readonly MainViewModel _main;
	private bool _loaded;
	private int _tab;
	private TimetableViewModel? _timetable;

	/// <summary>How many students, staff, classes and subjects there are.</summary>
	public ObservableCollection<StatCard> People { get; } = new();
	/// <summary>What has been collected and what is still owed.</summary>
	public ObservableCollection<StatCard> Money { get; } = new();

	/// <summary>The things that need this person now.</summary>
	public ObservableCollection<AttentionItem> Attention { get; } = new();

	/// <summary>The shortcuts shown beneath.</summary>
	public ObservableCollection<QuickAction> QuickActions { get; } = new();

	/// <summary>Payments in, most recent first.</summary>
	public ObservableCollection<RecentLine> RecentPayments { get; } = new();

	/// <summary>The most recently added students.</summary>
	public ObservableCollection<RecentLine> RecentStudents { get; } = new();

	/// <summary>A simple bar chart of fees collected this year.</summary>
	public ObservableCollection<Bar> FeeBars { get; } = new();

	public HomeViewModel(MainViewModel main)
	{
		_main = main;
		Charts = new(main);
		MySchedule = new(main);

		// A teacher who can browse the school's timetable sees the whole school's grid. One who cannot
		// is handed only their own lessons, with the same view but just themselves to follow.
		ShowTimetableTab = true;

		// A greeting that matches the hour.
		var hour = DateTime.Now.Hour;
		// Hours 0 to 11 are morning, 12 to 16 afternoon, and 17 to 23 evening.
		var period = hour < 12 ? "Good morning" : hour < 17 ? "Good afternoon" : "Good evening";
		// Only the first word of the name is used, so "Mary Ann Smith" is greeted as "Mary". A
		// name with no non-space characters falls back to the name as it is.
		Greeting = $"{period}, {(main.Me.Name.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? main.Me.Name)}";
		Today = DateTime.Now.ToString("dddd, d MMMM yyyy", System.Globalization.CultureInfo.CurrentCulture);

		setShortcut(main);

		// Each block below adds its cards and warnings in order, so the attention list reads
		// setup, approvals, stock, licence, backup, fee records, then owners. A failed dashboard
		// call sets Error but does not stop the later checks.
		async Task LoadAsync()
		{
			// Setup is refreshed before SetupPending is read, so the nudge reflects the school as
			// it is now, not as it was at sign-in.
			await main.RefreshSetupAsync();
			if (main.SetupPending && main.Me.Can("academics.manage"))
				Attention.Add(new AttentionItem("Finish setting up your school: subjects, grading, the academic year and its terms.", "Open the setup guide", main.OpenSetup));

			var dash = await main.Api.GetAsync(School("/dashboard"));
			if (!dash.Ok) Error = dash.Problems;
			else
			{
				var d = dash.Data;
				// Each card appears only for a person who may open the screen it leads to, so a
				// card's absence never means a count of zero.
				if (main.Me.Can("students.view")) People.Add(new("Students", J.Int(d, "studentCount").ToString("N0"), "\uE716", Go("Students")));
				if (main.Me.Can("staff.view")) People.Add(new("Staff", J.Int(d, "staffCount").ToString("N0"), "\uEE57", Go("Staff")));
				if (main.Me.Can("classes.view")) People.Add(new("Classes", J.Int(d, "classRoomCount").ToString("N0"), "\uE8F1", Go("Classes")));
				if (main.Me.Can("subjects.manage")) People.Add(new("Subjects", J.Int(d, "subjectCount").ToString("N0"), "\uE736", Go("Subjects")));

				if (main.Me.Can("fees.view"))
				{
					Money.Add(new("Fees collected", J.Money(d, "totalCollectedAmount"), "\uE8C7", Go("Payments")));
					Money.Add(new("Fees still owed", J.Money(d, "totalOutstandingAmount"), "\uE7C3", Go("Bills")));
				}
				if (main.Me.Can("expenses.view")) Money.Add(new("Expenses", J.Money(d, "totalExpensesAmount"), "\uE9F9", Go("Expenses")));

				var pendingMarks = J.Int(d, "pendingAssessmentsCount");
				if (pendingMarks > 0 && main.Me.Can("assessments.approve"))
					Attention.Add(new($"{pendingMarks:N0} {(pendingMarks == 1 ? "mark is" : "marks are")} waiting for approval.", "Open marks", Go("Marks")));

				var remarksWaiting = J.Int(d, "pendingRemarksCount");
				if (remarksWaiting > 0 && main.Me.Can("remarks.approve"))
					Attention.Add(new($"{remarksWaiting:N0} {(remarksWaiting == 1 ? "remark is" : "remarks are")} waiting for approval.", "Open remarks", Go("Remarks")));

				var low = J.Int(d, "lowStockInventoryCount");
				if (low > 0 && main.Me.Can("inventory.view"))
					Attention.Add(new($"{low:N0} stock {(low == 1 ? "item is" : "items are")} running low.", "Open stock", Go("Stock")));

				// A missing or non-array value leaves the list empty, and only the first six
				// entries are shown.
				if (main.Me.Can("fees.view") && d.TryGetProperty("recentPayments", out var payments) && payments.ValueKind == JsonValueKind.Array)
					foreach (var p in payments.EnumerateArray().Take(6))
						RecentPayments.Add(new(J.Str(p, "studentName"), $"{J.Str(p, "billNumber")}, {J.Str(p, "method")}, {J.Date(p, "paymentDate")}", J.Money(p, "amountPaid")));

				if (main.Me.Can("students.view") && d.TryGetProperty("recentStudents", out var students) && students.ValueKind == JsonValueKind.Array)
					foreach (var s in students.EnumerateArray().Take(6))
						RecentStudents.Add(new(J.Str(s, "firstName") + " " + J.Str(s, "lastName"), J.Str(s, "className"), J.Date(s, "createdAt")));
			}

			// The licence gets its own warning when it needs one, beside the school's own nudges.
			var licence = (await main.Api.GetAsync("/lite/licence")).As<LicenceInfo>();
			// Any other state, or a licence that could not be read, raises no warning.
			if (licence is not null && licence.State is "Trial" or "Grace" or "ReadOnly" or "Expiring" or "Invalid")
				Attention.Add(new(licence.Message, "Open licence", Go("Licence")));

			// A school with no backup, or only an old one, is told so; only people who may back up are asked.
			if (main.Me.Can("data.backup"))
			{
				var status = await main.Api.GetAsync("/lite/backup/status");
				if (status.Ok)
				{
					// A missing, non-string or unparseable value is treated the same as no backup
					// at all.
					DateTimeOffset? last = status.Data.TryGetProperty("lastBackup", out var at)
						&& at.ValueKind == JsonValueKind.String && DateTimeOffset.TryParse(at.GetString(), out var t) ? t : null;
					if (last is null)
						Attention.Add(new("Your school's data has not been backed up yet. Keep a copy on a flash drive in case this computer fails.", "Back up now", main.OpenAppSettings));
					else if (DateTimeOffset.Now - last.Value > TimeSpan.FromDays(14))
						Attention.Add(new($"The last backup was on {last.Value.ToLocalTime():d}. A fresh copy keeps your newest work safe.", "Back up now", main.OpenAppSettings));
				}
			}

			if (main.Me.Can("fees.view"))
			{
				var checks = await main.Api.GetAsync("/lite/fees/checks");
				if (checks.Ok)
				{
					var bad = J.Int(checks.Data, "count");
					if (bad > 0) Attention.Add(new($"{bad:N0} fee {(bad == 1 ? "record does" : "records do")} not add up (a bill and its payments disagree). Look before the books are closed.", "Open fee checks", Go("Fee checks")));
				}
			}

			// Who can manage this school. Two Owners is the rule that keeps the school from being locked
			// out by one absence, and the activity log telling the truth is what makes it accountable.
			if (main.Me.Can("users.manage"))
			{
				var security = (await main.Api.GetAsync("/lite/security/status")).As<SecurityInfo>();
				if (security is not null)
				{
					if (!security.HasSecondOwner)
						Attention.Add(new("Only one Owner can manage this school. Add a second Owner, so the school is never locked out if one person is away.", "Open people", Go("People")));
					if (!security.AuditIntact)
						Attention.Add(new($"The activity log has been changed outside the app (it breaks at line {security.AuditBrokenAt}).", "Open activity log", Go("Activity log")));
				}
			}

			// The Has* flags are computed from the collections and raise nothing on their own, so
			// they are raised once here after every list is filled.
			Loaded = true;
			Raise("HasAttention"); Raise("HasPayments"); Raise("HasStudents"); Raise("HasBars"); Raise("HasQuickActions");
		}

		// This runs before loading starts, so the shortcuts are shown at once and never wait on
		// the server.
		void setShortcut(MainViewModel m)
		{
			// Only the things this person can do at all. A clerk is not shown a shortcut to pay a pay run.
			if (m.Me.Can("students.manage")) QuickActions.Add(new("Add a student", "\uE8FA", Go("Students")));
			if (m.Me.Can("attendance.mark")) QuickActions.Add(new("Mark attendance", "\uE71D", Go("Attendance")));
			if (m.Me.Can("assessments.add")) QuickActions.Add(new("Enter marks", "\uE70F", Go("Marks")));
			if (m.Me.Can("fees.manage")) QuickActions.Add(new("Record a payment", "\uE8C7", Go("Bills")));
			if (m.Me.Can("payroll.manage")) QuickActions.Add(new("Start a pay run", "\uE825", Go("Pay runs")));
			if (m.Me.Can("inventory.manage") || m.Me.Can("inventory.disperse")) QuickActions.Add(new("Issue stock", "\uE7B8", Go("Stock")));
		}

		// Each card gets its own command, which selects the named sidebar section when pressed.
		ICommand Go(string section) => new RelayCommand(() => main.Select(section));

		// Dashboard calls are scoped to this person's school, for example "/dashboard" becomes
		// "/school/42/dashboard".
		string School(string path) => $"/school/{main.Me.SchoolId}{path}";

		// This is started without awaiting, so the constructor returns straight away. Loaded stays
		// false until every check has finished.
		_ = LoadAsync();
	}

	/// <summary>The charts tab. Loaded the first time that tab is opened.</summary>
	public HomeChartsViewModel Charts { get; }

	/// <summary>This teacher's teaching hours, kept beside the school's own timetable.</summary>
	public MyScheduleViewModel MySchedule { get; }

	/// <summary>Charts is a tab of its own, not a screen at the end of the sidebar: the overview is what you land on first.</summary>
	public bool ShowChartsTab => Charts.Any;

	/// <summary>Timetable is a tab too, for the same reason as Charts: it belongs with the rest of the home view, not as its own destination in the sidebar.</summary>
	public bool ShowTimetableTab { get; }

	/// <summary>Whether this person is handed the school's full timetable (true) or only their own lessons (false) when they open the tab.</summary>
	public bool CanBrowseTimetable => _main.Me.Can("timetable.view");

	/// <summary>A user who can only see their own lessons.</summary>
	public bool OnlyMySchedule => !CanBrowseTimetable;

	/// <summary>Which tab of the home view is showing.</summary>
	public bool IsOverviewTab { get => _tab == 0; set { if (value) Tab = 0; } }
	public bool IsChartsTab { get => _tab == 1; set { if (value) Tab = 1; } }
	public bool IsTimetableTab { get => _tab == 2; set { if (value) Tab = 2; } }

	/// <summary>One tab visible at a time.</summary>
	public bool ShowOverview => _tab == 0;
	public bool ShowCharts => _tab == 1;
	public bool ShowTimetable => _tab == 2;

	public int Tab
	{
		get => _tab;
		set
		{
			if (!Set(ref _tab, value)) return;
			// Raised as every tab's row at once, not only the two that actually flipped: a two-way tab
			// button binding can stop calling back the instant its own value changes, and would otherwise
			// leave the bottom bar's highlight behind.
			foreach (var name in new[] { nameof(IsOverviewTab), nameof(IsChartsTab), nameof(IsTimetableTab), nameof(ShowOverview), nameof(ShowCharts), nameof(ShowTimetable) }) Raise(name);
			// The Charts and timetable views are loaded only when their tab is first chosen, so
			// landing on the overview costs nothing extra.
			if (value == 1) Charts.EnsureLoadedAsync();
			if (value == 2)
			{
				// The screen that manages the school's timetable, or — for somebody who was only ever
				// given their own lessons — the read-only schedule, which is all this account trusts
				// them with. Created only the first time the tab is opened.
				if (CanBrowseTimetable)
				{
					// The timetable view is kept once created, so opening the tab again keeps its
					// state.
					_timetable ??= new(_main, homeView: true);
					// TimetableTab is raised here because it has no setter of its own to raise it.
					Raise(nameof(TimetableTab));
				}
				else MySchedule.EnsureLoadedAsync();
			}
		}
	}

	/// <summary>The full school timetable screen, shown inside the Timetable tab.</summary>
	public TimetableViewModel? TimetableTab => _timetable;

	public string Greeting { get; }
	public string Today { get; }
	public bool Loaded { get => _loaded; private set => Set(ref _loaded, value); }
	public bool HasAttention => Attention.Count > 0;
	public bool HasPayments => RecentPayments.Count > 0;
	public bool HasStudents => RecentStudents.Count > 0;
	public bool HasBars => FeeBars.Count > 0;
	public bool HasQuickActions => QuickActions.Count > 0;

	/// <summary>Fees collected in the current academic year, as bars for the last eight weekly buckets.</summary>
	private async Task LoadFeeBarsAsync(Func<string, string> school)
	{
		var years = await _main.Api.GetAsync(school("/academic-years/select"));
		if (!years.Ok) return;
		// If no year is marked current, or the list is empty, no bars are shown.
		var current = J.Items(years.Data, "items").FirstOrDefault(y => J.Bool(y, "isCurrent"));
		if (current.ValueKind != JsonValueKind.Object) return;

		var chart = await _main.Api.GetAsync(school("/dashboard/charts/fees-weekly?academicYearId=" + J.Str(current, "id")));
		if (!chart.Ok) return;
		var points = J.Items(chart.Data, "items").TakeLast(8).ToList();
		// The tallest bar is 110 units high and the others are scaled to it, with a floor of 2 so
		// a zero week still shows. With values 50 and 200, the heights are 27.5 and 110.
		var highest = points.Count == 0 ? 0m : points.Max(p => J.Dec(p, "value"));
		foreach (var p in points)
		{
			var value = J.Dec(p, "value");
			// When every value is zero or below, all bars are drawn at the floor height of 2.
			FeeBars.Add(new(J.Date(p, "bucket"), value.ToString("N2", System.Globalization.CultureInfo.CurrentCulture), highest <= 0 ? 2 : Math.Max(2, (double)(value / highest) * 110)));
		}
	}
}
