/*
 * Orientation choices for an interview screen. None is 0, which is also the default of an unset
 * field.
 */
namespace TordeRia.Nfield
{
    public enum InterviewOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        Sensor = 3
    }
}
