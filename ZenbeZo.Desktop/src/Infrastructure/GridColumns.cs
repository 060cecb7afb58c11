/*
 * Turns attached column lists into DataGrid columns. Source, RowActions and Selectable each call
 * Rebuild, which builds an optional selection column, read-only columns from the list and an
 * optional actions column. RosterSource builds editable roster columns instead, and TimeStyle
 * marks the cells each row names. Every data column binds Cells[i] by its position in the list, so
 * a row's Cells must follow the list's order. Both handlers clear the columns first, so on one
 * grid the most recent change decides what is shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ZenbeZo.Desktop.ViewModels;
namespace ZenbeZo.Desktop.Infrastructure;

// Builds the grid's columns from the module's column list. Cells are bound
// by position in each row's Cells and shown read-only.
public static class GridColumns
{
    /// <summary>
    /// Each change to any of these three rebuilds every column from scratch, so setting all three
    /// rebuilds three times, and only the last pass has all values in place.
    /// </summary>
    public static readonly DependencyProperty SourceProperty =
        DependencyProperty.RegisterAttached("Source", typeof(IReadOnlyList<Col>), typeof(GridColumns),
            new PropertyMetadata(null, (d, _) => Rebuild(d)));

    public static readonly DependencyProperty RowActionsProperty =
        DependencyProperty.RegisterAttached("RowActions", typeof(IReadOnlyList<ModuleAction>),
            typeof(GridColumns), new PropertyMetadata(null, (d, _) => Rebuild(d)));

    public static readonly DependencyProperty SelectableProperty =
        DependencyProperty.RegisterAttached("Selectable", typeof(bool), typeof(GridColumns),
            new PropertyMetadata(false, (d, _) => Rebuild(d)));

    public static IReadOnlyList<Col>? GetSource(DependencyObject d) => (IReadOnlyList<Col>?)d.GetValue(SourceProperty);
    public static void SetSource(DependencyObject d, IReadOnlyList<Col> value) => d.SetValue(SourceProperty, value);

    public static IReadOnlyList<ModuleAction>? GetRowActions(DependencyObject d) => (IReadOnlyList<ModuleAction>?)d.GetValue(RowActionsProperty);
    public static void SetRowActions(DependencyObject d, IReadOnlyList<ModuleAction> value) => d.SetValue(RowActionsProperty, value);

    public static bool GetSelectable(DependencyObject d) => (bool)d.GetValue(SelectableProperty);
    public static void SetSelectable(DependencyObject d, bool value) => d.SetValue(SelectableProperty, value);

    private static void Rebuild(DependencyObject d)
    {
        // Anything other than a DataGrid is ignored. A null Source leaves the grid with no columns
        // at all, including the selection and actions columns.
        if (d is not DataGrid grid) return;
        grid.Columns.Clear();
        var cols = GetSource(grid);
        if (cols is null) return;

        // This is null when no TableHeader style is found, and the columns then keep the default
        // header style.
        var header = grid.TryFindResource("TableHeader") as Style;

        // The selection column leads the grid when the grid is selectable.
        if (GetSelectable(grid))
        {
            var cell = grid.TryFindResource("SelectCell") as DataTemplate;
            var hdr = grid.TryFindResource("SelectHeader") as DataTemplate;
            // Both templates are needed; if either is missing, the grid gets no selection column.
            if (cell is not null && hdr is not null)
            {
                grid.Columns.Add(new DataGridTemplateColumn
                {
                    Header = "",
                    HeaderTemplate = hdr,
                    HeaderStyle = header,
                    CellTemplate = cell,
                    Width = new DataGridLength(56),
                    CanUserSort = false,
                    CanUserResize = false
                });
            }
        }

        // A person column names another column by its SubHeader; a column
        // so named gets no column of its own.
        var grouped = cols.Where(c => c.Person != PersonKind.None && c.SubHeader is not null)
                          .Select(c => c.SubHeader!).ToHashSet();
        // Skipped columns still use up their index, so i stays aligned with the row's Cells and
        // later columns keep binding the right value.
        for (var i = 0; i < cols.Count; i++)
        {
            if (grouped.Contains(cols[i].Header)) continue;

            if (cols[i].Person != PersonKind.None)
            {
                // The template gets the whole row as its data, not a single cell. Without a
                // PersonCell resource, the column falls through to the plain text column below.
                var person = grid.TryFindResource("PersonCell") as DataTemplate;
                if (person is not null)
                {
                    grid.Columns.Add(new DataGridTemplateColumn
                    {
                        Header = cols[i].Header,
                        HeaderStyle = header,
                        CellTemplate = person,
                        Width = new DataGridLength(cols[i].Star, DataGridLengthUnitType.Star),
                        CanUserSort = false
                    });
                    continue;
                }
            }

            // Star width shares the space in proportion to Star, but a column never drops below
            // 112.
            grid.Columns.Add(new DataGridTextColumn
            {
                Header = cols[i].Header,
                HeaderStyle = header,
                Binding = new Binding($"Cells[{i}]") { Mode = BindingMode.OneWay },
                Width = new DataGridLength(cols[i].Star, DataGridLengthUnitType.Star),
                MinWidth = 112
            });
        }

        // The row's own actions, last: a fixed 76 wide, never sorted, never
        // resized.
        var acts = GetRowActions(grid);
        // A null or empty action list, or a missing RowActionsCell template, means the grid gets
        // no actions column.
        if (acts is not null && acts.Count > 0)
        {
            var actCell = grid.TryFindResource("RowActionsCell") as DataTemplate;
            if (actCell is not null)
                grid.Columns.Add(new DataGridTemplateColumn
                {
                    Header = "Actions",
                    HeaderStyle = header,
                    CellTemplate = actCell,
                    Width = new DataGridLength(76),
                    CanUserSort = false,
                    CanUserResize = false
                });
        }
    }

    // The roster: cells bound by position in one row per student, editable
    // unless the column is read-only.
    public static readonly DependencyProperty RosterSourceProperty =
        DependencyProperty.RegisterAttached("RosterSource", typeof(IReadOnlyList<RosterCol>), typeof(GridColumns),
            new PropertyMetadata(null, OnRosterSourceChanged));

    public static IReadOnlyList<RosterCol>? GetRosterSource(DependencyObject d) => (IReadOnlyList<RosterCol>?)d.GetValue(RosterSourceProperty);
    public static void SetRosterSource(DependencyObject d, IReadOnlyList<RosterCol>? value) => d.SetValue(RosterSourceProperty, value);

    private static void OnRosterSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid grid) return;
        grid.Columns.Clear();
        // A null or non-list value leaves the grid with no columns.
        if (e.NewValue is not IReadOnlyList<RosterCol> cols) return;

        var header = grid.TryFindResource("TableHeader") as Style;
        for (var i = 0; i < cols.Count; i++)
        {
            var c = cols[i];
            var width = new DataGridLength(c.Star, DataGridLengthUnitType.Star);
            var binding = $"Cells[{i}]";

            // A student column without the PersonCell template goes through the checks below like
            // any other column.
            if (c.Student && grid.TryFindResource("PersonCell") is DataTemplate person)
            {
                grid.Columns.Add(new DataGridTemplateColumn
                {
                    Header = c.Header,
                    HeaderStyle = header,
                    CellTemplate = person,
                    Width = width,
                    CanUserSort = false,
                    IsReadOnly = true
                });
                continue;
            }
            if (c.Kind == CellKind.Choice)
            {
                // A picked value is written back at once, through PropertyChanged.
                grid.Columns.Add(new DataGridComboBoxColumn
                {
                    Header = c.Header,
                    HeaderStyle = header,
                    ItemsSource = c.Choices,
                    Width = width,
                    SelectedItemBinding = new Binding(binding)
                        { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }
                });
                continue;
            }

            // Only text columns carry TimeStyle. ReadOnly columns bind one way, and the others
            // write back when the cell loses focus rather than on each keystroke.
            grid.Columns.Add(new DataGridTextColumn
            {
                CellStyle = TimeStyle(grid, i),
                Header = c.Header,
                HeaderStyle = header,
                Width = width,
                IsReadOnly = c.Kind == CellKind.ReadOnly,
                Binding = new Binding(binding)
                {
                    Mode = c.Kind == CellKind.ReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                }
            });
        }

    }

    // The cell the row names as TodayCell gets a light glass wash, the one it
    // names as NowCell a deeper wash and semibold text.
    private static Style TimeStyle(DataGrid grid, int index)
    {
        // The glass colour is read when the style is built, and the brushes keep that colour from
        // then on.
        var glass = SystemParameters.WindowGlassColor;
        // An alpha of 32 out of 255 is about 12.5% opacity, and 104 is about 41%.
        var today = new SolidColorBrush(Color.FromArgb(32, glass.R, glass.G, glass.B));
        var now = new SolidColorBrush(Color.FromArgb(104, glass.R, glass.G, glass.B));
        // Frozen brushes cannot change, which lets every cell using this style share them.
        today.Freeze();
        now.Freeze();

        // The style builds on the grid's own cell style or, failing that, the TableCell resource,
        // so it only adds triggers on top.
        var cell = new Style(typeof(DataGridCell), grid.CellStyle ?? grid.TryFindResource("TableCell") as Style);
        // The binding reads the row's TodayCell and fires when it equals this column's index, so a
        // TodayCell of 3 washes the fourth roster column.
        var todayTrigger = new DataTrigger { Binding = new Binding("TodayCell"), Value = index };
        todayTrigger.Setters.Add(new Setter(Control.BackgroundProperty, today));
        var nowTrigger = new DataTrigger { Binding = new Binding("NowCell"), Value = index };
        nowTrigger.Setters.Add(new Setter(Control.BackgroundProperty, now));
        nowTrigger.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.SemiBold));
        // The now trigger is added second, so when both name the same index its deeper background
        // wins.
        cell.Triggers.Add(todayTrigger);
        cell.Triggers.Add(nowTrigger);
        return cell;
    }
}
