/*
 * Declares a key-value store of application settings, with readers for string, int and decimal
 * values and one call that reads every entry.
 */
namespace RalleTo.Application.Common;

public interface IAppInformationService
{
    Task<string?> GetStringAsync(string key, CancellationToken cancellationToken = default);
    Task<int?> GetIntAsync(string key, CancellationToken cancellationToken = default);
    Task<decimal?> GetDecimalAsync(string key, CancellationToken cancellationToken = default);
    /// <summary>
    /// Values are always written as strings, so the int and decimal readers read back text that was
    /// set as a string.
    /// </summary>
    Task SetAsync(string key, string value, CancellationToken cancellationToken = default);
    Task<IDictionary<string, string>> GetAllAsync(CancellationToken cancellationToken = default);
}
