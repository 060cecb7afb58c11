using System.Windows.Media;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels
{
    /// <summary>The school shown in the shell. Branding comes from the server, and the logo is optional: without one, the shell shows the school's <see cref="Initials"/>.</summary>
    public sealed class SchoolBrand : ObservableObject
    {
        private string _name = "";
        private string _motto = "";
        private ImageSource _logo;

        public string Name { get => _name; private set { if (Set(ref _name, value)) { Raise(nameof(Initials)); Raise(nameof(DisplayName)); } } }
        public string Motto { get => _motto; private set { if (Set(ref _motto, value)) Raise(nameof(HasMotto)); } }
        public bool HasMotto => _motto.Length > 0;
        public string DisplayName => _name.Length > 0 ? _name : "Your school";
        public ImageSource Logo { get => _logo; private set { if (Set(ref _logo, value)) { Raise(nameof(HasLogo)); Raise(nameof(NoLogo)); } } }
        public bool HasLogo => _logo != null;
        public bool NoLogo => _logo == null;

        /// <summary>Up to two badge letters: the first letters of the first two words of the name that start with a letter, falling back to a single <b>S</b>.</summary>
        public string Initials
        {
            get
            {
                // Empty entries are dropped before w[0] is read, so a double space or an empty
                // name cannot index an empty word. Words starting with a digit or symbol are
                // skipped.
                var letters = _name.Split(' ', StringSplitOptions.RemoveEmptyEntries).Where(w => char.IsLetter(w[0])).ToList();
                // For example "St Mary's High" gives "SM", "academy" gives "A", and "123 !" gives
                // "S".
                return letters.Count == 0 ? "S" : letters.Count == 1 ? letters[0][..1].ToUpperInvariant() : $"{letters[0][0]}{letters[1][0]}".ToUpperInvariant();
            }
        }

        /// <summary>Name/motto from <c>school/{id}/profile</c> and the logo, if any, by its URL. A failed profile request leaves whatever was there.</summary>
        public async Task RefreshAsync(LiteApi api, Guid schoolId)
        {
            var profile = await api.GetAsync($"/school/{schoolId}/profile");
            // On failure nothing changes, so an earlier name, motto and logo stay on show.
            if (!profile.Ok) return;
            Name = J.Str(profile.Data, "name");
            Motto = J.Str(profile.Data, "motto");

            var logo = J.Str(profile.Data, "logoUrl");
            // A profile with no logo URL clears any earlier logo, so the initials badge shows
            // instead.
            if (logo.Length == 0) { Logo = null; return; }
            var (bytes, _) = await api.DownloadAsync(logo);
            // A failed download also clears the logo rather than keeping the old one.
            Logo = bytes == null ? null : FromBytes(bytes);
        }

        /// <summary>A thin wrapper over <see cref="Pictures.FromBytes" />.</summary>
        public static ImageSource FromBytes(byte[] bytes) => Pictures.FromBytes(bytes);
    }
}
