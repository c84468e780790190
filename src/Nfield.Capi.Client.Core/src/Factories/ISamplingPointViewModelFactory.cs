/*
 * Builds a SamplingPointViewModel from a client-data SamplingPoint.
 */
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Model;

namespace Nfield.Capi.Client.Core.Factories
{
    public interface ISamplingPointViewModelFactory
    {
        SamplingPointViewModel CreateFrom(SamplingPoint samplingPoint);
    }
}
