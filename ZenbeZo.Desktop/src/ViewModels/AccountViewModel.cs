/*
 * Lets signed-in users change their password, and shows their name, role, initials and photo from
 * the shared MainViewModel. The Change command needs a current and a new password. It checks the
 * confirmation locally, posts to the change-password endpoint, and on success clears all three
 * fields and sets a notice that also pops a success notification.
 */
using System;
using System.Threading.Tasks;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>Your own account: who you are, your photo, and your password.</summary>
public sealed class AccountViewModel : ScreenViewModel
{
	private readonly MainViewModel _main;
	private string _current = "", _new = "", _confirm = "", _notice = "";

	public AccountViewModel(MainViewModel main)
	{
		_main = main;
		Change = new(ChangeAsync, () => Current.Length > 0 && New.Length > 0);
	}

	public string Name => _main.Me.Name;
	public string Username => _main.Me.Username;
	public string Role => _main.RoleText;
	/// <summary>The person's initials.</summary>
	public string Initials => _main.Initials;
	public ProfilePicture Photo => _main.Photo;

	public string Current { get => _current; set => Set(ref _current, value); }
	public string New { get => _new; set => Set(ref _new, value); }
	public string ConfirmNew { get => _confirm; set => Set(ref _confirm, value); }

	/// <summary>The result line, also shown as a notification.</summary>
	public string Notice
	{
		get => _notice;
		// Setting the notice to empty raises no notification, so resetting it at the start of each
		// attempt stays silent.
		private set { if (Set(ref _notice, value)) { Raise(nameof(HasNotice)); if (value.Length > 0) NotificationCenter.Instance.Success(value); } }
	}
	public bool HasNotice => _notice.Length > 0;

	public AsyncCommand Change { get; }

	private Task ChangeAsync() => RunAsync(async () =>
	{
		// Cleared first so a past success message never sits beside a new error.
		Notice = "";
		if (New != ConfirmNew) { Error = "The two new passwords are not the same."; return; }
		var r = await _main.Api.PostAsync("/lite/auth/change-password", new { current = Current, newPassword = New });
		if (!r.Ok) { Error = r.Problems; return; }
		// The fields are cleared only after the server accepts the change, so a failed attempt
		// keeps what was typed.
		New = ConfirmNew = Current = "";
		Notice = "Your password was changed.";
	});
}
