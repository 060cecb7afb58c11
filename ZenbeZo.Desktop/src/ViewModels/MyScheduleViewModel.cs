/*
 * Loads the signed-in teacher's timetable once, on the first EnsureLoadedAsync call, and groups
 * its entries into one ScheduleDay per weekday. It first fetches the school's terms and picks the
 * first one flagged active. It then requests the schedule for that term's id. Every outcome,
 * including no active term or a failed request, ends with Loaded set to true so the view can stop
 * waiting. Message carries the reason when there is nothing to show.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>One day and its periods.</summary>
public sealed record ScheduleDay(string Name, bool IsToday, IReadOnlyList<ScheduleLine> Lines)
{
    public override string ToString() => Name;
}

/// <summary>
/// Read-only. A teacher's own timetable for the current term. This just shows what is scheduled.
/// </summary>
public sealed class MyScheduleViewModel : ObservableObject
{
    private readonly MainViewModel _main;
    private bool _started;
    private bool _loaded;
    private string _message = "";

    public ObservableCollection<ScheduleDay> Days { get; } = new();

    public MyScheduleViewModel(MainViewModel main) => _main = main;

    public bool Loaded
    {
        get => _loaded;
        private set { if (Set(ref _loaded, value)) Raise(nameof(ShowEmpty)); }
    }

    public bool ShowEmpty => Loaded && Days.Count == 0;
    public string Message { get => _message; private set => Set(ref _message, value); }

    public async Task EnsureLoadedAsync()
    {
        if (_started) return;
        // Set before the first await, so a call made while loading is still under way returns at
        // once instead of filling Days twice. It is never reset, so a failed load is not retried.
        _started = true;
        var sid = $"/school/{_main.Me.SchoolId}";

        // The schedule is per term, so find the current one first.
        var terms = await _main.Api.GetAsync($"{sid}/terms/select");
        var current = terms.Ok ? J.Items(terms.Data, "items").FirstOrDefault(t => J.Bool(t, "isActive")) : default;
        // When the terms request fails or no term is active, current is a default JsonElement,
        // whose ValueKind is Undefined, so both cases end up here.
        if (current.ValueKind != JsonValueKind.Object)
        {
            Message = "There is no current term yet, so there is no schedule to show.";
            Loaded = true;
            return;
        }

        var result = await _main.Api.GetAsync($"{sid}/timetable/my-schedule?termId={J.Str(current, "id")}");
        if (!result.Ok) { Message = result.Problems; Loaded = true; return; }

        var now = DateTime.Now;
        var today = now.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)now.DayOfWeek; // .NET: Sunday is 0.
        // Index 0 is a filler so that dayOfWeek values 1 to 7 index the names directly. The clamp
        // below maps any other value to an end of the range: 0 shows as Monday and 9 as Sunday.
        string[] dayNames = ["", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday"];

        foreach (var group in J.Items(result.Data, "items").GroupBy(e => J.Int(e, "dayOfWeek")).OrderBy(g => g.Key))
        {
            // startTime is compared as text, so 09:00 sorts before 10:00 only when the times are
            // zero-padded.
            var lines = group.OrderBy(e => J.Str(e, "startTime")).Select(e =>
            {
                // An unparseable time becomes 00:00. A period with an end of 00:00 can never count
                // as happening now.
                var start = TimeOnly.TryParse(J.Str(e, "startTime"), out var s) ? s : default;
                var end = TimeOnly.TryParse(J.Str(e, "endTime"), out var z) ? z : default;
                // A period counts as now when the current time lies in [start, end). For 09:00 to
                // 09:45, the moment 09:45 is already outside it.
                var isNow = group.Key == today && TimeOnly.FromDateTime(now) >= start && TimeOnly.FromDateTime(now) < end;
                var room = J.Str(e, "roomLabel");
                return new ScheduleLine($"{start:HH\\:mm} to {end:HH\\:mm}", J.Str(e, "subjectName"),
                    room.Length > 0 ? $"{J.Str(e, "className")}, {room}" : J.Str(e, "className"), isNow);
            }).ToList();

            Days.Add(new ScheduleDay(dayNames[Math.Clamp(group.Key, 1, 7)], group.Key == today, lines));
        }

        Loaded = true;
        Raise(nameof(ShowEmpty));
    }
}
