/*
 * Contract that stores a required interview orientation, with an immediate flag, and applies the
 * stored one in a separate call.
 */
namespace TordeRia.Nfield
{
    public interface IOrientationProvider
    {
        void SetRequiredOrientation(InterviewOrientation orientation, bool immediate);

        void ApplyRequiredOrientation();
    }
}
