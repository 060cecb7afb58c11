using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace ZenbeZo.Core.Data;

/// <summary>
/// Stores a DateTimeOffset as its UTC ticks, so SQLite can sort and compare the column as a number.
/// Values come back in UTC.
/// </summary>
public sealed class UtcTicksConverter() : ValueConverter<DateTimeOffset, long>(
    v => v.UtcTicks,
    v => new DateTimeOffset(v, TimeSpan.Zero));
