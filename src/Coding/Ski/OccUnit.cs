/*
 * Unit codes with gaps: day 0, point 3, season 5, hour 7, minute 8.
 */
namespace SolnoVex.Coding.Ski
{
    public enum OccUnit
    {
        Day = 0,
        Point = 3,
        Season = 5,
        Hour = 7,
        Minute = 8
    }
}
