/*
 * Sets a required interview orientation, immediately or not, and applies it in a separate call.
 */
using TordeRia.Nfield.InterviewEngine;

namespace Nfield.Capi.Client.Core.Interviewing
{
    public interface ICapiOrientationProvider
    {
        void SetRequiredOrientation(InterviewOrientation orientation, bool immediate);

        void ApplyRequiredOrientation();
    }
}
