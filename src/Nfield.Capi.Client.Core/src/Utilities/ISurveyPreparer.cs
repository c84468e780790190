/*
 * Contract with one call that prepares a given Survey.
 */
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Utilities
{
    public interface ISurveyPreparer
    {
        void Prepare(Survey survey);
    }
}
