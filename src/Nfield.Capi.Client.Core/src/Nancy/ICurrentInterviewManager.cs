/*
 * Contract with one call that removes the current interview.
 */
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Nancy
{

    public interface ICurrentInterviewManager
    {
        void RemoveCurrentInterview();
    }
}
