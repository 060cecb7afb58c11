using RalleTo.Application.Common;

namespace ZenbeZo.Host;

/// <summary>Keeps no facts and changes nothing.</summary>
/// <remarks>
/// Every read is a miss and every write is dropped.
/// </remarks>
internal sealed class LocalAppInformation : IAppInformationService
{
	/// <summary>
	/// Null tells the caller that no value is stored, so its own default is used.
	/// </summary>
	public Task<string?> GetStringAsync(string key, CancellationToken cancellationToken = default) =>
		Task.FromResult<string?>(null);

	public Task<int?> GetIntAsync(string key, CancellationToken cancellationToken = default) =>
		Task.FromResult<int?>(null);

	public Task<decimal?> GetDecimalAsync(string key, CancellationToken cancellationToken = default) =>
		Task.FromResult<decimal?>(null);

	/// <summary>
	/// Writes are dropped, so a later read still returns null.
	/// </summary>
	public Task SetAsync(string key, string value, CancellationToken cancellationToken = default) =>
		Task.CompletedTask;

	/// <summary>
	/// A new empty dictionary is made for each call, so a caller that changes it changes nothing
	/// shared.
	/// </summary>
	public Task<IDictionary<string, string>> GetAllAsync(CancellationToken cancellationToken = default) =>
		Task.FromResult<IDictionary<string, string>>(new Dictionary<string, string>());
}
