using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels
{
    /// <summary>What a toast is telling the student — drives its glyph and label.</summary>
    public enum ToastKind { Info, Success, Warning, Error }

    /// <summary>One transient notification. <see cref="Dismiss"/> closes it; its timer closes it too, unless the pointer is over the toasts (<see cref="NotificationCenter.Hovering"/>).</summary>
    public sealed class Toast : ObservableObject
    {
        private readonly NotificationCenter _center;
        private readonly DispatcherTimer _timer;

        internal Toast(NotificationCenter center, ToastKind kind, string message, TimeSpan lifetime,
            string actionText = null, Action action = null)
        {
            _center = center;
            Kind = kind;
            Message = message;
            Dismiss = new RelayCommand(Close);

            // An action closes the toast, then runs.
            ActionText = actionText ?? "";
            // Close runs first, so the toast is gone even if the action throws.
            RunAction = new RelayCommand(() => { Close(); action?.Invoke(); });
            // Both a label and an action are needed for the button; either one alone leaves
            // HasAction false.
            HasAction = action != null && !string.IsNullOrEmpty(actionText);

            _timer = new DispatcherTimer { Interval = lifetime };
            // The timer keeps running, so a hovered toast is checked again one full lifetime
            // later, not when the pointer leaves.
            _timer.Tick += (_, _) => { if (!_center.Hovering) Close(); };   // While hovered, the toast stays until a later tick.
            _timer.Start();
        }

        public ToastKind Kind { get; }
        public string Message { get; }

        public string Glyph => Kind switch
        {
            ToastKind.Success => "\uE73E",   // CheckMark
            ToastKind.Error => "\uE783",     // Important
            ToastKind.Warning => "\uE7BA",   // Warning
            _ => "\uE946",                   // Info
        };

        /// <summary>A short word for the card's accessible name, derived from <see cref="Kind"/>.</summary>
        public string KindText => Kind switch
        {
            ToastKind.Success => "Done",
            ToastKind.Error => "Problem",
            ToastKind.Warning => "Warning",
            _ => "Note",
        };

        /// <summary>Closes the toast.</summary>
        public RelayCommand Dismiss { get; }

        /// <summary>The optional action's label (empty when none), whether there is one, and its command.</summary>
        public string ActionText { get; }
        public bool HasAction { get; }
        public RelayCommand RunAction { get; }

        /// <summary>
        /// Stopping the timer keeps a later tick from removing it a second time.
        /// </summary>
        private void Close() { _timer.Stop(); _center.Remove(this); }
    }

    /// <summary>The toasts on show.</summary>
    public sealed class NotificationCenter
    {
        public static NotificationCenter Instance { get; } = new();

        /// <summary>Toasts in arrival order; beyond <see cref="MostShown"/> the oldest is dismissed.</summary>
        public ObservableCollection<Toast> Items { get; } = new();

        private const int MostShown = 3;
        public bool Hovering { get; set; }

        /// <summary>
        /// Success and Info pass 0, so their lifetime comes from the message length; Error and
        /// Warning are fixed at 8s and 7s.
        /// </summary>
        public void Success(string message, string actionText = null, Action action = null) => Show(ToastKind.Success, message, 0, actionText, action);
        public void Error(string message, string actionText = null, Action action = null) => Show(ToastKind.Error, message, 8, actionText, action);
        public void Info(string message, string actionText = null, Action action = null) => Show(ToastKind.Info, message, actionText: actionText, action: action);
        public void Warning(string message, string actionText = null, Action action = null) => Show(ToastKind.Warning, message, 7, actionText, action);

        /// <param name="seconds">0: derived from the message length, between 4s (7s with an action) and 10s.</param>
        public void Show(ToastKind kind, string message, double seconds = 0, string actionText = null, Action action = null)
        {
            // Blank or null messages are dropped without a toast.
            if (string.IsNullOrWhiteSpace(message)) return;
            // About 14 characters per second of reading time. For example a 70-character message
            // gets 5s; with an action the floor is 7s; 200 characters caps at 10s.
            var lifetime = TimeSpan.FromSeconds(seconds > 0 ? seconds : Math.Clamp(message.Length / 14.0, action == null ? 4 : 7, 10));
            // The toast and its DispatcherTimer are made on the UI thread. Dismissing through
            // Close removes the oldest and stops its timer, so no trimmed toast ticks later.
            Ui.Run(() => { var toast = new Toast(this, kind, message, lifetime, actionText, action); Items.Add(toast); while (Items.Count > MostShown) Items[0].Dismiss.Execute(null); });
        }

        internal void Remove(Toast toast) => Items.Remove(toast);
    }
}
