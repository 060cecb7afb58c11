/*
 * The paper sizes a timetable can be printed on: A4 or A3.
 */
namespace EvvoRix.Reports;

public enum TimetablePaperSize
{
   A4,
   A3
}
