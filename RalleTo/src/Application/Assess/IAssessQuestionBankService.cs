/*
 * Contract for an organization's question bank; every member is scoped by organization id, and
 * questions can be listed, added and deleted but not edited through it.
 */
using RalleTo.Application;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace RalleTo.Application.Assess;

/// <summary>The organizer's question bank.</summary>
public interface IAssessQuestionBankService
{
    /// <summary>
    /// kind, search and category are all nullable filters.
    /// </summary>
    Task<AssessBankListDto> ListAsync(Guid organizationId, string? kind,
        string? search, string? category, CancellationToken cancellationToken = default);
    Task<Result<AssessBankQuestionDto>> AddAsync(Guid organizationId, Guid userId,
        SaveBankQuestionRequest request, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid organizationId, Guid id,
        CancellationToken cancellationToken = default);
}
