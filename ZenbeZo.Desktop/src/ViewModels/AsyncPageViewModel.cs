using System.Net.Http;
using System.Text.Json;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>
/// A page that is still downloading what it shows. It shows a busy mark until the
/// page itself or an error arrives.
/// </summary>
public sealed class AsyncPageViewModel : ObservableObject
{
    private object? _content;
    private string _error = "";

    /// <summary>The page itself, once it has loaded. The busy mark goes when the page
    /// arrives.</summary>
    public object? Content
    {
        get => _content;
        // Raising Loading here keeps the busy mark in step; without it the view would not learn
        // that Content's arrival ended loading.
        set { if (Set(ref _content, value)) Raise(nameof(Loading)); }
    }

    /// <summary>
    /// Loading is derived, not stored: it is true only while neither the page nor an error has
    /// arrived.
    /// </summary>
    public bool Loading => _content == null && _error.Length == 0;

    /// <summary>Why loading the page failed, in words to show; empty if it did not.</summary>
    public string Error
    {
        get => _error;
        set
        {
            // Setting an error also ends loading, so both HasError and Loading must be raised.
            if (Set(ref _error, value)) { Raise(nameof(HasError)); Raise(nameof(Loading)); }
        }
    }

    public bool HasError => _error.Length > 0;
}
