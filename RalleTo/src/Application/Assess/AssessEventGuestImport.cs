using ClosedXML.Excel;
using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>One guest row as read from the sheet, every cell trimmed and never null.</summary>
public sealed record AssessGuestImportRow(
    int Row, string Name, string Email, string Phone, string TicketType, string Guests, string Note);

/// <summary>
/// The guest list spreadsheet: the template an organiser fills in, and reading it back. Checking
/// each row is the event service's job; this only turns cells into rows.
/// </summary>
public static class AssessEventGuestImport
{
    private const int MaxRows = 2000;
    private const string GuestsSheet = "Guests";

    private static readonly string[] Headers = ["Name", "Email", "Phone", "Ticket type", "Guests", "Note"];

    public static byte[] BuildTemplate(string eventTitle, IReadOnlyList<(string Name, decimal Price, int? Quantity)> types, int maxGuests)
    {
        using var wb = new XLWorkbook();
        var ws = wb.Worksheets.Add(GuestsSheet);
        for (var c = 0; c < Headers.Length; c++)
        {
            var cell = ws.Cell(1, c + 1);
            cell.Value = Headers[c];
            cell.Style.Font.Bold = true;
        }
        ws.Columns(1, Headers.Length).Width = 24;

        var help = wb.Worksheets.Add("Ticket types");
        help.Cell(1, 1).Value = eventTitle;
        help.Cell(1, 1).Style.Font.Bold = true;
        help.Cell(2, 1).Value = $"Use one of these names in the Ticket type column. Guests is how many people come with the named person (0 to {maxGuests}).";
        help.Cell(4, 1).Value = "Ticket type";
        help.Cell(4, 2).Value = "Price";
        help.Cell(4, 3).Value = "Places";
        help.Range(4, 1, 4, 3).Style.Font.Bold = true;
        for (var i = 0; i < types.Count; i++)
        {
            help.Cell(5 + i, 1).Value = types[i].Name;
            help.Cell(5 + i, 2).Value = types[i].Price;
            // A null quantity is written as "No limit".
            help.Cell(5 + i, 3).Value = types[i].Quantity is { } quantity ? quantity.ToString() : "No limit";
        }
        help.Columns(1, 3).AdjustToContents();

        using var stream = new MemoryStream();
        wb.SaveAs(stream);
        return stream.ToArray();
    }

    /// <summary>The filled-in rows below the header, skipping rows with nothing in them.</summary>
    public static Result<List<AssessGuestImportRow>> Read(Stream xlsx)
    {
        try
        {
            using var wb = new XLWorkbook(xlsx);
            // Falls back to the first sheet when none is named Guests.
            var ws = wb.Worksheets.FirstOrDefault(w => w.Name.Equals(GuestsSheet, StringComparison.OrdinalIgnoreCase))
                     ?? wb.Worksheets.First();

            // Columns are found by their header, so a sheet with them in another order still reads.
            var columns = new int[Headers.Length];
            var lastHeader = ws.Row(1).LastCellUsed()?.Address.ColumnNumber ?? 0;
            for (var c = 1; c <= lastHeader; c++)
            {
                var name = ws.Cell(1, c).GetString().Trim();
                var index = Array.FindIndex(Headers, h => h.Equals(name, StringComparison.OrdinalIgnoreCase));
                // The first matching header wins, and a repeated header later in the row is
                // ignored.
                if (index >= 0 && columns[index] == 0) columns[index] = c;
            }
            // Only Name is required. Any other missing column reads as empty text.
            if (columns[0] == 0)
                return Result<List<AssessGuestImportRow>>.Failure("No Name column was found. Download the template and use its header row.");

            string Cell(int row, int column) => columns[column] == 0 ? string.Empty : ws.Cell(row, columns[column]).GetString().Trim();

            var rows = new List<AssessGuestImportRow>();
            // Reading stops at MaxRows data rows. With 5000 used rows, rows 2 to 2001 are read and
            // the rest are ignored. An empty sheet gives 1, so no rows are read.
            var last = Math.Min(ws.LastRowUsed()?.RowNumber() ?? 1, 1 + MaxRows);
            for (var r = 2; r <= last; r++)
            {
                // Keeps the sheet row number so messages can point the organiser to the right row.
                var row = new AssessGuestImportRow(r, Cell(r, 0), Cell(r, 1), Cell(r, 2), Cell(r, 3), Cell(r, 4), Cell(r, 5));
                // A row is kept if Name, Email, Phone or Ticket type has text. Guests or Note
                // alone does not keep it.
                if (row is { Name.Length: 0, Email.Length: 0, Phone.Length: 0, TicketType.Length: 0 }) continue;
                rows.Add(row);
            }
            return rows.Count == 0
                ? Result<List<AssessGuestImportRow>>.Failure("No guests were found under the header row.")
                : Result<List<AssessGuestImportRow>>.Success(rows);
        }
        catch (Exception)
        {
            // Any failure while reading, including a stream that is not .xlsx, ends up as this one
            // message.
            return Result<List<AssessGuestImportRow>>.Failure("That does not look like an Excel (.xlsx) file. Save it as .xlsx and try again.");
        }
    }
}
