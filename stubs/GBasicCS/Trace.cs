// Stand-in for the outside GBasicCS library, which can't be had here: only the members that
// SolnoVex calls, handing each line on to System.Diagnostics.Trace.
namespace GBasicCS
{
    /// <summary>
    /// Severity of a trace line.
    /// </summary>
    public enum TraceLevel
    {
        Error
    }

    /// <summary>
    /// Writes trace lines tagged with a category and a level.
    /// </summary>
    public static class Trace
    {
        public static void Print(string category, TraceLevel level, string text)
        {
            System.Diagnostics.Trace.WriteLine($"{level}: {text}", category);
        }
    }
}
