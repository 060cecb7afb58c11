using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>A screen that shows a problem and offers to try again.</summary>
public sealed class ProblemViewModel : ScreenViewModel
{
    public ProblemViewModel(ShellViewModel shell, string message)
    {
        Message = message;
        // Retry reruns the whole startup, so the next screen is picked again from the engine's
        // current state.
        Retry = new AsyncCommand(shell.StartAsync, null);
    }

    public string Message { get; }
    public AsyncCommand Retry { get; }
}
