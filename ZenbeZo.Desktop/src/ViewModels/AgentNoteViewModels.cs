/*
 * Defines two enums naming kinds of cells and chart layouts.
 */
namespace ZenbeZo.Desktop.ViewModels;

public enum CellKind { ReadOnly, Text, Choice }

public enum ChartKind { Columns, StackedColumns, StackedRows }
