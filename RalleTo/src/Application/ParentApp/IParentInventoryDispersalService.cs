using RalleTo.Application.Common;

namespace RalleTo.Application.ParentApp;

/// <summary>
/// Takes parentId with studentId, like the other parent-app services.
/// </summary>
public interface IParentInventoryDispersalService
{
    /// <summary>The school's materials chart for one of the parent's children.</summary>
    Task<Result<List<ParentInventoryDispersalDto>>> GetForStudentAsync(Guid parentId, Guid studentId,
        CancellationToken cancellationToken = default);
}
