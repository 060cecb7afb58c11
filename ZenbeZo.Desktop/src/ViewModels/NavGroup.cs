using System.Windows.Input;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels
{
    /// <summary>A nav section: its members plus the selection within it.</summary>
    public sealed class NavGroup : ObservableObject
    {
        private readonly Action<NavItem> _select;
        private NavItem _selected;

        /// <param name="title">The heading shown above this section when the rail is expanded, or empty for a section without one.</param>
        public NavGroup(string title, string glyph, IEnumerable<NavItem> items, Action<NavItem> select, ICommand reselect)
        {
            Title = title;
            Glyph = glyph;
            // The caller's sequence is copied, so later changes to it don't reach this section.
            Items = new System.Collections.ObjectModel.ObservableCollection<NavItem>(items);
            _select = select;
            ReselectCommand = reselect;
            Toggle = new RelayCommand(() => IsExpanded = !IsExpanded);
            // What this section shows depends on the rail's shape.
            NavState.Instance.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(NavState.Expanded)) return;
                Raise(nameof(ItemsVisible));
                Raise(nameof(HeaderVisible));
                Raise(nameof(SeparatorVisible));
            };
        }

        public string Title { get; }
        public string Glyph { get; }
        public System.Collections.ObjectModel.ObservableCollection<NavItem> Items { get; }

        /// <summary>The name this section goes by on the rail: its title, with <b>Administration</b> shortened to <b>Admin</b>. A section without a heading reads as <b>Home</b>.</summary>
        public string RailTitle => HasHeader ? Title is "Administration" ? "Admin" : Title : "Home";

        private bool _active;
        /// <summary>Whether this section's row is the active one on the rail.</summary>
        public bool IsActive { get => _active; set => Set(ref _active, value); }

        /// <summary>Command wired by the rail for activating this section's row.</summary>
        public System.Windows.Input.ICommand Activate { get; set; }

        /// <summary>Called when this section expands, so the owner can react to it.</summary>
        public System.Action<NavGroup> Opened { get; set; }

        /// <summary>The owner's command for selecting this section again.</summary>
        public ICommand ReselectCommand { get; }

        public RelayCommand Toggle { get; }

        /// <summary>"expanded"/"collapsed" for the disclosure button's automation name.</summary>
        public string ExpandedText => _expanded ? "expanded" : "collapsed";

        /// <summary>Whether this section has a heading at all.</summary>
        public bool HasHeader => Title.Length > 0;

        private bool _expanded;
        /// <summary>Whether this section's members are expanded; opening it invokes <see cref="Opened"/>.</summary>
        public bool IsExpanded
        {
            get => _expanded;
            set
            {
                // Set returns false when the value is unchanged, so re-setting the same state
                // neither re-raises nor calls Opened again.
                if (!Set(ref _expanded, value)) return;
                Raise(nameof(ItemsVisible));
                Raise(nameof(ExpandedText));
                // Opened runs only on the change to expanded, never on collapse.
                if (value) Opened?.Invoke(this);
            }
        }

        /// <summary>
        /// A section without a heading always shows its members; on a collapsed rail every section
        /// shows them, since there is no heading to expand.
        /// </summary>
        public bool ItemsVisible => !HasHeader || _expanded || NavState.Instance.Collapsed;
        /// <summary>
        /// Headings show only on an expanded rail; a collapsed rail draws a separator in their
        /// place.
        /// </summary>
        public bool HeaderVisible => HasHeader && NavState.Instance.Expanded;
        public bool SeparatorVisible => HasHeader && NavState.Instance.Collapsed;

        /// <summary>The member whose page is showing; setting it to a member invokes the select callback.</summary>
        public NavItem Selected
        {
            get => _selected;
            set
            {
                // Clearing the selection to null updates the binding but never calls the select
                // callback.
                if (!Set(ref _selected, value) || value == null) return;
                _select(value);
            }
        }

        /// <summary>Sets the selection without invoking the select callback.</summary>
        public void SetSelected(NavItem item)
        {
            // Raises Selected only on a real change, and never calls the select callback, so the
            // owner can sync the selection without looping back into itself.
            if (_selected == item) return;
            _selected = item;
            Raise(nameof(Selected));
        }
    }
}
