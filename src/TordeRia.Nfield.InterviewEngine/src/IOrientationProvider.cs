/*
 * Takes a required InterviewOrientation with an immediate flag, and has a separate call that
 * applies the required orientation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine
{
    public interface IOrientationProvider
    {
        Task SetRequiredOrientationAsync(InterviewOrientation orientation, bool immediate, CancellationToken cancellationToken);

        Task ApplyRequiredOrientationAsync(CancellationToken cancellationToken);
    }
}
