/*
 * Runs one bill-generation pass through the student bill service, logs the count only when bills
 * were created, and writes a worker health record named "BillGeneration" marking the run as
 * succeeded or failed with the exception message.
 */
using RalleTo.Application.Common;
using RalleTo.Application.StudentBills;

namespace RennoRex.Jobs;

/// <summary>
/// The bill engine run: generates the bills that have come due across all schools and
/// records the worker's health.
/// </summary>
public class BillGenerationJob
{
    private readonly IStudentBillService _bills;
    private readonly IApplicationDbContext _db;
    private readonly ILogger<BillGenerationJob> _logger;

    public BillGenerationJob(IStudentBillService bills, IApplicationDbContext db, ILogger<BillGenerationJob> logger)
    {
        _bills = bills;
        _db = db;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            var billsCreated = await _bills.GenerateBillsAsync(null, "System", cancellationToken);
            if (billsCreated > 0)
                _logger.LogInformation("Bill generation job created {Count} new bill(s).", billsCreated);

            // Reached only when generation finished without throwing, so a success record never
            // follows a failed run.
            await WorkerHealthRecorder.RecordAsync(_db, "BillGeneration", true, null, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Bill generation job run failed.");
            await WorkerHealthRecorder.RecordAsync(_db, "BillGeneration", false, ex.Message, cancellationToken);
            // Rethrows after recording the failure so the caller still sees the exception.
            throw;
        }
    }
}
