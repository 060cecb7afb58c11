namespace RalleTo.Application.Common;

/// <summary>
/// An error body in the API's usual shape, <c>{ "errors": ... }</c>.
/// </summary>
public sealed record ApiResponse<T>(T Errors);
