using System.IO.Packaging;
using System.Text.Json;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>
/// One row that could not be imported, and why.
/// </summary>
public sealed record ImportProblem(string Row, string Who, string What);
